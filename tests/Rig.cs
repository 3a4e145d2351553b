using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using DeviceConnections;
using KimaldiConnectorForm;
using KimaldiDevice;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// A connector joined as the example joins it (nodes "1" = 1.1 and "2" = 1.2, TCP or UDP as the
	/// test assembly's config sets), to the controller stand-in on loopback, with every event the
	/// connector raises and every line the stand-in prints.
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
		private readonly List<object> _printed = new List<object>();
		private readonly List<object> _events = new List<object>();

		/// <param name="answering">The UDP nodes the stand-in serves; null: no stand-in at all.</param>
		public Rig(string[] answering = null, Hashtable doors = null, bool button = false, KimaldiCardType cardType = KimaldiCardType.ALL_DIGITS)
		{
			if (answering != null)
			{
				Controller = new Controller("127.0.0.1", answering);
				Controller.Printed += line => Add(_printed, line);
			}
			Hashtable nodes = new Hashtable { { "1", new KSPAdress(1, 1) }, { "2", new KSPAdress(1, 2) } };
			Connector = new KimaldiConnector("1", "door", "", "127.0.0.1", 1001, doors ?? AllReaders, cardType, button, nodes, false, true, false, false, false, false, 0);
			Connector.TimeOpen = 300;
			Connector.OnConnectedDevice += (sender, id) => Add(_events, "connected " + id);
			Connector.OnDisconnectedDevice += (sender, id) => Add(_events, "disconnected " + id);
			Connector.OnErrorConnectingDevice += (sender, e) => Add(_events, e);
			Connector.OnCardVerifyKimaldi += (sender, e) => Add(_events, e);
			Connector.OnCardVerifyKimaldiButtonClicked += (sender, e) => Add(_events, e);
			Connector.OnKimaldiOnDigitalInput += (sender, e) => Add(_events, e);
		}

		/// <summary>
		/// Takes the first event of type T (matching, when given) raised so far or within the wait;
		/// else default.
		/// </summary>
		public T Next<T>(Func<T, bool> match = null, int wait = 3000)
		{
			return Take(_events, match, wait);
		}

		/// <summary>
		/// Takes this line from those the stand-in printed so far or within the wait; false if none.
		/// </summary>
		public bool Printed(string line, int wait = 3000)
		{
			return Take<string>(_printed, printed => printed == line, wait) != null;
		}

		/// <summary>
		/// Whether the condition holds within the wait.
		/// </summary>
		public static bool Until(Func<bool> condition, int wait)
		{
			Stopwatch waited = Stopwatch.StartNew();
			while (!condition() && waited.ElapsedMilliseconds < wait)
				Thread.Sleep(50);
			return condition();
		}

		private static void Add(List<object> items, object item)
		{
			lock (items)
			{
				items.Add(item);
				Monitor.PulseAll(items);
			}
		}

		private static T Take<T>(List<object> items, Func<T, bool> match, int wait)
		{
			Stopwatch waited = Stopwatch.StartNew();
			lock (items)
			{
				while (true)
				{
					int i = items.FindIndex(item => item is T && (match == null || match((T)item)));
					if (i >= 0)
					{
						T found = (T)items[i];
						items.RemoveAt(i);
						return found;
					}
					int left = wait - (int)waited.ElapsedMilliseconds;
					if (left <= 0)
						return default(T);
					Monitor.Wait(items, left);
				}
			}
		}

		public void Dispose()
		{
			((IDisposable)typeof(KimaldiConnector).GetField("_kimaldiPing", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Connector)).Dispose();
			Connector.Disconnect();
			Controller?.Dispose();
		}
	}
}
