/*
 * Checks a connector that reaches several nodes over UDP, each answering node given by its
 * app.node address ("1.1" and "1.2" here). Every node is set up on connect, and the controller's
 * lines for a node start with that node's address.
 */
using DeviceConnections;
using Xunit;

namespace Tests
{
	public class UdpTests
	{
		[Fact]
		public void ConnectOverUdpSetsUpEachNodeAndEventsCarryTheNodesDeviceId()
		{
			using (Rig rig = new Rig(answering: new[] { "1.1", "1.2" }, button: true))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				Assert.True(rig.Printed("1.1 set up"));
				Assert.True(rig.Printed("1.2 set up"));

				rig.Controller.Type("1.2 track *1234567890");
				CardVerifyKimaldiEventArgs card = rig.Next<CardVerifyKimaldiEventArgs>();
				// Node 1.2 reports device id "2" while ConnectorIdDevice stays the connector's
				// "1"; the card number matches the one expected for the same track in the TCP EM
				// test.
				Assert.Equal("2", card.IdDevice);
				Assert.Equal("1", card.ConnectorIdDevice);
				Assert.Equal("9831122", card.CardNumber);

				// In button mode, input 1 raises the button and input events with the node's id
				// and pulses relay 0 on that node.
				rig.Controller.Type("1.2 input 1");
				Assert.Equal("2", rig.Next<CardVerifyKimaldiButtonClickEventArgs>().IdDevice);
				Assert.Equal("2", rig.Next<KimaldiOnDigitalInputEventArgs>().IdDevice);
				Assert.True(rig.Printed("1.2 relay 0 pulsed 20 s"));
			}
		}

		[Fact]
		public void ConnectOverUdpNeedsOneNodeToAnswer()
		{
			using (Rig rig = new Rig(answering: new[] { "1.2" }))
				Assert.True(rig.Connector.ConnectEthernet());
			// With no node answering, connect fails with an error whose code text begins with
			// "Setup BioMax".
			using (Rig rig = new Rig(answering: new string[0]))
			{
				Assert.False(rig.Connector.ConnectEthernet());
				Assert.StartsWith("Error connecting to the device\nError Code Setup BioMax", rig.Next<DeviceConnErrorEventArgs>().Error);
			}
		}

		[Fact]
		public void RestartOfANodeRaisesConnectedWithThatNodesDeviceId()
		{
			using (Rig rig = new Rig(answering: new[] { "1.1", "1.2" }))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				// Device id "2" addresses node 1.2, and its connected event carries "2" rather
				// than the connector's id.
				Assert.True(rig.Connector.Restart("2"));
				Assert.True(rig.Printed("1.2 hot reset"));
				Assert.Equal("connected 2", rig.Next<string>());
			}
		}
	}
}
