// Stand-in for the controller maker's SDK (Kimaldi.BioNet over TCP, Kimaldi.BioKSP over UDP), written
// from the connector's calls alone: it is not the maker's SDK and does not speak its protocol. It talks
// the small line protocol below to a controller, here the stand-in in stubs/KimaldiDevice.
//
// ASCII text, one message a line over TCP, one message a datagram over UDP. Over UDP every message,
// both ways, starts with the node "appId.nodeId ".
//   Commands, each answered by "ANS <code>" (0: done):
//     SETUP <mode> [options]   set the controller up
//     RELAY <relay> <seconds>  pulse a relay (0..3)
//     SWITCH <relay> <0|1>     switch a relay off or on
//     HOTRESET                 hot reset; "RESET" follows when the controller is up again
//     LINKTEST                 link test
//     CLEARCRASH               clear the crash information
//   Lines the controller sends by itself:
//     TRACK <track>            a read on the TTL readers
//     UART <uart> <ins> <data> a read on serial reader 0 or 1
//     DIGIN <byte>             the digital inputs, input 1 in the lowest bit
//     RESET                    the answer to a hot reset
// A command that gets no answer within half a second returns NoAnswer and raises NodeTimeOut.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Kimaldi
{
	/// <summary>
	/// One open port. A reader thread sorts the controller's lines into answers and lines of its own;
	/// these are handled on a second thread, so that a handler may send a command and get its answer.
	/// One command at a time.
	/// </summary>
	internal class Link
	{
		public const byte NotOpen = 1;
		public const byte NoAnswer = 2;
		private const int AnswerTimeout = 500;

		private readonly object _commandLock = new object();
		private readonly BlockingCollection<string> _answers = new BlockingCollection<string>();
		private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
		private readonly bool _nodes;
		private readonly Action<string> _send;
		private readonly Action _close;
		private volatile bool _open = true;

		public Link(bool nodes, Action<string> send, Func<string> receive, Action close, Action<byte, byte, string[]> onLine, Action onLost)
		{
			_nodes = nodes;
			_send = send;
			_close = close;
			Thread reader = new Thread(() =>
			{
				try
				{
					for (string line = receive(); line != null; line = receive())
						(Words(line)[0] == "ANS" ? _answers : _lines).Add(line);
				}
				catch (Exception)
				{ }
				_lines.CompleteAdding();
			});
			Thread handler = new Thread(() =>
			{
				foreach (string line in _lines.GetConsumingEnumerable())
				{
					try
					{
						string[] node = (_nodes ? line.Split(' ')[0] : "0.0").Split('.');
						onLine(byte.Parse(node[0]), byte.Parse(node[1]), Words(line));
					}
					catch (Exception)
					{ }
				}
				if (_open)
				{
					_open = false;
					onLost();
				}
			});
			reader.IsBackground = handler.IsBackground = true;
			reader.Start();
			handler.Start();
		}

		/// <summary>
		/// The words of a line after its node; the fourth holds the rest of the line.
		/// </summary>
		private string[] Words(string line)
		{
			return (_nodes ? line.Substring(line.IndexOf(' ') + 1) : line).Split(new[] { ' ' }, 4);
		}

		public byte Command(string node, string command, Action noAnswer)
		{
			string prefix = _nodes ? node + " " : "";
			lock (_commandLock)
			{
				string answer;
				while (_answers.TryTake(out answer))
				{ }
				if (!_open)
					return NotOpen;
				try
				{
					_send(prefix + command);
				}
				catch (Exception)
				{
					return NotOpen;
				}
				Stopwatch waited = Stopwatch.StartNew();
				while (_answers.TryTake(out answer, (int)Math.Max(0, AnswerTimeout - waited.ElapsedMilliseconds)))
				{
					if (answer.StartsWith(prefix))
						return byte.Parse(Words(answer)[1]);
				}
			}
			noAnswer();
			return NoAnswer;
		}

		/// <summary>
		/// Closes the port held in the field, if any: 0, or NotOpen when there is none.
		/// </summary>
		public static byte Close(ref Link link)
		{
			Link open = Interlocked.Exchange(ref link, null);
			if (open == null)
				return NotOpen;
			open._open = false;
			open._close();
			return 0;
		}
	}

	public class BioNet
	{
		public delegate void AnsInputUARTEventHandler(byte NumUART, string Ins, string Data);
		public delegate void OnTrackEventHandler(string Track);
		public delegate void NodeTimeOutEventHandler();
		public delegate void OnDigitalInputEventHandler(byte DigInput);
		public delegate void AnsHotResetEventHandler();

		public event AnsInputUARTEventHandler AnsInputUART;
		public event OnTrackEventHandler OnTrack;
		public event NodeTimeOutEventHandler NodeTimeOut;
		public event OnDigitalInputEventHandler OnDigitalInput;
		public event AnsHotResetEventHandler AnsHotReset;
		/// <summary>
		/// Raised when the controller closes the link.
		/// </summary>
		public event EventHandler TCPClose;

		private Link _link;

		/// <summary>
		/// Connects to ip:remotePort from localPort (0: any). Returns 0, or NotOpen.
		/// </summary>
		public byte OpenPortTCP(string ip, int remotePort, int localPort)
		{
			ClosePort();
			TcpClient client = new TcpClient();
			try
			{
				if (localPort != 0)
					client.Client.Bind(new IPEndPoint(IPAddress.Any, localPort));
				if (!client.ConnectAsync(ip, remotePort).Wait(2000))
					throw new IOException("No answer from " + ip);
				StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
				StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
				_link = new Link(false, writer.WriteLine, reader.ReadLine, client.Close, OnLine, () => TCPClose?.Invoke(this, EventArgs.Empty));
				return 0;
			}
			catch (Exception)
			{
				client.Close();
				return Link.NotOpen;
			}
		}

		public byte ClosePort()
		{
			return Link.Close(ref _link);
		}

		public byte SetUpBiomax2(byte mode)
		{
			return Command("SETUP " + mode);
		}

		public byte ActivateRelay(byte relay, byte seconds)
		{
			return Command("RELAY " + relay + " " + seconds);
		}

		public byte SwitchRelay(byte relay, bool on)
		{
			return Command("SWITCH " + relay + (on ? " 1" : " 0"));
		}

		public byte HotReset()
		{
			return Command("HOTRESET");
		}

		public byte TestNodeLink()
		{
			return Command("LINKTEST");
		}

		public byte ClearCrashInfo()
		{
			return Command("CLEARCRASH");
		}

		private byte Command(string command)
		{
			Link link = _link;
			return link == null ? Link.NotOpen : link.Command("", command, () => NodeTimeOut?.Invoke());
		}

		private void OnLine(byte appId, byte nodeId, string[] words)
		{
			switch (words[0])
			{
				case "TRACK": OnTrack?.Invoke(words[1]); break;
				case "UART": AnsInputUART?.Invoke(byte.Parse(words[1]), words[2], words[3]); break;
				case "DIGIN": OnDigitalInput?.Invoke(byte.Parse(words[1])); break;
				case "RESET": AnsHotReset?.Invoke(); break;
			}
		}
	}

	public class BioKSP
	{
		public delegate void AnsInputUARTEventHandler(byte uiAppId, byte uiNodeId, byte NumUART, string Ins, string Data);
		public delegate void OnTrackEventHandler(byte uiAppId, byte uiNodeId, string Track);
		public delegate void NodeTimeOutEventHandler(byte uiAppId, byte uiNodeId);
		public delegate void OnDigitalInputEventHandler(byte uiAppId, byte uiNodeId, byte DigInput);
		public delegate void AnsHotResetEventHandler(byte uiAppId, byte uiNodeId);

		public event AnsInputUARTEventHandler AnsInputUART;
		public event OnTrackEventHandler OnTrack;
		public event NodeTimeOutEventHandler NodeTimeOut;
		public event OnDigitalInputEventHandler OnDigitalInput;
		public event AnsHotResetEventHandler AnsHotReset;

		private Link _link;

		/// <summary>
		/// Sends to ip:port from a free local port. Returns 0, or NotOpen.
		/// </summary>
		public byte OpenPortUDP(string ip, int port)
		{
			ClosePort();
			UdpClient client = new UdpClient();
			try
			{
				client.Connect(ip, port);
				_link = new Link(true, line => client.Send(Encoding.ASCII.GetBytes(line), line.Length), () => Receive(client), client.Close, OnLine, () => { });
				return 0;
			}
			catch (Exception)
			{
				client.Close();
				return Link.NotOpen;
			}
		}

		/// <summary>
		/// The next datagram. A datagram that found no controller is reported to the next receive;
		/// that one waits on.
		/// </summary>
		private static string Receive(UdpClient client)
		{
			while (true)
			{
				try
				{
					IPEndPoint from = null;
					return Encoding.ASCII.GetString(client.Receive(ref from));
				}
				catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused || e.SocketErrorCode == SocketError.ConnectionReset)
				{ }
			}
		}

		public byte ClosePort()
		{
			return Link.Close(ref _link);
		}

		public byte SetUpBIOMAX2(byte appId, byte nodeId, byte mode, string options)
		{
			return Command(appId, nodeId, "SETUP " + mode + " " + options);
		}

		public byte ActivateRelay(byte appId, byte nodeId, byte relay, byte seconds)
		{
			return Command(appId, nodeId, "RELAY " + relay + " " + seconds);
		}

		public byte SwitchRelay(byte appId, byte nodeId, byte relay, bool on)
		{
			return Command(appId, nodeId, "SWITCH " + relay + (on ? " 1" : " 0"));
		}

		public byte HotReset(byte appId, byte nodeId)
		{
			return Command(appId, nodeId, "HOTRESET");
		}

		private byte Command(byte appId, byte nodeId, string command)
		{
			Link link = _link;
			return link == null ? Link.NotOpen : link.Command(appId + "." + nodeId, command, () => NodeTimeOut?.Invoke(appId, nodeId));
		}

		private void OnLine(byte appId, byte nodeId, string[] words)
		{
			switch (words[0])
			{
				case "TRACK": OnTrack?.Invoke(appId, nodeId, words[1]); break;
				case "UART": AnsInputUART?.Invoke(appId, nodeId, byte.Parse(words[1]), words[2], words[3]); break;
				case "DIGIN": OnDigitalInput?.Invoke(appId, nodeId, byte.Parse(words[1])); break;
				case "RESET": AnsHotReset?.Invoke(appId, nodeId); break;
			}
		}
	}
}
