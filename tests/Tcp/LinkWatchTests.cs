using Xunit;

namespace Tests
{
	public class LinkWatchTests
	{
		[Fact]
		public void ALinkClosedByTheControllerIsReportedAndTheLinkTestReconnects()
		{
			using (Rig rig = new Rig(answering: new string[0]))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				Assert.True(rig.Printed("set up"));
				rig.Controller.Type("drop");
				Assert.Equal("disconnected 1", rig.Next<string>(e => e.StartsWith("disconnected")));
				Assert.True(rig.Printed("set up", 5000));
				Assert.True(Rig.Until(() => rig.Connector.Connected, 1000));
			}
		}
	}
}
