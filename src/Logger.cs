using log4net.Config;

namespace Logger
{
	/// <summary>
	/// Creating the first one configures log4net from the running program's config file.
	/// </summary>
	public class Logger
	{
		static Logger()
		{
			XmlConfigurator.Configure();
		}
	}
}
