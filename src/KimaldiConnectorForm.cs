using System.Windows.Forms;

namespace KimaldiConnectorForm
{
	/// <summary>
	/// Shows the name and IP of the device that a connector serves.
	/// </summary>
	public class KimaldiConnectorForm : Form
	{
		private readonly Label _devName = new Label { Top = 10, Left = 10, AutoSize = true };
		private readonly Label _devIp = new Label { Top = 35, Left = 10, AutoSize = true };

		public KimaldiConnectorForm(KimaldiConnector connector)
		{
			Text = "Kimaldi";
			Controls.Add(_devName);
			Controls.Add(_devIp);
		}

		public string DevName
		{
			get { return _devName.Text; }
			set { _devName.Text = value; }
		}

		public string DevIp
		{
			get { return _devIp.Text; }
			set { _devIp.Text = value; }
		}
	}
}
