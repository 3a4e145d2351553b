using DeviceConnections;
using Xunit;

namespace Tests
{
	public class ConnectionTests
	{
		[Fact]
		public void ConnectWithoutControllerRaisesTheErrorAndFails()
		{
			using (Rig rig = new Rig())
			{
				Assert.False(rig.Connector.ConnectEthernet());
				DeviceConnErrorEventArgs error = rig.Next<DeviceConnErrorEventArgs>();
				Assert.StartsWith("Error connecting to the device\nError Code Open Port : 1", error.Error);
				Assert.Equal("1", error.IdDevice);
				Assert.False(rig.Connector.Connected);
			}
		}
	}
}
