/*
 * Runs one Kimaldi connector from the console. Main reads the door-to-reader table, the node
 * address table and the device settings from appSettings, builds a KimaldiConnector and attaches a
 * printing handler to each of its events. It then makes a first connection attempt and reads
 * commands line by line, mapping each one onto a connector call and printing the boolean result.
 * The handlers print events whenever the connector raises them, apart from the command loop.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using DeviceConnections;
using KimaldiConnectorForm;

namespace Example
{
	/// <summary>
	/// Does the access-control program's part for one Kimaldi device: builds the connector from
	/// App.config, prints each event it raises and carries out typed commands.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Printed after the first connection attempt, and again for any line that does not match a
		/// command exactly, including a blank line.
		/// </summary>
		private const string Usage = "unlock <id> <door> <seconds> [manual] | switch <id> <door> on|off | restart <id> | connect | disconnect | quit";

		public static void Main()
		{
			// Every key read below must be present: a missing "doors" or "nodes" gives null and
			// Split throws, and a missing "TimeOpen", "button" or "cardType" fails in its Parse
			// call, so the program stops before connecting.
			NameValueCollection settings = ConfigurationManager.AppSettings;
			Hashtable doors = new Hashtable();
			// Each entry has the form DoorName=ReaderName, both enum member names, for example
			// "UART_0=READER_MAGSTRIPE". An unknown name or an empty value makes Enum.Parse throw,
			// and a repeated door overwrites the earlier entry.
			foreach (string pair in settings["doors"].Split(';'))
			{
				string[] types = pair.Split('=');
				doors[Enum.Parse(typeof(DoorTypeKimaldi), types[0])] = Enum.Parse(typeof(ReaderTypeKimaldi), types[1]);
			}
			Hashtable nodes = new Hashtable();
			// Each entry has the form deviceId=app.node, so "2=1.2" maps the string key "2" to
			// KSPAdress(1, 2). Each part goes through byte.Parse and must lie between 0 and 255.
			foreach (string pair in settings["nodes"].Split(';'))
			{
				string[] node = pair.Split('=');
				string[] address = node[1].Split('.');
				nodes[node[0]] = new KSPAdress(byte.Parse(address[0]), byte.Parse(address[1]));
			}

			// The port is fixed at 1001 and the third argument is empty rather than read from
			// configuration. cardType must be a KimaldiCardType member name, and button must be a
			// value that bool.Parse accepts.
			KimaldiConnector connector = new KimaldiConnector(settings["deviceId"], settings["deviceName"], "", settings["deviceIp"], 1001, doors,
				(KimaldiCardType)Enum.Parse(typeof(KimaldiCardType), settings["cardType"]), bool.Parse(settings["button"]), nodes,
				false, true, false, false, false, false, 0);
			// TimeOpen is set after construction but before the first connect.
			connector.TimeOpen = int.Parse(settings["TimeOpen"]);

			connector.OnConnectedDevice += (sender, id) => Console.WriteLine("connected device " + id);
			connector.OnDisconnectedDevice += (sender, id) => Console.WriteLine("disconnected device " + id);
			// Newlines in the error text are replaced so each event stays on one console line; the
			// tests show the message and its error code joined by "\n".
			connector.OnErrorConnectingDevice += (sender, e) => Console.WriteLine("error on device " + e.IdDevice + " (" + e.Name + ", " + e.Ip + ") at " + e.Date + ": " + e.Error.Replace("\n", " "));
			connector.OnCardVerifyKimaldi += (sender, e) => Console.WriteLine("card " + e.CardNumber + " (" + e.AllData + ") on " + e.DoorType + " of device " + e.IdDevice + " (" + e.Name + ", " + e.Ip + ", connector " + e.ConnectorIdDevice + ")");
			connector.OnCardVerifyKimaldiButtonClicked += (sender, e) => Console.WriteLine("button " + e.Button + " on device " + e.IdDevice);
			// The Hashtable indexer returns null for a missing key, and null concatenates as empty
			// text, so an input that has not been set prints as a blank.
			connector.OnKimaldiOnDigitalInput += (sender, e) => Console.WriteLine("digital inputs 1..4 = " + e.DigitalInput[1] + " " + e.DigitalInput[2] + " " + e.DigitalInput[3] + " " + e.DigitalInput[4] + " on device " + e.IdDevice + " (connector " + e.ConnectorIdDevice + ")");

			// The loop below runs even if this first attempt fails; the connect command tries
			// again.
			Console.WriteLine("connect: " + connector.ConnectEthernet());
			Console.WriteLine(Usage);
			// ReadLine returns null at end of input, which ends the program the same way quit
			// does.
			for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
			{
				// Removing empty entries lets the words be separated by any number of spaces. A
				// blank line leaves no words, so the command becomes empty and falls through to
				// the usage line.
				string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				int door, seconds;
				string command = words.Length > 0 ? words[0] : "";
				// unlock calls UnlockDoor(id, seconds, door, manual), so "unlock 1 2 5 manual"
				// unlocks door 2 of device 1 for 5 seconds with manual closing. A fifth word other
				// than manual, or a non-numeric door or seconds, prints the usage line instead.
				// switch takes on or off; connect and disconnect must stand alone.
				if (command == "quit")
					break;
				else if (command == "unlock" && (words.Length == 4 || (words.Length == 5 && words[4] == "manual")) && int.TryParse(words[2], out door) && int.TryParse(words[3], out seconds))
					Console.WriteLine("unlock: " + connector.UnlockDoor(words[1], seconds, door, words.Length == 5));
				else if (command == "switch" && words.Length == 4 && (words[3] == "on" || words[3] == "off") && int.TryParse(words[2], out door))
					Console.WriteLine("switch: " + connector.SwitchRelay(words[1], door, words[3] == "on"));
				else if (command == "restart" && words.Length == 2)
					Console.WriteLine("restart: " + connector.Restart(words[1]));
				else if (command == "connect" && words.Length == 1)
					Console.WriteLine("connect: " + connector.ConnectEthernet());
				else if (command == "disconnect" && words.Length == 1)
					Console.WriteLine("disconnect: " + connector.Disconnect());
				else
					Console.WriteLine(Usage);
			}
		}
	}
}
