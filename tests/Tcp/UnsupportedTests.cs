/*
 * Checks operations the Kimaldi controller lacks, on a connector with no controller.
 * ReadFingerPrint returns "" with the default last-error text, SetUserInfo returns true with
 * "Operation not supported by the device", and PlaySound and WriteToLCD return true with no error
 * event within 200 ms.
 */
using DeviceConnections;
using Xunit;

namespace Tests
{
	public class UnsupportedTests
	{
		[Fact]
		public void OperationsTheControllerLacksRaiseTheErrorAndReturnTheirFixedValues()
		{
			using (Rig rig = new Rig())
			{
				Assert.Equal("", rig.Connector.ReadFingerPrint());
				Assert.Equal("Error connecting to the device", rig.Next<DeviceConnErrorEventArgs>().Error);
				Assert.True(rig.Connector.SetUserInfo(1, "a", "", 0, true, "1", "", ""));
				Assert.Equal("Operation not supported by the device", rig.Next<DeviceConnErrorEventArgs>().Error);

				Assert.True(rig.Connector.PlaySound(1));
				Assert.True(rig.Connector.WriteToLCD(0, 0, "x"));
				Assert.Null(rig.Next<DeviceConnErrorEventArgs>(wait: 200));
			}
		}
	}
}
