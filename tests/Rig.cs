using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using DeviceConnections;
using KimaldiConnectorForm;
using KimaldiDevice;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// A connector joined as the example joins it (nodes "1" = 1.1 and "2" = 1.2), to the controller
	/// stand-in on loopback, with every event the connector raises and every line the stand-in prints.
	/// </summary>
	public sealed class Rig : IDisposable
	{
		public static readonly Hashtable AllReaders = new Hashtable
		{
			{ DoorTypeKimaldi.DOOR_EXIT, ReaderTypeKimaldi.READER_RFID_EM },
			{ DoorTypeKimaldi.DOOR_RETURN, ReaderTypeKimaldi.READER_RFID_MIFARE },
			{ DoorTypeKimaldi.UART_0, ReaderTypeKimaldi.READER_BARCODE },
			{ DoorTypeKimaldi.UART_1, ReaderTypeKimaldi.READER_MAGSTRIPE }
		};

		public readonly Controller Controller;
		public readonly KimaldiConnector Connector;
		private readonly BlockingCollection<string> _printed = new BlockingCollection<string>();
		private readonly BlockingCollection<object> _events = new BlockingCollection<object>();

		/// <param name="answering">The UDP nodes the stand-in serves; null: no stand-in at all.</param>
		public Rig(bool udp = false, string[] answering = null, Hashtable doors = null, bool button = false, KimaldiCardType cardType = KimaldiCardType.ALL_DIGITS)
		{
			NameValueCollection settings = ConfigurationManager.AppSettings;
			typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
			settings["kimaldiUdpCommunication"] = udp.ToString();
			if (answering != null)
			{
				Controller = new Controller("127.0.0.1", answering);
				Controller.Printed += _printed.Add;
			}
			Hashtable nodes = new Hashtable { { "1", new KSPAdress(1, 1) }, { "2", new KSPAdress(1, 2) } };
			Connector = new KimaldiConnector("1", "door", "", "127.0.0.1", 1001, doors ?? AllReaders, cardType, button, nodes, false, true, false, false, false, false, 0);
			Connector.TimeOpen = 300;
			Connector.OnConnectedDevice += (sender, id) => _events.Add("connected " + id);
			Connector.OnDisconnectedDevice += (sender, id) => _events.Add("disconnected " + id);
			Connector.OnErrorConnectingDevice += (sender, e) => _events.Add(e);
			Connector.OnCardVerifyKimaldi += (sender, e) => _events.Add(e);
			Connector.OnCardVerifyKimaldiButtonClicked += (sender, e) => _events.Add(e);
			Connector.OnKimaldiOnDigitalInput += (sender, e) => _events.Add(e);
		}

		/// <summary>
		/// The next event of type T (matching, when given) within the wait, skipping others; else default.
		/// </summary>
		public T Next<T>(Func<T, bool> match = null, int wait = 3000)
		{
			Stopwatch waited = Stopwatch.StartNew();
			object e;
			while (_events.TryTake(out e, (int)Math.Max(0, wait - waited.ElapsedMilliseconds)))
			{
				if (e is T && (match == null || match((T)e)))
					return (T)e;
			}
			return default(T);
		}

		/// <summary>
		/// Whether the stand-in prints this line within the wait, skipping others.
		/// </summary>
		public bool Printed(string line, int wait = 3000)
		{
			Stopwatch waited = Stopwatch.StartNew();
			string printed;
			while (_printed.TryTake(out printed, (int)Math.Max(0, wait - waited.ElapsedMilliseconds)))
			{
				if (printed == line)
					return true;
			}
			return false;
		}

		public void Dispose()
		{
			((IDisposable)typeof(KimaldiConnector).GetField("_kimaldiPing", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Connector)).Dispose();
			Connector.Disconnect();
			Controller?.Dispose();
		}
	}
}
