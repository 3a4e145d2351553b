// Stand-in for a Kimaldi controller, not the device itself: it answers the line protocol of the SDK
// stand-in in stubs/Kimaldi (written down at the top of Kimaldi.cs) on TCP port 1001 and UDP port 6001,
// prints what each command did, and sends the reads and inputs typed into it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace KimaldiDevice
{
	public class Controller : IDisposable
	{
		public const string Help =
			"track <track>           a read on the TTL readers: * exit, # return (track *1234567890)\n" +
			"uart <0|1> <data>       a read on serial reader 0 or 1\n" +
			"input <byte>            the digital inputs, input 1 in the lowest bit (input 1, input 0)\n" +
			"<appId.nodeId> <line>   one of the three above from a UDP node (1.2 track #42)\n" +
			"stop | resume           stop or resume answering commands\n" +
			"drop                    close the TCP link\n" +
			"quit";

		/// <summary>
		/// Each line the controller prints.
		/// </summary>
		public event Action<string> Printed;

		private readonly TcpListener _tcp;
		private readonly UdpClient _udp;
		private readonly HashSet<string> _nodes;
		private readonly List<TcpClient> _clients = new List<TcpClient>();
		private IPEndPoint _udpPeer;
		private volatile bool _answering = true;

		/// <summary>
		/// Listens on ip; of the UDP nodes only those named ("appId.nodeId") answer.
		/// </summary>
		public Controller(string ip, IEnumerable<string> nodes)
		{
			_nodes = new HashSet<string>(nodes);
			_tcp = new TcpListener(IPAddress.Parse(ip), 1001);
			_tcp.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			_tcp.Start();
			_udp = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 6001));
			Background(Accept);
			Background(ServeUdp);
		}

		private static void Background(ThreadStart work)
		{
			new Thread(work) { IsBackground = true }.Start();
		}

		private void Print(string line)
		{
			Printed?.Invoke(line);
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient client = _tcp.AcceptTcpClient();
					lock (_clients)
						_clients.Add(client);
					Background(() => ServeTcp(client));
				}
			}
			catch (Exception)
			{ }
		}

		private void ServeTcp(TcpClient client)
		{
			try
			{
				StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
				for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
				{
					foreach (string answer in Do("", line))
						SendTcp(client, answer);
				}
			}
			catch (Exception)
			{ }
			lock (_clients)
				_clients.Remove(client);
			client.Close();
		}

		private static void SendTcp(TcpClient client, string line)
		{
			byte[] data = Encoding.ASCII.GetBytes(line + "\n");
			lock (client)
				client.GetStream().Write(data, 0, data.Length);
		}

		private void ServeUdp()
		{
			try
			{
				while (true)
				{
					IPEndPoint from = null;
					string message = Encoding.ASCII.GetString(_udp.Receive(ref from));
					string node = message.Split(' ')[0];
					if (!_nodes.Contains(node))
						continue;
					_udpPeer = from;
					foreach (string answer in Do(node + " ", message.Substring(node.Length + 1)))
						_udp.Send(Encoding.ASCII.GetBytes(answer), answer.Length, from);
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Does a command and gives the lines to send back: its answer, and the reset answer after a
		/// hot reset. Nothing while not answering.
		/// </summary>
		private string[] Do(string node, string command)
		{
			if (!_answering)
				return new string[0];
			string[] words = command.Split(' ');
			string done;
			switch (words[0])
			{
				case "SETUP": done = "set up"; break;
				case "RELAY": done = "relay " + words[1] + " pulsed " + words[2] + " s"; break;
				case "SWITCH": done = "relay " + words[1] + (words[2] == "1" ? " on" : " off"); break;
				case "HOTRESET": done = "hot reset"; break;
				case "LINKTEST": done = "link test"; break;
				case "CLEARCRASH": done = "crash info cleared"; break;
				default: return new[] { node + "ANS 255" };
			}
			Print(node + done);
			return words[0] == "HOTRESET" ? new[] { node + "ANS 0", node + "RESET" } : new[] { node + "ANS 0" };
		}

		/// <summary>
		/// Carries out a typed line (see Help).
		/// </summary>
		public void Type(string line)
		{
			string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string node = words.Length > 1 && words[0].Contains(".") ? words[0] : null;
			if (node != null)
				words = words.Skip(1).ToArray();
			switch (words.FirstOrDefault())
			{
				case "track" when words.Length == 2: Send(node, "TRACK " + words[1]); break;
				case "uart" when words.Length == 3: Send(node, "UART " + words[1] + " I " + words[2]); break;
				case "input" when words.Length == 2: Send(node, "DIGIN " + words[1]); break;
				case "stop": _answering = false; Print("not answering"); break;
				case "resume": _answering = true; Print("answering"); break;
				case "drop": Drop(); Print("TCP link dropped"); break;
				default: Print(Help); break;
			}
		}

		/// <summary>
		/// Sends a line of its own: over UDP from the node to the last peer, else to each TCP link.
		/// </summary>
		private void Send(string node, string line)
		{
			if (node != null)
			{
				IPEndPoint peer = _udpPeer;
				if (peer != null)
					_udp.Send(Encoding.ASCII.GetBytes(node + " " + line), node.Length + 1 + line.Length, peer);
				return;
			}
			lock (_clients)
			{
				foreach (TcpClient client in _clients)
				{
					try
					{
						SendTcp(client, line);
					}
					catch (Exception)
					{ }
				}
			}
		}

		private void Drop()
		{
			lock (_clients)
			{
				foreach (TcpClient client in _clients)
					client.Close();
				_clients.Clear();
			}
		}

		public void Dispose()
		{
			_tcp.Stop();
			_udp.Close();
			Drop();
		}
	}

	public static class Program
	{
		/// <summary>
		/// Arguments: the address to listen on (127.0.0.1 when none), then the UDP nodes it serves as
		/// appId.nodeId.
		/// </summary>
		public static void Main(string[] args)
		{
			string ip = args.Length > 0 ? args[0] : "127.0.0.1";
			using (Controller controller = new Controller(ip, args.Skip(1)))
			{
				controller.Printed += Console.WriteLine;
				Console.WriteLine("Kimaldi controller stand-in on " + ip + ": TCP 1001, UDP 6001, nodes " + string.Join(" ", args.Skip(1)));
				Console.WriteLine(Controller.Help);
				for (string line = Console.ReadLine(); line != null && line.Trim() != "quit"; line = Console.ReadLine())
					controller.Type(line);
			}
		}
	}
}
