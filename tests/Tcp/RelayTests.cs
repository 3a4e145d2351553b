/*
 * Checks the relay commands over TCP. UnlockDoor pulses the relay numbered one below the door for
 * the delay in seconds, and refuses out-of-range doors, out-of-range delays and unknown devices.
 * With manual closing, it holds off repeated unlocks of the door and its pair while a closing
 * count runs. SwitchRelay and Restart are checked the same way.
 */
using Xunit;

namespace Tests
{
	public class RelayTests
	{
		[Fact]
		public void UnlockPulsesTheDoorsRelayForTheDelay()
		{
			using (Rig rig = new Rig(answering: new string[0]))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				Assert.True(rig.Connector.UnlockDoor("1", 5, 1, false));
				Assert.True(rig.Printed("relay 0 pulsed 5 s"));
				Assert.True(rig.Connector.UnlockDoor("2", 255, 4, false));
				// Door 4 maps to relay 3, and 255 s is the longest delay accepted.
				Assert.True(rig.Printed("relay 3 pulsed 255 s"));
			}
		}

		[Fact]
		public void UnlockRefusesADoorOrDelayOutOfRangeAndAnUnknownDevice()
		{
			using (Rig rig = new Rig(answering: new string[0]))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				Assert.False(rig.Connector.UnlockDoor("1", 5, 0, false));
				Assert.False(rig.Connector.UnlockDoor("1", 5, 5, false));
				Assert.False(rig.Connector.UnlockDoor("1", 5, -1, false));
				// 256 s is one past the longest delay accepted.
				Assert.False(rig.Connector.UnlockDoor("1", 256, 1, false));
				Assert.False(rig.Connector.UnlockDoor("1", -1, 1, false));
				// An unknown device id is refused even when the door and delay are valid.
				Assert.False(rig.Connector.UnlockDoor("9", 5, 1, false));
				Assert.False(rig.Printed("relay 0 pulsed 5 s", 300));
			}
		}

		[Fact]
		public void ManualClosingRepulsesAfterTimeOpenAndSkipsTheDoorAndItsPairMeanwhile()
		{
			using (Rig rig = new Rig(answering: new string[0]))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				Assert.True(rig.Connector.UnlockDoor("1", 7, 1, true));
				// The second manual unlock of door 1 and the manual unlock of door 2 both return
				// true but pulse nothing, as the checks below show, because doors 1 and 2 share
				// the hold-off.
				Assert.True(rig.Connector.UnlockDoor("1", 7, 1, true));
				Assert.True(rig.Connector.UnlockDoor("1", 7, 2, true));
				Assert.True(rig.Printed("relay 0 pulsed 7 s"));
				// After the 7 s pulse, a second 5 s pulse follows on the same relay.
				Assert.True(rig.Printed("relay 0 pulsed 5 s"));
				Assert.False(rig.Printed("relay 0 pulsed 7 s", 0));
				Assert.False(rig.Printed("relay 1 pulsed 7 s", 0));

				// The closing count runs (4 ticks of 200 ms) and holds off the pair until it ends.
				System.Threading.Thread.Sleep(100);
				// 100 ms in, the 800 ms count is still running, so even a plain unlock of door 2
				// returns true without pulsing.
				Assert.True(rig.Connector.UnlockDoor("1", 7, 2, false));
				Assert.False(rig.Printed("relay 1 pulsed 7 s", 0));
				System.Threading.Thread.Sleep(1000);
				// After 1100 ms the count has ended, so door 2 pulses relay 1.
				Assert.True(rig.Connector.UnlockDoor("1", 7, 2, false));
				Assert.True(rig.Printed("relay 1 pulsed 7 s"));
			}
		}

		[Fact]
		public void SwitchRelayTurnsTheDoorsRelayOnAndOff()
		{
			using (Rig rig = new Rig(answering: new string[0]))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				// Door 2 maps to relay 1.
				Assert.True(rig.Connector.SwitchRelay("1", 2, true));
				Assert.True(rig.Printed("relay 1 on"));
				Assert.True(rig.Connector.SwitchRelay("1", 2, false));
				Assert.True(rig.Printed("relay 1 off"));
				Assert.False(rig.Connector.SwitchRelay("1", 5, true));
				Assert.False(rig.Connector.SwitchRelay("9", 2, true));
			}
		}

		[Fact]
		public void RestartHotResetsAndTheAnswerRaisesConnected()
		{
			using (Rig rig = new Rig(answering: new string[0]))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				Assert.True(rig.Connector.Restart("1"));
				// The controller's answer to the hot reset raises the connected event, recorded as
				// "connected 1".
				Assert.True(rig.Printed("hot reset"));
				Assert.Equal("connected 1", rig.Next<string>());
				Assert.False(rig.Connector.Restart("9"));
			}
		}
	}
}
