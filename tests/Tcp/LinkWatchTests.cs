/*
 * Checks that the connector notices a lost controller and reconnects by itself. A controller that
 * stops answering makes commands fail and Connected false, with a "Setup BioMax" error. One that
 * closes the link raises the disconnected event. In both cases the link test sets it up again
 * within 5000 ms.
 */
using DeviceConnections;
using Xunit;

namespace Tests
{
	public class LinkWatchTests
	{
		[Fact]
		public void ANodeTimeOutMarksTheDeviceNotConnectedAndTheLinkTestReconnects()
		{
			using (Rig rig = new Rig(answering: new string[0]))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				Assert.True(rig.Printed("set up"));
				rig.Controller.Type("stop");
				Assert.False(rig.Connector.UnlockDoor("1", 5, 1, false));
				Assert.False(rig.Connector.Connected);
				Assert.NotNull(rig.Next<DeviceConnErrorEventArgs>(e => e.Error.Contains("Setup BioMax"), 5000));
				rig.Controller.Type("resume");
				Assert.True(rig.Printed("set up", 5000));
				// Connected may turn true only after the set-up line is printed, so it is polled
				// for up to 1000 ms.
				Assert.True(Rig.Until(() => rig.Connector.Connected, 1000));
			}
		}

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
