/*
 * Feeds input bytes from the controller and checks the digital-input and button events. In button
 * mode, an input unlocks its door only when it changes from low to high.
 */
using DeviceConnections;
using Xunit;

namespace Tests
{
	public class DigitalInputTests
	{
		/// <summary>
		/// Renders inputs 1 to 4 as one string in that order, so "1010" means inputs 1 and 3 are
		/// high.
		/// </summary>
		private static string Inputs(KimaldiOnDigitalInputEventArgs e)
		{
			return "" + e.DigitalInput[1] + e.DigitalInput[2] + e.DigitalInput[3] + e.DigitalInput[4];
		}

		[Fact]
		public void TheInputByteFillsInputsOneToFourAndZeroResetsThem()
		{
			using (Rig rig = new Rig(answering: new string[0]))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				rig.Controller.Type("input 5");
				// Byte 5 is binary 0101 with bit 0 feeding input 1, so inputs 1 and 3 are set.
				// Byte 10 below is binary 1010 and sets inputs 2 and 4.
				Assert.Equal("1010", Inputs(rig.Next<KimaldiOnDigitalInputEventArgs>()));
				Assert.Equal("101", rig.Next<CardVerifyKimaldiButtonClickEventArgs>().Button);
				rig.Controller.Type("input 10");
				Assert.Equal("0101", Inputs(rig.Next<KimaldiOnDigitalInputEventArgs>()));
				rig.Controller.Type("input 0");
				Assert.Equal("0000", Inputs(rig.Next<KimaldiOnDigitalInputEventArgs>()));
				// Without button mode, no input opens a door.
				Assert.False(rig.Printed("relay 0 pulsed 20 s", 0));
			}
		}

		[Fact]
		public void InButtonModeAnInputGoingHighUnlocksItsDoorOnce()
		{
			using (Rig rig = new Rig(answering: new string[0], button: true))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				rig.Controller.Type("input 2");
				// Byte 2 raises input 2, which pulses relay 1 for door 2.
				Assert.True(rig.Printed("relay 1 pulsed 20 s"));
				rig.Controller.Type("input 2");
				Assert.NotNull(rig.Next<KimaldiOnDigitalInputEventArgs>());
				Assert.NotNull(rig.Next<KimaldiOnDigitalInputEventArgs>());
				// Repeating byte 2 leaves input 2 high, so there is no new pulse. Only after byte
				// 0 clears the input does byte 2 unlock again. The two events read above belong to
				// the two bytes.
				Assert.False(rig.Printed("relay 1 pulsed 20 s", 300));
				rig.Controller.Type("input 0");
				rig.Controller.Type("input 2");
				Assert.True(rig.Printed("relay 1 pulsed 20 s"));
			}
		}
	}
}
