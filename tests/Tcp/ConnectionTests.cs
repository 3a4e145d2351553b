/*
 * Checks connecting and disconnecting over TCP. A successful ConnectEthernet sets Connected, sets
 * the controller up and starts a link test. A missing controller gives false plus an error event.
 * After Disconnect, commands no longer reach the controller.
 */
using DeviceConnections;
using Xunit;

namespace Tests
{
	public class ConnectionTests
	{
		[Fact]
		public void ConnectOverTcpSetsTheControllerUpAndStartsTheLinkTest()
		{
			using (Rig rig = new Rig(answering: new string[0]))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				Assert.True(rig.Connector.Connected);
				Assert.True(rig.Printed("set up"));
				// The link test is not printed at once, so this allows up to 4000 ms for it.
				Assert.True(rig.Printed("link test", 4000));
			}
		}

		[Fact]
		public void ConnectWithoutControllerRaisesTheErrorAndFails()
		{
			using (Rig rig = new Rig())
			{
				Assert.False(rig.Connector.ConnectEthernet());
				DeviceConnErrorEventArgs error = rig.Next<DeviceConnErrorEventArgs>();
				// The error text is the last-error message, a newline, and then the step that
				// failed.
				Assert.StartsWith("Error connecting to the device\nError Code Open Port : 1", error.Error);
				Assert.Equal("1", error.IdDevice);
				Assert.False(rig.Connector.Connected);
			}
		}

		[Fact]
		public void DisconnectClosesThePort()
		{
			using (Rig rig = new Rig(answering: new string[0]))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				Assert.True(rig.Connector.Disconnect());
				Assert.False(rig.Connector.Connected);
				Assert.False(rig.Connector.UnlockDoor("1", 5, 1, false));
				// Checks that no pulse reaches the controller within 500 ms of the refused unlock.
				Assert.False(rig.Printed("relay 0 pulsed 5 s", 500));
			}
		}
	}
}
