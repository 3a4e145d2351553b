/*
 * Checks how reads become card events. A track read's prefix picks the door, a serial read's port
 * picks UART_0 or UART_1, and the reader type configured for that door picks how the number is
 * decoded. A read on a door with no entry in the table raises no event.
 */
using System.Collections;
using DeviceConnections;
using Xunit;

namespace Tests
{
	public class ReadTests
	{
		/// <summary>
		/// Builds a connector with the given door table and card type, types one read and returns
		/// the next card event, or null if none arrives within 1000 ms.
		/// </summary>
		private static CardVerifyKimaldiEventArgs Read(Hashtable doors, string typed, KimaldiCardType cardType = KimaldiCardType.ALL_DIGITS)
		{
			using (Rig rig = new Rig(answering: new string[0], doors: doors, cardType: cardType))
			{
				Assert.True(rig.Connector.ConnectEthernet());
				rig.Controller.Type(typed);
				return rig.Next<CardVerifyKimaldiEventArgs>(wait: 1000);
			}
		}

		/// <summary>
		/// Magstripe keeps the digits before '=', MIFARE keeps the digits as typed, and the barcode
		/// read gives an empty number. The CPS MIFARE track 17970262 and the serial frame
		/// [01123456] below expect the same 305419912, because 17970262 is 0x01123456.
		/// </summary>
		[Theory]
		[InlineData(ReaderTypeKimaldi.READER_RFID_EM, "*1234567890", DoorTypeKimaldi.DOOR_EXIT, "9831122")]
		[InlineData(ReaderTypeKimaldi.READER_RFID_MIFARE, "#1234567", DoorTypeKimaldi.DOOR_RETURN, "1234567")]
		[InlineData(ReaderTypeKimaldi.READER_MAGSTRIPE, "*1234=5678", DoorTypeKimaldi.DOOR_EXIT, "1234")]
		[InlineData(ReaderTypeKimaldi.READER_BARCODE, "#ABC123", DoorTypeKimaldi.DOOR_RETURN, "")]
		[InlineData(ReaderTypeKimaldi.READER_RFID_H10302, "*1234567", DoorTypeKimaldi.DOOR_EXIT, "171195")]
		[InlineData(ReaderTypeKimaldi.READER_RFID_CPS_MIFARE, "*17970262", DoorTypeKimaldi.DOOR_EXIT, "305419912")]
		public void TrackReadsAreDecodedPerReaderType(ReaderTypeKimaldi reader, string track, DoorTypeKimaldi door, string number)
		{
			// Both track doors use the same reader, so only the prefix decides between DOOR_EXIT
			// and DOOR_RETURN.
			CardVerifyKimaldiEventArgs card = Read(new Hashtable { { DoorTypeKimaldi.DOOR_EXIT, reader }, { DoorTypeKimaldi.DOOR_RETURN, reader } }, "track " + track);
			Assert.Equal(door, card.DoorType);
			Assert.Equal(number, card.CardNumber);
			Assert.Equal("1", card.IdDevice);
			Assert.Equal("door", card.Name);
		}

		[Fact]
		public void ATrackWithoutPrefixIsAnExitReadAndADoorMissingFromTheTableIsIgnored()
		{
			Hashtable doors = new Hashtable { { DoorTypeKimaldi.DOOR_EXIT, ReaderTypeKimaldi.READER_RFID_MIFARE } };
			Assert.Equal(DoorTypeKimaldi.DOOR_EXIT, Read(doors, "track 42").DoorType);
			// DOOR_RETURN has no entry in this table, so the '#' read is dropped.
			Assert.Null(Read(doors, "track #42"));
		}

		/// <summary>
		/// In the MIFARE frame, the hex digits between the brackets form the number: 0x12AB34CD is
		/// 313210061. The barcode keeps the characters between the first and the last one.
		/// </summary>
		[Theory]
		[InlineData(0, ReaderTypeKimaldi.READER_RFID_EM, KimaldiCardType.ALL_DIGITS, "X0123456789ABC", "4886718345")]
		[InlineData(1, ReaderTypeKimaldi.READER_RFID_EM, KimaldiCardType.WITHOUT_SITE_AND_CUSTOMER_CODE, "X0123456789ABC", "591751049")]
		[InlineData(1, ReaderTypeKimaldi.READER_MAGSTRIPE, KimaldiCardType.ALL_DIGITS, ";1234=5678?", "1234")]
		[InlineData(0, ReaderTypeKimaldi.READER_RFID_MIFARE, KimaldiCardType.ALL_DIGITS, "[12AB34CD]xx", "313210061")]
		[InlineData(1, ReaderTypeKimaldi.READER_RFID_CPS_MIFARE, KimaldiCardType.ALL_DIGITS, "[01123456]xx", "305419912")]
		[InlineData(0, ReaderTypeKimaldi.READER_BARCODE, KimaldiCardType.ALL_DIGITS, "F12345678901234", "1234567890123")]
		public void SerialReadsAreDecodedPerReaderType(int uart, ReaderTypeKimaldi reader, KimaldiCardType cardType, string data, string number)
		{
			DoorTypeKimaldi door = uart == 0 ? DoorTypeKimaldi.UART_0 : DoorTypeKimaldi.UART_1;
			CardVerifyKimaldiEventArgs card = Read(new Hashtable { { door, reader } }, "uart " + uart + " " + data, cardType);
			Assert.Equal(door, card.DoorType);
			Assert.Equal(number, card.CardNumber);
		}

		[Fact]
		public void ASerialReadOnAUartMissingFromTheTableIsIgnoredAndABadFrameGivesMinusOne()
		{
			Hashtable doors = new Hashtable { { DoorTypeKimaldi.UART_0, ReaderTypeKimaldi.READER_MAGSTRIPE } };
			Assert.Null(Read(doors, "uart 1 ;1234=5678?"));
			// A magstripe frame whose number part is not digits still raises an event, with "-1"
			// as the number.
			Assert.Equal("-1", Read(doors, "uart 0 ;abc?").CardNumber);
		}
	}
}
