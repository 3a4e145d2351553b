/*
 * Connects to a Kimaldi controller over either TCP (Kimaldi.BioNet) or UDP (Kimaldi.BioKSP),
 * chosen once from the kimaldiUdpCommunication setting, and turns the SDK callbacks into the base
 * class events. ConnectEthernet opens the port, subscribes the card, digital-input, node-timeout
 * and reset handlers, then sends the setup call. Card data from the UART and TTL callbacks is
 * decoded according to the reader type stored for each door in _doorDevices and raised as
 * CardVerifyKimaldi, while digital inputs update a per-input state table. Door unlocks drive a
 * relay and, for manual closing, a per-door chain of relay, closing and wait-open
 * System.Timers.Timer objects whose state also blocks unlocks on a paired door. A ping timer tests
 * the TCP link and rebuilds the connection when that test fails, and many remaining overrides only
 * raise an error event and return a fixed value.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Text;
using System.Threading;
using System.Timers;
using AccessUtils;
using DeviceConnections;

namespace KimaldiConnectorForm
{
	/// <summary>
	/// Wraps one controller connection. _kspIdDevRelations maps device ids to KSPAdress values
	/// (AppId, NodeId). In UDP mode that address selects the node. In both modes a device id must
	/// be in this table before its relay can be driven or reset.
	/// </summary>
	public class KimaldiConnector : DeviceConnection
	{
		/// <summary>
		/// SDK object for TCP mode. The ping handler replaces it with a new instance before
		/// reconnecting, and ConnectEthernet subscribes its handlers to whatever instance the field
		/// holds at that moment.
		/// </summary>
		Kimaldi.BioNet _kimaldiControl = new Kimaldi.BioNet();
		/// <summary>
		/// SDK object for UDP mode. Its calls take the AppId and NodeId of a KSPAdress to address a
		/// single node.
		/// </summary>
		Kimaldi.BioKSP _kimaldiControlUDP = new Kimaldi.BioKSP();
		private byte _mode;
		/// <summary>
		/// Return code of the last port open in ConnectEthernet; 0 means success. It starts at 0xff
		/// so it does not read as success before any call is made.
		/// </summary>
		private byte _result;
		/// <summary>
		/// Maps a DoorTypeKimaldi (UART_0, UART_1, DOOR_EXIT, DOOR_RETURN) to the ReaderTypeKimaldi
		/// that decides how raw card data is decoded. When a door type has no entry here, the UART
		/// path and the prefixed-track paths drop the read.
		/// </summary>
		private Hashtable _doorDevices;
		private KimaldiConnectorForm _kimaldiDeviceForm;
		/// <summary>
		/// Its integer value is the start index into the hex text when ParseMessageRS232_Data10H
		/// and ParseMessageTTL_Data10H cut out the card number.
		/// </summary>
		private KimaldiCardType _cardType;
		/// <summary>
		/// When true, a digital input changing to 1 calls UnlockDoor on the door with the same
		/// number.
		/// </summary>
		private bool _button;
		/// <summary>
		/// Manual-close timers, one per door. When one elapses, its door's relay fires again with
		/// _defaultDelay and that door's closing window starts.
		/// </summary>
		private System.Timers.Timer _timer1Relay;
		private System.Timers.Timer _timer2Relay;
		private System.Timers.Timer _timer3Relay;
		private System.Timers.Timer _timer4Relay;

		/// <summary>
		/// Closing timers tick every timeToClose ms and count ticks into the matching _closeCounts
		/// field until the matching limit is passed. While one runs, its door is in its closing
		/// window.
		/// </summary>
		private System.Timers.Timer _timerClosing1;
		private System.Timers.Timer _timerClosing2;
		private System.Timers.Timer _timerClosing3;
		private System.Timers.Timer _timerClosing4;

		/// <summary>
		/// Wait-open timers pause a closing window after an unlock arrives during it. When one
		/// elapses, it restarts the closing timer from zero ticks.
		/// </summary>
		private System.Timers.Timer _timerWaitOpen1;
		private System.Timers.Timer _timerWaitOpen2;
		private System.Timers.Timer _timerWaitOpen3;
		private System.Timers.Timer _timerWaitOpen4;

		/// <summary>
		/// Ticks counted by each closing timer. RedefineClosingTimer and LauchManualCloseTimer use
		/// this count to size the next interval.
		/// </summary>
		private int _closeCounts1;
		private int _closeCounts2;
		private int _closeCounts3;
		private int _closeCounts4;

		/// <summary>
		/// Tick limit for each closing timer, read from closeCountTicks. A timer stops on the tick
		/// where the count exceeds the limit, so a limit of 8 lasts 9 ticks.
		/// </summary>
		private int _closeCountsTimeOut1;
		private int _closeCountsTimeOut2;
		private int _closeCountsTimeOut3;
		private int _closeCountsTimeOut4;

		/// <summary>
		/// Periodic link test. Every relay command stops and restarts it, so its countdown begins
		/// again from that command.
		/// </summary>
		private System.Timers.Timer _kimaldiPing;


		/// <summary>
		/// Delay passed to the last manual unlock of each door. It is only written to the log when
		/// the manual-close timer elapses.
		/// </summary>
		private int _delay1;
		private int _delay2;
		private int _delay3;
		private int _delay4;

		/// <summary>
		/// Device id saved by LauchManualCloseTimer, so the manual-close handler can fire the relay
		/// on the same node.
		/// </summary>
		private string _idDevice1Timer;
		private string _idDevice2Timer;
		private string _idDevice3Timer;
		private string _idDevice4Timer;

		/// <summary>
		/// Relay delay used when a manual-close timer re-fires a door. It comes from
		/// defaultSecondReleaseTime.
		/// </summary>
		private int _defaultDelay;

		/// <summary>
		/// One result value per device id, filled with 0 for each KSP relation and overwritten by
		/// the UDP node-timeout handler.
		/// </summary>
		private Hashtable _nodeTimeOutResults;
		/// <summary>
		/// Symmetric map from each door index to its paired door, built from the openClosePair
		/// settings. The unlock checks use it to block a door while its pair is opening or closing.
		/// </summary>
		private Hashtable _pairsDoors;

		/// <summary>
		/// Chooses the UDP SDK object instead of the TCP one for every connect, command and ping
		/// path.
		/// </summary>
		private bool _kimaldiUdpCommunication;

		#region Constructor,Properties

		/// <summary>
		/// Construtor for this class.
		/// </summary>
		/// <param name="idDevice"></param>
		/// <param name="name"></param>
		/// <param name="location"></param>
		/// <param name="ip"></param>
		/// <param name="port"></param>
		/// <param name="doorDevices"></param>
		/// <param name="cardType"></param>
		/// <param name="button"></param>
		/// <param name="kspIdDevRelations"></param>
		/// <param name="timeDevice"></param>
		/// <param name="accessDevice"></param>
		/// <param name="deleteMovimentsAfterImport"></param>
		/// <param name="isIntegrated"></param>
		/// <param name="needCardConversion"></param>
		/// <param name="needSentTwoCards"></param>
		/// <param name="numberToAddTwoCards"></param>
		public KimaldiConnector(string idDevice, string name, string location, string ip, int port, Hashtable doorDevices, KimaldiCardType cardType, bool button, Hashtable kspIdDevRelations,
							bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards)
			: base(idDevice, name, location, ip, port, doorDevices, timeDevice, accessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards)
		{
			// The form receives this connector. Setting its name and IP is wrapped in a try, so a
			// failure there does not stop construction.
			_kimaldiDeviceForm = new KimaldiConnectorForm(this);

			try
			{
				_kimaldiDeviceForm.DevName = _name;
				_kimaldiDeviceForm.DevIp = _ip;
			}
			catch
			{ }

			_doorDevices = doorDevices;
			_mode = 0;
			_result = 0xff;

			_deviceType = DevicesType.Kimaldi;
			_timeTrackDeviceType = TimeTrackDevicesType.DEFAULT;

			_cardType = cardType;
			_button = button;

			// Inputs 1 to 4 start at 0, so the first digital-input event treats every input as
			// previously off.
			FillDigitalInput();

			_defaultDelay = 5;

			try
			{
				// A missing key yields null, and Convert.ToInt32 turns null into 0 without
				// throwing. The fallback of 5 therefore applies only when the value fails to
				// parse. The same holds for every setting read through Convert below.
				_defaultDelay = Convert.ToInt32(ConfigurationManager.AppSettings["defaultSecondReleaseTime"]);
			}
			catch
			{
				_defaultDelay = 5;
			}

			_delay1 = _defaultDelay;
			_delay2 = _defaultDelay;
			_delay3 = _defaultDelay;
			_delay4 = _defaultDelay;

			_closeCounts1 = 0;
			_closeCounts2 = 0;
			_closeCounts3 = 0;
			_closeCounts4 = 0;

			// Each door gets its own copy of the limit, so one door's limit can be reloaded
			// without touching the others.
			_closeCountsTimeOut1 = GetCountsToClose();
			_closeCountsTimeOut2 = GetCountsToClose();
			_closeCountsTimeOut3 = GetCountsToClose();
			_closeCountsTimeOut4 = GetCountsToClose();

			_kimaldiUdpCommunication = false;

			try
			{
				// A missing key yields false through Convert.ToBoolean(null), which selects TCP.
				_kimaldiUdpCommunication = Convert.ToBoolean(ConfigurationManager.AppSettings["kimaldiUdpCommunication"]);
			}
			catch
			{
				_kimaldiUdpCommunication = false;
			}


			// The timers are created stopped. Only a connect or an unlock starts them.
			InitTimers();
			BuildPairsReaders();

			// The relation table must be assigned before BuildNodeTimeOutResults, which walks its
			// keys.
			_kspIdDevRelations = kspIdDevRelations;
			_nodeTimeOutResults = BuildNodeTimeOutResults(_kspIdDevRelations);
		}

		/// <summary>
		/// Reads two door pairs and stores each one in both directions, so a lookup from either
		/// member finds the other. For example, settings 0 and 1 give {0→1, 1→0}. The values are
		/// compared with 0-based door indexes. Hashtable.Add throws on a key that is already
		/// present, so pairs sharing a door, or missing settings (all read as 0), stop the build at
		/// the first duplicate. Only the entries added before it remain, and the error is logged.
		/// </summary>
		private void BuildPairsReaders()
		{
			try
			{
				int reader1_1 = Convert.ToInt32(ConfigurationManager.AppSettings["openClosePair1_1"]);
				int reader1_2 = Convert.ToInt32(ConfigurationManager.AppSettings["openClosePair1_2"]);
				int reader2_1 = Convert.ToInt32(ConfigurationManager.AppSettings["openClosePair2_1"]);
				int reader2_2 = Convert.ToInt32(ConfigurationManager.AppSettings["openClosePair2_2"]);

				_pairsDoors = new Hashtable();
				_pairsDoors.Add(reader1_1, reader1_2);
				_pairsDoors.Add(reader1_2, reader1_1);
				_pairsDoors.Add(reader2_1, reader2_2);
				_pairsDoors.Add(reader2_2, reader2_1);
			}
			catch (Exception e)
			{
				LogMessage("Error Building pairs readers!", e);
			}
		}

		/// <summary>
		/// Creates three timers per door plus the ping timer, with intervals from configuration.
		/// AutoReset keeps its default of true, which is why each Elapsed handler stops its own
		/// timer. Elapsed runs on a thread-pool thread, so these handlers can run at the same time
		/// as SDK callbacks.
		/// </summary>
		private void InitTimers()
		{
			_timer1Relay = new System.Timers.Timer();
			_timer1Relay.Interval = GetOpenInterval();
			_timer1Relay.Elapsed += new System.Timers.ElapsedEventHandler(_timer1Relay_Elapsed);

			_timer2Relay = new System.Timers.Timer();
			_timer2Relay.Interval = GetOpenInterval();
			_timer2Relay.Elapsed += new System.Timers.ElapsedEventHandler(_timer2Relay_Elapsed);

			_timer3Relay = new System.Timers.Timer();
			_timer3Relay.Interval = GetOpenInterval();
			_timer3Relay.Elapsed += new System.Timers.ElapsedEventHandler(_timer3Relay_Elapsed);

			_timer4Relay = new System.Timers.Timer();
			_timer4Relay.Interval = GetOpenInterval();
			_timer4Relay.Elapsed += new System.Timers.ElapsedEventHandler(_timer4Relay_Elapsed);

			_timerWaitOpen1 = new System.Timers.Timer();
			_timerWaitOpen1.Interval = GetOpenInterval();
			_timerWaitOpen1.Elapsed += new System.Timers.ElapsedEventHandler(_timerWaitOpen1_Elapsed);

			_timerWaitOpen2 = new System.Timers.Timer();
			_timerWaitOpen2.Interval = GetOpenInterval();
			_timerWaitOpen2.Elapsed += new System.Timers.ElapsedEventHandler(_timerWaitOpen2_Elapsed);

			_timerWaitOpen3 = new System.Timers.Timer();
			_timerWaitOpen3.Interval = GetOpenInterval();
			_timerWaitOpen3.Elapsed += new System.Timers.ElapsedEventHandler(_timerWaitOpen3_Elapsed);

			_timerWaitOpen4 = new System.Timers.Timer();
			_timerWaitOpen4.Interval = GetOpenInterval();
			_timerWaitOpen4.Elapsed += new System.Timers.ElapsedEventHandler(_timerWaitOpen4_Elapsed);

			_timerClosing1 = new System.Timers.Timer();
			_timerClosing1.Interval = GetTimerCloseInterval();
			_timerClosing1.Elapsed += new System.Timers.ElapsedEventHandler(_timerClosing1_Elapsed);

			_timerClosing2 = new System.Timers.Timer();
			_timerClosing2.Interval = GetTimerCloseInterval();
			_timerClosing2.Elapsed += new System.Timers.ElapsedEventHandler(_timerClosing2_Elapsed);

			_timerClosing3 = new System.Timers.Timer();
			_timerClosing3.Interval = GetTimerCloseInterval();
			_timerClosing3.Elapsed += new System.Timers.ElapsedEventHandler(_timerClosing3_Elapsed);

			_timerClosing4 = new System.Timers.Timer();
			_timerClosing4.Interval = GetTimerCloseInterval();
			_timerClosing4.Elapsed += new System.Timers.ElapsedEventHandler(_timerClosing4_Elapsed);


			_kimaldiPing = new System.Timers.Timer();
			_kimaldiPing.Interval = GetKimaldiPingInterval();
			_kimaldiPing.Elapsed += new System.Timers.ElapsedEventHandler(_kimaldiPing_Elapsed);
		}

		#region Timers

		/// <summary>
		/// Ping period in ms, with a fallback of 10000 when the value fails to parse.
		/// Timer.Interval only accepts values above 0, so the setting must be a positive number.
		/// </summary>
		private double GetKimaldiPingInterval()
		{
			try
			{
				return Convert.ToInt32(ConfigurationManager.AppSettings["kimaldiPingInterval"]);
			}
			catch (Exception e)
			{
				LogMessage("Error Getting kimaldiPingInterval!! Assuming value : " + 10000, e);
				return 10000;
			}
		}

		/// <summary>
		/// Starting interval in ms for the manual-close and wait-open timers, with a fallback of
		/// 3900. The closing handlers also restore the manual-close timers to this value when a
		/// closing window ends.
		/// </summary>
		private double GetOpenInterval()
		{
			try
			{
				return Convert.ToInt32(ConfigurationManager.AppSettings["defaultManualClosingWaitTime"]);
			}
			catch (Exception e)
			{
				LogMessage("Error Getting defaultManualClosingWaitTime!! Assuming value : " + 3900, e);
				return 3900;
			}
		}

		/// <summary>
		/// Number of closing-timer ticks in one closing window, with a fallback of 8.
		/// </summary>
		private int GetCountsToClose()
		{
			try
			{
				return Convert.ToInt32(ConfigurationManager.AppSettings["closeCountTicks"]);
			}
			catch (Exception e)
			{
				LogMessage("Error Getting CountsToClose!! Assuming value 8", e);
				return 8;
			}
		}

		/// <summary>
		/// Length of one closing-timer tick in ms, with a fallback of 500. It is also the unit
		/// multiplied by tick counts for the wait-open and manual-close intervals.
		/// </summary>
		private int GetTimerCloseInterval()
		{
			try
			{
				return Convert.ToInt32(ConfigurationManager.AppSettings["timeToClose"]);
			}
			catch (Exception e)
			{
				LogMessage("Error Getting TimerCloseInterval!! Assuming value 500", e);
				return 500;
			}
		}

		#endregion

		/// <summary>
		/// Replaces the input table with inputs 1 to 4 set to 0. It runs at construction and
		/// whenever the controller reports all inputs off.
		/// </summary>
		private void FillDigitalInput()
		{
			//Inicializar os diginAux como 0.
			_digitalInput = new Hashtable();
			_digitalInput.Add(1, 0);
			_digitalInput.Add(2, 0);
			_digitalInput.Add(3, 0);
			_digitalInput.Add(4, 0);
		}

		#endregion Constructor,Properties
		#region Connection

		/// <summary>
		/// UDP reset answer. The sender's AppId and NodeId are mapped back to a device id before
		/// ConnectedDevice is raised.
		/// </summary>
		private void _kimaldiControl_AnsHotResetUDP(byte uiAppId, byte uiNodeId)
		{
			LogMessage("On _kimaldiControl_AnsHotResetUDP receive !  ");
			ConnectedDevice(this, GetIdDevice(uiAppId, uiNodeId));
		}

		/// <summary>
		/// TCP reset answer. The link carries a single node, so the connector's own id is reported.
		/// </summary>
		internal void _kimaldiControl_AnsHotReset()
		{
			LogMessage("On _kimaldiControl_AnsHotReset receive !  ");
			ConnectedDevice(this, IdDevice);
		}


		#endregion Connection
		#region DisConnect

		/// <summary>
		/// Subscribed in TCP mode only. It raises DisconnectedDevice with the SDK object as the
		/// sender.
		/// </summary>
		public void _kimaldiControl_TCPClose(object sender, EventArgs e)
		{
			//Envia o evento que nao conecta ao Kimald
			DisconnectedDevice(sender, _idDevice);
		}

		#endregion DisConnect

		#region DigItalInput

		/// <summary>
		/// UDP digital-input callback. The sending node is resolved to a device id, and "0" is used
		/// when it is unknown.
		/// </summary>
		private void _kimaldiControl_OnDigitalInputUDP(byte uiAppId, byte uiNodeId, byte DigInput)
		{
			DigitalInputReceive(DigInput, GetIdDevice(uiAppId, uiNodeId));
		}

		/// <summary>
		/// TCP digital-input callback, reported under the connector's own id.
		/// </summary>
		public void _kimaldiControl_OnDigitalInput(byte DigInput)
		{
			DigitalInputReceive(DigInput, _idDevice);
		}

		/// <summary>
		/// Treats DigInput as a bit mask where bit k is input k+1, and stores each input as 0 or 1.
		/// Example: 5 is "101", length 3. The padding loop clears input 4, then the characters map
		/// to inputs 3, 2 and 1, giving 1, 0, 1. Values above 15 also write inputs beyond 4. The
		/// table is then sent with KimaldiOnDigitalInput. An exception is logged and skips that
		/// event.
		/// </summary>
		private void DigitalInputReceive(byte DigInput, string idDevice)
		{
			try
			{
				AccessUtils.AccessUtils.Log.Info("On _kimaldiControl_OnDigitalInput receive ! DigInput : " + DigInput);

				if (DigInput != 0)
				{
					AccessUtils.AccessUtils.Log.Info("DigInput : " + DigInput);

					// The binary text puts the most significant bit first, so character i maps to
					// input length - i.
					string digInp = Convert.ToString(DigInput, 2);
					int length = digInp.Length;

					//Preenche os digitalvalues que faltam para 4 bits.
					if (length < 4)
					{
						// Clears the high inputs that have no character in digInp, counting down
						// from input 4 to input length + 1.
						for (int i = 0; i < 4 - length; i++)
						{
							DigitalInput[4 - i] = 0;
						}
					}

					bool printed = false;
					//Vai buscar o digitalValue atual e verifica se o mesmo foi alterado.
					for (int i = 0; i < length; i++)
					{
						AccessUtils.AccessUtils.Log.Info("Iterating for digital values");
						if (digInp[i] == '1')
						{
							AccessUtils.AccessUtils.Log.Info("digitalValue[" + i + "] set to '1'! ");
							// Unlocks only when the input changes to 1, so an input that stays at
							// 1 across events is not triggered again. The door number equals the
							// input number, and the relay delay is fixed at 20.
							if (_button)
							{
								AccessUtils.AccessUtils.Log.Info("In button -> digital DigitalInput[length - i] : " + Convert.ToInt16(DigitalInput[length - i]));
								if (Convert.ToInt16(DigitalInput[length - i]) != 1)
								{
									UnlockDoor(idDevice, 20, length - i, false);
								}
							}
							DigitalInput[length - i] = 1;
							// Only the first set character, which is the highest-numbered active
							// input, raises the button event, and only once per call. The whole
							// bit string is passed along with it.
							if (!printed)
							{
								printTicket(digInp, idDevice);
								printed = true;
							}
						}
						else
							DigitalInput[length - i] = 0;
					}
				}
				else
				{
					AccessUtils.AccessUtils.Log.Info("e.digInput " + DigInput + " != 0 !! Going to reset hashtable!");
					// When all inputs are off, the table is reset instead of walking the bits.
					FillDigitalInput();
				}

				KimaldiOnDigitalInput(new KimaldiOnDigitalInputEventArgs(DigitalInput, idDevice, _idDevice));
			}
			catch (Exception ex)
			{
				AccessUtils.AccessUtils.Log.Error("Error on _kimaldiControl_OnDigitalInput for ksp : " + IdDevice, ex);
			}
		}




		/// <summary>
		/// Raises CardVerifyKimaldiButtonClicked with the binary input string and the reporting
		/// device id.
		/// </summary>
		private void printTicket(string button, string idDevice)
		{
			CardVerifyKimaldiButtonClicked(this, new CardVerifyKimaldiButtonClickEventArgs(button, idDevice));
		}

		#endregion
		#region InputRead


		#region UART


		private string ParseBarcode(string dataFromReader)
		{
			return string.Empty;
		}

		/// <summary>
		/// UDP UART callback. The sending node is resolved to a device id. The Ins argument is not
		/// passed on.
		/// </summary>
		private void _kimaldiControl_AnsInputUARTUDP(byte uiAppId, byte uiNodeId, byte NumUART, string Ins, string Data)
		{
			UARTReceived(NumUART, Data, GetIdDevice(uiAppId, uiNodeId));
		}

		/// <summary>
		/// TCP UART callback, reported under the connector's own id.
		/// </summary>
		public void _kimaldiControl_AnsInputUART(byte NumUART, string Ins, string Data)
		{
			UARTReceived(NumUART, Data, _idDevice);
		}

		/// <summary>
		/// Only UART 0 and UART 1 are handled, and only when _doorDevices has an entry for them.
		/// The stored reader type then picks the decoding. Exceptions inside the decoding block are
		/// only logged, so CardVerifyKimaldi still fires with whatever strLong holds, which is "-1"
		/// if decoding failed before assigning it. Branches that return skip the event entirely.
		/// </summary>
		private void UARTReceived(byte NumUART, string Data, string idDevice)
		{
			try
			{
				AccessUtils.AccessUtils.Log.Info("UART receive!!! " + Data);

				if (Data == null)
				{
					LogMessage("Uart value receive is null!");
					return;
				}

				DoorTypeKimaldi doorType = DoorTypeKimaldi.DOOR_ENTER;
				string number10H = String.Empty;
				string strLong = "-1";

				// UART 0 maps to door type UART_0 and UART 1 to UART_1. Any other UART number
				// returns without an event.
				if (NumUART == 0)
				{
					doorType = DoorTypeKimaldi.UART_0;

					if (!_doorDevices.Contains(doorType))
					{
						AccessUtils.AccessUtils.Log.Info("_doorDevices dont contain UART_0");
						return;
					}
				}

				else if (NumUART == 1)
				{
					doorType = DoorTypeKimaldi.UART_1;

					if (!_doorDevices.Contains(doorType))
					{
						AccessUtils.AccessUtils.Log.Info("_doorDevices dont contain UART_1");
						return;
					}
				}

				else
				{
					AccessUtils.AccessUtils.Log.Info("return end!!");
					return;
				}

				try
				{
					//Caso o leitor seja um RFID-EM
					if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.READER_RFID_EM)
					{
						// Decodes the 10 hex characters that follow the first character, starting
						// at the _cardType offset. On a parse failure the helper returns 0, so the
						// read goes out as "0".
						strLong = ParseMessageRS232_Data10H(Data, out number10H).ToString();
						AccessUtils.AccessUtils.Log.Info("number10H for RFID_EM uart : " + strLong);
						number10H = strLong;
					}
					else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.READER_MAGSTRIPE)
					{
						// O numero recebido dos magstripe e dado por ;XX;NumberXX
						int x = Data.IndexOf(';');

						// Drops everything up to and including the first ';', and also the final
						// character. For example, ";12345?" gives x = 0 and Substring(1, 5) =
						// "12345".
						string number = Data.Substring(x + 1, (Data.Length - x - 2));
						// The hex text written to the out argument is replaced on the next line by
						// the decimal value.
						strLong = ParseMessageMagstripe(number, out number10H).ToString();
						number10H = strLong;
						AccessUtils.AccessUtils.Log.Info("number10H for Magstripe uart : " + strLong);
					}
					else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.READER_RFID_MIFARE)
					{
						// The hex text between the first character and the last three is parsed. A
						// failure there yields "0" rather than an exception.
						strLong = ParseMessageRS232_Data10HMifare(Data).ToString();
						number10H = strLong;
						AccessUtils.AccessUtils.Log.Info("number10H for mifare uart : " + strLong);
					}
					else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.READER_RFID_CPS_MIFARE)
					{
						string numberSplit;
						long numberValue;
						string binaryValue;
						string data;
						try
						{
							// Drops the first character and the last three, leaving the hex card
							// number. For example, a twelve-character input keeps the eight
							// characters starting at index 1.
							numberSplit = Data.Substring(1, Data.Length - 4);

							//converting received value to the lowest possible bits
							numberValue = Convert.ToInt64(numberSplit, 16);
							binaryValue = Convert.ToString(numberValue, 2);
							// Keeps the low 24 bits, and the next lines append the fixed low byte
							// 0x88. Example: hex 1234ABCD keeps 0x34ABCD, giving 0x34ABCD88 =
							// 883674504. A value shorter than 24 bits makes Substring throw, and
							// the read is dropped with no event.
							data = binaryValue.Substring(binaryValue.Length - 24);

							//adding the fixed byte 10001000
							data = data + "10001000";
							//final value
							strLong = Convert.ToInt64(data, 2).ToString();
							number10H = strLong;
						}
						catch (Exception)
						{
							return;
						}
					}
					else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.READER_BARCODE)
					{
						//Prefixo "F" no barcode significa o code 39, a "F" eh definida no leitor.
						if (Data.StartsWith("F"))
						{
							// Only one leading F is removed before the length cut.
							AccessUtils.AccessUtils.Log.Debug("remove char F from barcode type: " + Data);
							Data = Data.Remove(0, 1);
							AccessUtils.AccessUtils.Log.Debug("Number after delete char F: " + Data);
						}
						// Keeps at most the first 13 characters by trimming from the end.
						while (Data.Length > 13)
						{
							AccessUtils.AccessUtils.Log.Debug("Number has more than 13: " + Data);
							Data = Data.Remove(Data.Length - 1);
						}
						strLong = Data;
						number10H = strLong;
					}
					else
					{
						AccessUtils.AccessUtils.Log.Info("final else");
						return;
					}


					try
					{
						AccessUtils.AccessUtils.Log.Info("calling CardVerifyKimaldi");
					}
					catch (Exception)
					{ }

				}
				catch (Exception e)
				{
					AccessUtils.AccessUtils.Log.Info("Error on _kimaldiControl_AnsInputUART", e);
				}

				// Sent for both UART numbers. In every branch that completes, strLong and
				// number10H carry the same decimal text.
				CardVerifyKimaldi(this, new CardVerifyKimaldiEventArgs(idDevice, _name, _ip, doorType, strLong, number10H, _idDevice));

			}

			catch (Exception ex)
			{
				AccessUtils.AccessUtils.Log.Error("Error on _kimaldiControl_AnsInputUART", ex);
			}
		}
		#endregion UART

		#region TTL
		/// <summary>
		/// UDP track callback. The sending node is resolved to a device id.
		/// </summary>
		private void _kimaldiControl_OnTrackUDP(byte uiAppId, byte uiNodeId, string Track)
		{
			TTLReceived(Track, GetIdDevice(uiAppId, uiNodeId));
		}

		/// <summary>
		/// TCP track callback, reported under the connector's own id.
		/// </summary>
		public void _kimaldiControl_OnTrack(string Track)
		{
			TTLReceived(Track, _idDevice);
		}

		/// <summary>
		/// The first character of Track selects the door, and most branches drop it before
		/// decoding. A decoding exception inside a branch returns without an event. An exception
		/// elsewhere in the region is logged by its outer catch, and the event still fires with the
		/// values set so far. number10H starts as "-1" for that case.
		/// </summary>
		private void TTLReceived(string Track, string idDevice)
		{
			try
			{
				AccessUtils.AccessUtils.Log.Info("TTL receive!!! " + Track);


				string allNumber = string.Empty;
				string allData = string.Empty;
				string number10H = "-1";

				DoorTypeKimaldi doorType = DoorTypeKimaldi.DOOR_ENTER;
				// '*' means DOOR_EXIT and '#' means DOOR_RETURN. Each is dropped when _doorDevices
				// has no entry for that door.
				if (Track.StartsWith("*"))
				{
					doorType = DoorTypeKimaldi.DOOR_EXIT;

					if (!_doorDevices.Contains(doorType))
					{
						AccessUtils.AccessUtils.Log.Info("Track.StartsWith * - return: doortype:  " + doorType);
						return;
					}

				}
				else if (Track.StartsWith("#"))
				{
					doorType = DoorTypeKimaldi.DOOR_RETURN;

					if (!_doorDevices.Contains(doorType))
					{
						AccessUtils.AccessUtils.Log.Info("Track.StartsWith # - return: doortype:  " + doorType);
						return;
					}

				}
				else
				{
					// Any other first character also means DOOR_EXIT, but without the presence
					// check. A missing entry then fails the reader-type cast below, which the
					// region's catch logs.
					doorType = DoorTypeKimaldi.DOOR_EXIT;
					AccessUtils.AccessUtils.Log.Info("Track.StartsWith Nothing - return: ");
				}

				#region LongReception
				try
				{
					AccessUtils.AccessUtils.Log.Info("start");

					if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.READER_RFID_EM)
					{
						try
						{
							AccessUtils.AccessUtils.Log.Info("***** RFID_EM *****");

							allNumber = Track.Remove(0, 1);
							AccessUtils.AccessUtils.Log.Info("allNumber: " + allNumber);

							// The track digits are decimal. Converting them to hex lets whole hex
							// digits be cut.
							allData = Convert.ToInt64(allNumber).ToString("X");
							AccessUtils.AccessUtils.Log.Info("allData: " + allData);

							// Drops the two most significant hex digits. Example: "*1234567890"
							// gives 1234567890, then "499602D2", then "9602D2", which is 9831122.
							allData = allData.Substring(2, allData.Length - 2);
							AccessUtils.AccessUtils.Log.Info("allData: " + allData);

							long number = long.Parse(allData, System.Globalization.NumberStyles.HexNumber);
							number10H = number.ToString();

							AccessUtils.AccessUtils.Log.Info("number10H: " + number10H);

							allData = number10H;
						}
						catch (Exception ex)
						{
							AccessUtils.AccessUtils.Log.Error(ex.Message, ex);
							AccessUtils.AccessUtils.Log.Info("return conversion EM");
							return;
						}
					}
					else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.READER_RFID_MIFARE)
					{
						try
						{
							AccessUtils.AccessUtils.Log.Info("***** RFID_Mifare *****");

							// Removes every '#', not just the first character, then parses the
							// remaining text as decimal.
							Track = Track.Replace("#", "");
							allNumber = Track;
							number10H = Convert.ToInt64(allNumber).ToString();
							allData = number10H;
						}
						catch
						{
							AccessUtils.AccessUtils.Log.Info("return");
							return;
						}
					}
					else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.READER_MAGSTRIPE)
					{
						try
						{
							AccessUtils.AccessUtils.Log.Info("***** Magstripe *****");

							// Drops the prefix character, cuts at '=' and parses the rest as
							// decimal. allData ends as the same decimal text.
							allNumber = Track.Remove(0, 1);
							AccessUtils.AccessUtils.Log.Info("allNumber:  " + allNumber);

							number10H = ParseMessageMagstripe(allNumber, out allData).ToString();
							allData = number10H;

							AccessUtils.AccessUtils.Log.Info("+++++ Magstripe +++++");
						}
						catch
						{
							AccessUtils.AccessUtils.Log.Info("return");
							return;
						}
					}

					else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.READER_BARCODE)
					{
						try
						{
							AccessUtils.AccessUtils.Log.Info("***** Barcode *****");

							allNumber = Track.Remove(0, 1);
							number10H = ParseBarcode(allNumber);
							allData = number10H;
						}
						catch
						{
							AccessUtils.AccessUtils.Log.Info("return");
							return;
						}
					}
					else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.READER_RFID_H10302)
					{
						try
						{
							AccessUtils.AccessUtils.Log.Info("***** RFID_H10302 *****");

							// The remaining digits are read as an octal number written with
							// decimal digits, then converted to an H10302 value.
							allNumber = Track.Remove(0, 1);

							long octalNumber = Convert.ToInt64(allNumber);

							number10H = ConvertOctalToH10302(octalNumber).ToString();
							allData = number10H;

							AccessUtils.AccessUtils.Log.Debug("KimaldiConnector - Tag Number: " + number10H);
						}
						catch
						{
							AccessUtils.AccessUtils.Log.Info("return");
							return;
						}
					}
					else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.READER_RFID_CPS_MIFARE)
					{
						try
						{
							AccessUtils.AccessUtils.Log.Info("***** RFID_Mifare_Promag *****");
							allNumber = Track.Remove(0, 1);

							// Uses the same 24-bit plus 0x88 packing as the UART branch, but the
							// track gives the number in decimal rather than hex.
							long numberValue = Convert.ToInt64(allNumber);
							string binaryValue = Convert.ToString(numberValue, 2);
							string data = binaryValue.Substring(binaryValue.Length - 24);

							//adding the fixed byte 10001000
							data = data + "10001000";
							//final value
							number10H = Convert.ToInt64(data, 2).ToString();

							allData = number10H;
						}
						catch
						{
							AccessUtils.AccessUtils.Log.Info("return");
							return;
						}
					}
					else
					{
						AccessUtils.AccessUtils.Log.Info("None reader return");
						return;
					}

				}
				catch (Exception e)
				{
					AccessUtils.AccessUtils.Log.Info("error _kimaldiControl_OnTrack", e);
					AccessUtils.AccessUtils.Log.Info("allNumber:  " + allNumber);
					AccessUtils.AccessUtils.Log.Info("number10H:  " + number10H);
					AccessUtils.AccessUtils.Log.Info("allData:  " + allData);
					AccessUtils.AccessUtils.Log.Info("Track:  " + Track);
				}
				#endregion


				// Unlike the UART path, the first number argument is number10H and the second is
				// allData. In the branches that complete, both hold the same decimal text.
				CardVerifyKimaldi(this, new CardVerifyKimaldiEventArgs(idDevice, _name, _ip, doorType, number10H, allData, _idDevice));
			}
			catch (Exception ex)
			{
				AccessUtils.AccessUtils.Log.Info("error _kimaldiControl_OnTrack 2", ex);
			}
		}

		/// <summary>
		/// Cuts the text at the first '=' and parses the rest as a decimal long. For example,
		/// "12345=99" gives 12345 and allData "3039". Text that is not numeric makes
		/// Convert.ToInt64 throw, and the exception reaches the caller.
		/// </summary>
		private long ParseMessageMagstripe(string dataFromReader, out string allData)
		{
			long number10H = -1;
			int index = dataFromReader.IndexOf('=');
			AccessUtils.AccessUtils.Log.Info("***ParseMessageMagstripe***");
			if (index != -1)
			{
				int lenAux = dataFromReader.Length - index;
				AccessUtils.AccessUtils.Log.Info("len   " + lenAux);
				dataFromReader = dataFromReader.Remove(index, lenAux);
			}
			AccessUtils.AccessUtils.Log.Info("end if");
			number10H = Convert.ToInt64(dataFromReader);

			AccessUtils.AccessUtils.Log.Info("number10H   " + number10H);

			allData = number10H.ToString("X");

			AccessUtils.AccessUtils.Log.Info("+++ParseMessageMagstripe+++");


			return number10H;
		}

		/// <summary>
		/// Expands each digit into 3 bits, then trims or left-pads the result to exactly 37 bits,
		/// then drops the top and bottom bit to leave 35 bits. Example: 17 becomes "001" + "111",
		/// is padded to 37 bits, and bits 1 to 35 give 7, which is octal 17 (15) shifted right by
		/// one. Digits must be 0 to 7, because Get3BitString writes 8 and 9 with four bits.
		/// </summary>
		private long ConvertOctalToH10302(long numberFromReader)
		{
			//transform the long into a string value
			StringBuilder finalBinary = new StringBuilder();
			string octalThreeNumber = string.Empty;
			string numberStr = Convert.ToString(numberFromReader);

			for (int i = 0; i < numberStr.Length; i++)
			{
				int number = Int32.Parse(numberStr[i].ToString());
				octalThreeNumber = Get3BitString(number);
				finalBinary.Append(octalThreeNumber);
			}

			// Longer inputs lose their leading bits, so only the low 37 bits remain.
			if (finalBinary.Length > 37)
				finalBinary.Remove(0, finalBinary.Length - 37);

			//ADD zeros up to the 37 bits
			if (finalBinary.Length < 37)
			{
				int LenAux = 37 - finalBinary.Length;
				for (int i = 0; i < LenAux; i++)
					finalBinary.Insert(0, "0");
			}

			//remove first bit
			finalBinary.Remove(0, 1);

			//remove last bit
			finalBinary.Remove(finalBinary.Length - 1, 1);

			// convert the bits to long/decimal
			long returnValue = Convert.ToInt64(finalBinary.ToString(), 2);

			return returnValue;
		}

		/// <summary>
		/// Left-pads the binary form to three characters. For example, 5 gives "101" and 2 gives
		/// "010".
		/// </summary>
		private String Get3BitString(int number)
		{
			StringBuilder outNumber = new StringBuilder();

			outNumber.Append(Convert.ToString(number, 2));

			if (outNumber.Length < 3)
			{
				int LenAux = 3 - outNumber.Length;
				for (int i = 0; i < LenAux; i++)
					outNumber.Insert(0, "0");
			}

			return outNumber.ToString();
		}

		/// <summary>
		/// Parses decimal text, writes it as hex left-padded to 10 digits in allData, and returns
		/// the hex digits from the _cardType offset. Example: "255" gives "FF", then "00000000FF".
		/// The first two digits are read as version and customer codes but are only logged. A value
		/// with more than 10 hex digits is not padded and keeps all of its digits.
		/// </summary>
		private long ParseMessageTTL_Data10H(string dataFromReader, out string allData)
		{
			string number = string.Empty;
			string versionCode = string.Empty;
			string customerCode = string.Empty;

			AccessUtils.AccessUtils.Log.Info("dataFromReader: " + dataFromReader);

			long numberAux = Convert.ToInt64(dataFromReader);

			AccessUtils.AccessUtils.Log.Info("number: " + numberAux);

			allData = numberAux.ToString("X");
			AccessUtils.AccessUtils.Log.Info("allData : " + allData);

			if (allData.Length < 10)
			{
				int LenAux = 10 - allData.Length;
				for (int i = 0; i < LenAux; i++)
					allData = "0" + allData;
			}

			versionCode = allData.Substring(0, 1);
			AccessUtils.AccessUtils.Log.Info("versionCode: " + versionCode);

			customerCode = allData.Substring(1, 1);
			AccessUtils.AccessUtils.Log.Info("customerCode: " + customerCode);

			number = allData.Substring((int)_cardType);

			return long.Parse(number, System.Globalization.NumberStyles.HexNumber);
		}

		/// <summary>
		/// Takes the 10 characters after the first one as the hex field and parses from the
		/// _cardType offset. If _cardType converts to 2, "X0123456789" returns 0x23456789. Input
		/// that is too short, or text that is not hex, returns 0 with allData "0".
		/// </summary>
		private long ParseMessageRS232_Data10H(string dataFromReader, out string allData)
		{
			string number = string.Empty;
			allData = "0";
			long number10H = 0;
			try
			{
				allData = dataFromReader.Substring(1, 10);
				number = allData.Substring((int)_cardType);
				number10H = long.Parse(number, System.Globalization.NumberStyles.HexNumber);
			}
			catch (Exception e)
			{
				number10H = 0;
				allData = "0";
				LogMessage("error on ParseMessageRS232_Data10HMifare!! ", e);
			}

			return number10H;
		}


		/// <summary>
		/// Parses the hex text between the first character and the last three. Any failure,
		/// including input shorter than five characters, returns 0.
		/// </summary>
		private long ParseMessageRS232_Data10HMifare(string dataFromReader)
		{
			string number = "0";

			long number10H = 0;
			LogMessage("received data from RS232 reader : " + dataFromReader);
			try
			{
				number = dataFromReader.Substring(1, dataFromReader.Length - 4);
				number10H = long.Parse(number, System.Globalization.NumberStyles.HexNumber);
			}
			catch (Exception e)
			{
				number = "0";
				number10H = 0;
				LogMessage("error on ParseMessageRS232_Data10HMifare!! ", e);
			}

			return number10H;
		}
		#endregion TTL
		#endregion InputRead

		#region NodeTimeOut

		/// <summary>
		/// UDP node timeout. It logs and writes result 0 for the device at that AppId and NodeId.
		/// Connected is not changed here.
		/// </summary>
		private void _kimaldiControl_NodeTimeOutUDP(byte uiAppId, byte uiNodeId)
		{
			AccessUtils.AccessUtils.Log.Warn("NodeTimeOut on device node : " + uiAppId + "." + uiNodeId);
			int result = 0;
			AccessUtils.AccessUtils.Log.Info("result SetUpBIOMAX2(" + uiAppId + "." + uiNodeId + ") :" + result);
			_nodeTimeOutResults[GetIdDevice(uiAppId, uiNodeId)] = result;
		}

		/// <summary>
		/// TCP node timeout. It only marks the connection down. The ping timer's next TestNodeLink
		/// decides whether to reconnect.
		/// </summary>
		internal void _kimaldiControl_NodeTimeOut()
		{
			try
			{

				LogMessage("NodeTimeOut on device node : " + IdDevice);
				Connected = false;
			}
			catch (Exception e)
			{
				LogMessage("NodeTimeOut on device node error: " + IdDevice, e);
			}

		}

		#endregion NodeTimeOut

		#region ConnectDisconnect


		/// <summary>
		/// Fixed TCP port on the controller, used by ConnectEthernet.
		/// </summary>
		private int RemotePort()
		{
			return 1001;
		}

		private int LocalPort()
		{
			return 0;
		}


		/// <summary>
		/// The steps run in a fixed order: open the port, subscribe the handlers, send the setup,
		/// and then, only if the setup did not fail on every node, restart the ping and set
		/// _connected. Any failure raises ErrorConnectingDevice with the exception text and returns
		/// false. In TCP mode the ping handler creates a fresh BioNet before calling this method,
		/// so the handlers are subscribed on the new object.
		/// </summary>
		public override bool ConnectEthernet()
		{
			Connected = false;

			try
			{
				LogMessage("Try connect device ip : " + _ip);

				// UDP uses port 6001 on the controller. TCP uses RemotePort and LocalPort.
				if (_kimaldiUdpCommunication)
					_result = _kimaldiControlUDP.OpenPortUDP(_ip, 6001);
				else
					_result = _kimaldiControl.OpenPortTCP(_ip, RemotePort(), LocalPort());

				// A non-zero return is an error code. Throwing here sends it to the catch, which
				// reports it.
				if (_result != 0)
				{
					throw new Exception("Error Code Open Port : " + _result);
				}
				LogMessage("open port ip : " + _ip + " result : " + _result);

				ArrayList results = new ArrayList();

				if (_kimaldiUdpCommunication)
				{
					_kimaldiControlUDP.AnsInputUART += new Kimaldi.BioKSP.AnsInputUARTEventHandler(_kimaldiControl_AnsInputUARTUDP);
					_kimaldiControlUDP.OnTrack += new Kimaldi.BioKSP.OnTrackEventHandler(_kimaldiControl_OnTrackUDP);
					_kimaldiControlUDP.NodeTimeOut += new Kimaldi.BioKSP.NodeTimeOutEventHandler(_kimaldiControl_NodeTimeOutUDP);
					_kimaldiControlUDP.OnDigitalInput += new Kimaldi.BioKSP.OnDigitalInputEventHandler(_kimaldiControl_OnDigitalInputUDP);
					_kimaldiControlUDP.AnsHotReset += new Kimaldi.BioKSP.AnsHotResetEventHandler(_kimaldiControl_AnsHotResetUDP);

					// Each related KSP node gets its own setup call and result. A single node
					// failing does not fail the connection while another node succeeds.
					foreach (string idDevice in _kspIdDevRelations.Keys)
					{
						KSPAdress kspAdress = (KSPAdress)_kspIdDevRelations[idDevice];
						int result = _kimaldiControlUDP.SetUpBIOMAX2(kspAdress.AppId, kspAdress.NodeId, 0, "");
						LogMessage("result SetUpBIOMAX2 " + kspAdress.AppId + "." + kspAdress.NodeId + " = " + result);
						results.Add(result);
					}
				}
				else
				{
					_kimaldiControl.AnsInputUART += new Kimaldi.BioNet.AnsInputUARTEventHandler(_kimaldiControl_AnsInputUART);
					_kimaldiControl.OnTrack += new Kimaldi.BioNet.OnTrackEventHandler(_kimaldiControl_OnTrack);
					_kimaldiControl.NodeTimeOut += new Kimaldi.BioNet.NodeTimeOutEventHandler(_kimaldiControl_NodeTimeOut);
					_kimaldiControl.OnDigitalInput += new Kimaldi.BioNet.OnDigitalInputEventHandler(_kimaldiControl_OnDigitalInput);
					_kimaldiControl.AnsHotReset += new Kimaldi.BioNet.AnsHotResetEventHandler(_kimaldiControl_AnsHotReset);
					_kimaldiControl.TCPClose += new EventHandler(_kimaldiControl_TCPClose);


					// TCP talks to a single node, so it produces one setup result.
					results.Add(_kimaldiControl.SetUpBiomax2(0));
				}

				// Closes the port that was just opened before failing, so a later ConnectEthernet
				// starts from a closed port.
				if (ExistsErrorsInAll(results))
				{
					if (_kimaldiUdpCommunication)
						_kimaldiControlUDP.ClosePort();
					else
						_kimaldiControl.ClosePort();
					throw new Exception("Error Code Setup BioMax : " + _result);
				}

				// Calling Stop and then Start restarts the ping countdown from this moment.
				_kimaldiPing.Stop();
				_kimaldiPing.Start();
				_connected = true;
			}
			catch (Exception ex)
			{
				// The stored error text combines the generic message for this error kind with the
				// exception message and source.
				_lastError = LastError.ErrorConnectingEthernet;
				_lastErrorString = GetStringFromLastError() + "\n" + ex.Message + "\nSource : " + ex.Source;

				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
			}

			return _connected;
		}

		/// <summary>
		/// Counts results other than 0 and 10, and returns true only when every result is such an
		/// error. For example, {0, 5} gives false and {5, 7} gives true. An empty list gives 0
		/// &gt;= 0 and therefore returns true. A value that Convert.ToInt32 cannot handle ends in
		/// the catch, which returns false.
		/// </summary>
		private bool ExistsErrorsInAll(ArrayList results)
		{

			try
			{
				int nrErrors = 0;

				for (int i = 0; i < results.Count; i++)
				{
					if (!(Convert.ToInt32(results[i]) == 0 || Convert.ToInt32(results[i]) == 10))
						nrErrors++;
				}

				if (nrErrors >= results.Count)
					return true;
			}
			catch
			{ }

			return false;
		}

		/// <summary>
		/// Applies the same rule to the values of a Hashtable. Those values must be boxed ints for
		/// the foreach cast to succeed.
		/// </summary>
		private bool ExistsErrorsInAll(Hashtable results)
		{

			try
			{
				int nrErrors = 0;

				foreach (int res in results.Values)
				{
					if (!(res == 0 || res == 10))
						nrErrors++;
				}

				if (nrErrors >= results.Count)
					return true;
			}
			catch
			{ }

			return false;
		}

		/// <summary>
		/// Closes the port used by the current mode and clears _connected. An exception raises the
		/// error event and returns false.
		/// </summary>
		public override bool Disconnect()
		{
			try
			{
				if (_kimaldiUdpCommunication)
				{
					_kimaldiControlUDP.ClosePort();
				}
				else
				{
					_kimaldiControl.ClosePort();
				}
				_connected = false;
				return true;
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorDisconnectingEthernet;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}


		#region Restart

		/// <summary>
		/// Restart Device
		/// </summary>
		/// <returns></returns>
		public override bool Restart(string idDevices)
		{
			// Only ids in the relation table can be reset. UDP resets that node by its address,
			// and TCP resets the single node on the link. A non-zero result raises
			// ErrorConnectingDevice and returns false. An unknown id only logs a warning and
			// returns false.
			try
			{
				if (_kspIdDevRelations.ContainsKey(idDevices))
				{
					KSPAdress kspAdress = (KSPAdress)_kspIdDevRelations[idDevices];
					byte result;
					if (_kimaldiUdpCommunication)
					{
						result = _kimaldiControlUDP.HotReset(kspAdress.AppId, kspAdress.NodeId);
					}
					else
						result = _kimaldiControl.HotReset();


					if (result != 0)
					{
						throw new Exception();
					}
					return true;
				}
				else
				{
					try
					{
						AccessUtils.AccessUtils.Log.Warn("_kspIdDevRelations dont contain idDevices : " + idDevices);
					}
					catch
					{ }

					return false;
				}
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorRestartingDevice;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		#endregion Restart

		#endregion ConnectDisconnect

		#region UnlockDoor

		/// <summary>
		/// Unlock door
		/// </summary>
		/// <returns></returns>
		public override bool UnlockDoor(string idDevices, int delay, int doorNumber, bool manualClosing)
		{
			// This public entry always passes initTimers as true, so the skip checks on running
			// timers apply.
			return PerformUnlockDoor(idDevices, delay, doorNumber, true, manualClosing);
		}

		/// <summary>
		/// doorNumber must be 1 to 4, and delay 0 to 255 because ActivateRelay takes it as one
		/// byte. -1 returns false, and other out-of-range values go to the catch. With initTimers,
		/// a request returns true without touching the relay when this door or its pair has a
		/// running manual-close or wait-open timer, or when the pair is in its closing window. If
		/// only this door is closing, the window is paused and the relay still fires.
		/// </summary>
		private bool PerformUnlockDoor(string idDevices, int delay, int doorNumber, bool initTimers, bool manualClosing)
		{
			try
			{
				LogMessage("Going unlock door number : " + doorNumber + " initTimer : " + initTimers + " delay " + delay);

				if (doorNumber != -1)
				{
					if ((doorNumber > 4) || (doorNumber < 1))
					{
						throw new Exception();
					}

					if ((delay > 255) || (delay < 0))
					{
						throw new Exception();
					}

					// From here on, doorNumber is the 0-based index used by the timer helpers and
					// sent to the SDK as the relay number.
					doorNumber--;

					if (TimerManualOpenDoorRunning(doorNumber) && initTimers)
					{
						LogMessage("SKIPED unlock door request for door number : " + doorNumber + "! TimerToOpen is Running!");
						return true;
					}

					if (TimerWaitOpenRunning(doorNumber) && initTimers)
					{
						LogMessage("SKIPED unlock door request for door number : " + doorNumber + "! Timer to wait open is Running!");
						return true;
					}

					if (PairTimerWaitToCloseRunning(doorNumber) && initTimers)
					{
						LogMessage("SKIPED pair of closing door unlock door request for door number : " + doorNumber + "!");
						return true;
					}

					// This runs even without initTimers, so any unlock during this door's closing
					// window moves the door into a wait-open pause.
					if (TimerWaitToCloseRunning(doorNumber))
					{
						LogMessage("Open door request when is closing : " + doorNumber + "! TimerToClose is Running!");
						RedefineClosingTimer(doorNumber);
					}

					if (_kspIdDevRelations.ContainsKey(idDevices))
					{
						// The ping is stopped around the SDK call and restarted afterwards,
						// whether or not the call succeeded.
						_kimaldiPing.Stop();
						KSPAdress kspAdress = (KSPAdress)_kspIdDevRelations[idDevices];
						byte result;
						if (_kimaldiUdpCommunication)
						{
							result = _kimaldiControlUDP.ActivateRelay(kspAdress.AppId, kspAdress.NodeId, Convert.ToByte(doorNumber), Convert.ToByte(delay));
						}
						else
							result = _kimaldiControl.ActivateRelay(Convert.ToByte(doorNumber), Convert.ToByte(delay));

						LogMessage("$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$Activated relay : " + doorNumber + " and delay " + delay + " result : " + result);


						// Armed regardless of what ActivateRelay returned, using the 0-based
						// index.
						if (manualClosing && initTimers)
						{
							LauchManualCloseTimer(idDevices, doorNumber, delay);
						}


						if (result != 0)
						{
							_kimaldiPing.Stop();
							_kimaldiPing.Start();
							throw new Exception();
						}
						else
						{
							_kimaldiPing.Stop();
							_kimaldiPing.Start();
							return true;
						}
					}
					else
					{
						try
						{
							AccessUtils.AccessUtils.Log.Warn("_kspIdDevRelations dont contain idDevice :" + idDevices);
						}
						catch
						{ }

						return false;
					}

				}
				else
				{
					return false;
				}
			}
			catch
			{
				// Every failure path, including the range checks, restarts the ping and records
				// ErrorUnlockingDoor. The error is only logged; no error event is raised.
				_kimaldiPing.Stop();
				_kimaldiPing.Start();
				_lastError = LastError.ErrorUnlockingDoor;
				_lastErrorString = GetStringFromLastError();
				LogMessage(_lastErrorString);
				return false;
			}
		}

		/// <summary>
		/// Uses the same validation and relay call as PerformUnlockDoor, but skips the checks on
		/// running timers and arms no timer. This lets a manual-close handler re-fire its own door
		/// while that door's timers are running. doorNumber is 1-based here as well. A running
		/// closing window is still paused.
		/// </summary>
		private bool ForceUnlockDoor(string idDevices, int delay, int doorNumber)
		{
			try
			{
				LogMessage("Going FORCE unlock door number : " + doorNumber + " initTimer : delay " + delay);

				if (doorNumber != -1)
				{
					if ((doorNumber > 4) || (doorNumber < 1))
					{
						throw new Exception();
					}

					if ((delay > 255) || (delay < 0))
					{
						throw new Exception();
					}

					doorNumber--;

					if (TimerWaitToCloseRunning(doorNumber))
					{
						LogMessage("Open door request when is closing : " + doorNumber + "! TimerToClose is Running!");
						RedefineClosingTimer(doorNumber);
					}

					if (_kspIdDevRelations.ContainsKey(idDevices))
					{
						_kimaldiPing.Stop();
						KSPAdress kspAdress = (KSPAdress)_kspIdDevRelations[idDevices];
						byte result;
						if (_kimaldiUdpCommunication)
						{
							result = _kimaldiControlUDP.ActivateRelay(kspAdress.AppId, kspAdress.NodeId, Convert.ToByte(doorNumber), Convert.ToByte(delay));
						}
						else
							result = _kimaldiControl.ActivateRelay(Convert.ToByte(doorNumber), Convert.ToByte(delay));

						LogMessage("################################# Activated relay : " + doorNumber + " and delay " + delay + " result : " + result);

						if (result != 0)
						{
							_kimaldiPing.Stop();
							_kimaldiPing.Start();
							throw new Exception();
						}
						else
						{
							_kimaldiPing.Stop();
							_kimaldiPing.Start();
							return true;
						}
					}
					else
					{
						try
						{
							AccessUtils.AccessUtils.Log.Warn("_kspIdDevRelations dont contain idDevice :" + idDevices);
						}
						catch
						{ }

						return false;
					}

				}
				else
				{
					return false;
				}
			}
			catch
			{
				_kimaldiPing.Stop();
				_kimaldiPing.Start();
				_lastError = LastError.ErrorUnlockingDoor;
				_lastErrorString = GetStringFromLastError();
				LogMessage(_lastErrorString);
				return false;
			}
		}

		/// <summary>
		/// True when this door's wait-open timer or its pair's is running. The pair lookup casts
		/// _pairsDoors[doorNumber] to int, so every door index from 0 to 3 needs an entry. A
		/// missing entry throws, is logged, and makes the method return false.
		/// </summary>
		private bool TimerWaitOpenRunning(int doorNumber)
		{
			try
			{
				switch (doorNumber)
				{
					case 0: if (PairDoorTimerWaitOpenRunning((int)_pairsDoors[doorNumber]) || _timerWaitOpen1.Enabled)
						{
							LogMessage("SKIPED! PairDoorTimerWaitOpenRunning " + (int)_pairsDoors[doorNumber] + " is running or _timerWaitOpen1 is runing ---> _timerWaitOpen1.Interval : " + _timerWaitOpen1.Interval);
							return true;
						}
						else
							return false;
					case 1: if (PairDoorTimerWaitOpenRunning((int)_pairsDoors[doorNumber]) || _timerWaitOpen2.Enabled)
						{
							LogMessage("SKIPED! PairDoorTimerWaitOpenRunning " + (int)_pairsDoors[doorNumber] + " is running or _timerWaitOpen2 is runing ---> _timerWaitOpen2.Interval : " + _timerWaitOpen2.Interval);
							return true;
						}
						else
							return false;
					case 2: if (PairDoorTimerWaitOpenRunning((int)_pairsDoors[doorNumber]) || _timerWaitOpen3.Enabled)
						{
							LogMessage("SKIPED! PairDoorTimerWaitOpenRunning " + (int)_pairsDoors[doorNumber] + " is running or _timerWaitOpen3 is runing ---> _timerWaitOpen3.Interval : " + _timerWaitOpen3.Interval);
							return true;
						}
						else
							return false;
					case 3: if (PairDoorTimerWaitOpenRunning((int)_pairsDoors[doorNumber]) || _timerWaitOpen4.Enabled)
						{
							LogMessage("SKIPED! PairDoorTimerWaitOpenRunning " + (int)_pairsDoors[doorNumber] + " is running or _timerWaitOpen4 is runing ---> _timerWaitOpen4.Interval : " + _timerWaitOpen4.Interval);
							return true;
						}
						else
							return false;
					default:
						return false;
				}
			}
			catch (Exception e)
			{
				LogMessage("Error on Timer wait to open running!!", e);
				return false;
			}
		}

		/// <summary>
		/// Pauses a door's closing window: stops the closing timer, reloads its tick limit, and
		/// starts the wait-open timer for as long as the ticks already counted, with a minimum of
		/// one tick. Example: 3 ticks at 500 ms give 1500 ms, and 0 ticks give 500 ms. The count
		/// itself is kept here. The wait-open handler clears it before restarting the closing
		/// timer.
		/// </summary>
		private void RedefineClosingTimer(int doorNumber)
		{
			try
			{
				int countsAux;

				switch (doorNumber)
				{
					case 0:
						//parar a thread
						_timerClosing1.Stop();
						_closeCountsTimeOut1 = GetCountsToClose();
						LogMessage("<< _closeCountsTimeOut1 (" + _closeCountsTimeOut1 + ") = " + GetCountsToClose() + " + " + _closeCounts1);

						countsAux = _closeCounts1;
						if (countsAux == 0)
							countsAux = 1;

						//adicionar o interval ao timer de wait open
						_timerWaitOpen1.Stop();
						_timerWaitOpen1.Interval = countsAux * GetTimerCloseInterval();
						LogMessage("--->>  new interval to wait open1 (" + _timerWaitOpen1.Interval + ") : countsAux1" + countsAux + " * " + GetTimerCloseInterval());
						_timerWaitOpen1.Start();

						break;
					case 1:
						//parar a thread
						_timerClosing2.Stop();
						_closeCountsTimeOut2 = GetCountsToClose();
						LogMessage("<< _closeCountsTimeOut2 (" + _closeCountsTimeOut2 + ") = " + GetCountsToClose() + " + " + _closeCounts2);

						countsAux = _closeCounts2;
						if (countsAux == 0)
							countsAux = 1;

						//adicionar o interval ao timer de wait open
						_timerWaitOpen2.Stop();
						_timerWaitOpen2.Interval = countsAux * GetTimerCloseInterval();
						LogMessage("--->>  new interval to wait open2 (" + _timerWaitOpen2.Interval + ") : countsAux2  " + countsAux + " * " + GetTimerCloseInterval());
						_timerWaitOpen2.Start();

						break;
					case 2:
						//parar a thread
						_timerClosing3.Stop();
						_closeCountsTimeOut3 = GetCountsToClose();
						LogMessage("<< _closeCountsTimeOut3 (" + _closeCountsTimeOut3 + ") = " + GetCountsToClose() + " + " + _closeCounts3);

						countsAux = _closeCounts3;
						if (countsAux == 0)
							countsAux = 1;

						//adicionar o interval ao timer de wait open
						_timerWaitOpen3.Stop();
						_timerWaitOpen3.Interval = countsAux * GetTimerCloseInterval();
						LogMessage("--->>  new interval to wait open3 (" + _timerWaitOpen3.Interval + ") : countsAux3  " + countsAux + " * " + GetTimerCloseInterval());
						_timerWaitOpen3.Start();

						break;
					case 3:
						//parar a thread
						_timerClosing4.Stop();
						_closeCountsTimeOut4 = GetCountsToClose();
						LogMessage("<< _closeCountsTimeOut4 (" + _closeCountsTimeOut4 + ") = " + GetCountsToClose() + " + " + _closeCounts4);

						countsAux = _closeCounts4;
						if (countsAux == 0)
							countsAux = 1;

						//adicionar o interval ao timer de wait open
						_timerWaitOpen4.Stop();
						_timerWaitOpen4.Interval = countsAux * GetTimerCloseInterval();
						LogMessage("--->>  new interval to wait open4 (" + _timerWaitOpen4.Interval + ") : countsAux4  " + countsAux + " * " + GetTimerCloseInterval());
						_timerWaitOpen4.Start();

						break;
				}
			}
			catch (Exception e)
			{
				LogMessage("Error on Timer Refine closing timer!!", e);
			}
		}

		/// <summary>
		/// Lower bound in ms for manual-close intervals, with a fallback of 500.
		/// </summary>
		private int GetMinTimeToClose()
		{
			try
			{
				return Convert.ToInt32(ConfigurationManager.AppSettings["minTimeToClose"]);
			}
			catch (Exception)
			{
				LogMessage("Error Getting MinTimeToClose");
				return 500;
			}
		}

		/// <summary>
		/// True when this door's manual-close timer or its pair's is running. The pair-entry rule
		/// is the same as in TimerWaitOpenRunning.
		/// </summary>
		private bool TimerManualOpenDoorRunning(int doorNumber)
		{
			try
			{
				switch (doorNumber)
				{
					case 0:
						if (PairDoorOpenTimerRunning((int)_pairsDoors[doorNumber]) || _timer1Relay.Enabled)
						{
							LogMessage("SKIPED! PairDoorTimerOpenRunning " + (int)_pairsDoors[doorNumber] + " is running or timerRelay1 is runing");
							return true;
						}
						else
							return false;
					case 1:
						if (PairDoorOpenTimerRunning((int)_pairsDoors[doorNumber]) || _timer2Relay.Enabled)
						{
							LogMessage("SKIPED! PairDoorTimerOpenRunning " + (int)_pairsDoors[doorNumber] + " is running or timerRelay2 is runing");
							return true;
						}
						else
							return false;
					case 2:
						if (PairDoorOpenTimerRunning((int)_pairsDoors[doorNumber]) || _timer3Relay.Enabled)
						{
							LogMessage("SKIPED! PairDoorTimerOpenRunning " + (int)_pairsDoors[doorNumber] + " is running or timerRelay3 is runing");
							return true;
						}
						else
							return false;
					case 3:
						if (PairDoorOpenTimerRunning((int)_pairsDoors[doorNumber]) || _timer4Relay.Enabled)
						{
							LogMessage("SKIPED! PairDoorTimerOpenRunning " + (int)_pairsDoors[doorNumber] + " is running or timerRelay4 is runing");
							return true;
						}
						else
							return false;
					default:
						return false;
				}
			}
			catch (Exception e)
			{
				LogMessage("Error on Timer wait to close running!!", e);
				return false;
			}
		}

		/// <summary>
		/// Checks only this door's closing timer. The pair is read just for the log line, but that
		/// cast still needs a pair entry; without one the catch returns false.
		/// </summary>
		private bool TimerWaitToCloseRunning(int doorNumber)
		{
			try
			{
				switch (doorNumber)
				{
					case 0:
						if (_timerClosing1.Enabled)
						{
							LogMessage("SKIPED! PairDoorTimerRunning " + (int)_pairsDoors[doorNumber] + " is running or timerclosing1 is runing");
							return true;
						}
						else
							return false;
					case 1:
						if (_timerClosing2.Enabled)
						{
							LogMessage("SKIPED! PairDoorTimerRunning " + (int)_pairsDoors[doorNumber] + " is running or timerclosing2 is runing");
							return true;
						}
						else
							return false;
					case 2:
						if (_timerClosing3.Enabled)
						{
							LogMessage("SKIPED! PairDoorTimerRunning " + (int)_pairsDoors[doorNumber] + " is running or timerclosing3 is runing");
							return true;
						}
						else
							return false;
					case 3:
						if (_timerClosing4.Enabled)
						{
							LogMessage("SKIPED! PairDoorTimerRunning " + (int)_pairsDoors[doorNumber] + " is running or timerclosing4 is runing");
							return true;
						}
						else
							return false;
					default:
						return false;
				}
			}
			catch (Exception e)
			{
				LogMessage("Error on Timer wait to close running!!", e);
				return false;
			}
		}

		/// <summary>
		/// Looks only at the pair's closing timer, not this door's. All four cases do the same
		/// thing.
		/// </summary>
		private bool PairTimerWaitToCloseRunning(int doorNumber)
		{
			try
			{
				switch (doorNumber)
				{
					case 0:
						if (PairDoorTimerCloseRunning((int)_pairsDoors[doorNumber]))
						{
							LogMessage("SKIPED! PairTimerWaitToClose " + (int)_pairsDoors[doorNumber] + " is running");
							return true;
						}
						else
							return false;
					case 1:
						if (PairDoorTimerCloseRunning((int)_pairsDoors[doorNumber]))
						{
							LogMessage("SKIPED! PairTimerWaitToClose " + (int)_pairsDoors[doorNumber] + " is running");
							return true;
						}
						else
							return false;
					case 2:
						if (PairDoorTimerCloseRunning((int)_pairsDoors[doorNumber]))
						{
							LogMessage("SKIPED! PairTimerWaitToClose " + (int)_pairsDoors[doorNumber] + " is running");
							return true;
						}
						else
							return false;
					case 3:
						if (PairDoorTimerCloseRunning((int)_pairsDoors[doorNumber]))
						{
							LogMessage("SKIPED! PairTimerWaitToClose " + (int)_pairsDoors[doorNumber] + " is running");
							return true;
						}
						else
							return false;
					default:
						return false;
				}
			}
			catch (Exception e)
			{
				LogMessage("Error on pair Timer wait to close running!!", e);
				return false;
			}
		}

		/// <summary>
		/// Maps a 0-based door index to that door's manual-close timer state. Any other index gives
		/// false.
		/// </summary>
		private bool PairDoorOpenTimerRunning(int pairDoor)
		{
			switch (pairDoor)
			{
				case 0: return _timer1Relay.Enabled;
				case 1: return _timer2Relay.Enabled;
				case 2: return _timer3Relay.Enabled;
				case 3: return _timer4Relay.Enabled;
				default: return false;
			}
		}

		/// <summary>
		/// Maps a 0-based door index to that door's wait-open timer state. Any other index gives
		/// false.
		/// </summary>
		private bool PairDoorTimerWaitOpenRunning(int pairDoor)
		{
			switch (pairDoor)
			{
				case 0: return _timerWaitOpen1.Enabled;
				case 1: return _timerWaitOpen2.Enabled;
				case 2: return _timerWaitOpen3.Enabled;
				case 3: return _timerWaitOpen4.Enabled;
				default: return false;
			}
		}

		/// <summary>
		/// Maps a 0-based door index to that door's closing timer state. Any other index gives
		/// false.
		/// </summary>
		private bool PairDoorTimerCloseRunning(int pairDoor)
		{
			switch (pairDoor)
			{
				case 0: return _timerClosing1.Enabled;
				case 1: return _timerClosing2.Enabled;
				case 2: return _timerClosing3.Enabled;
				case 3: return _timerClosing4.Enabled;
				default: return false;
			}
		}

		/// <summary>
		/// Arms a door's manual-close timer, using a 0-based doorNumber. The interval is TimeOpen
		/// when no closing ticks were counted. Otherwise it is ticks × timeToClose × 3, with
		/// minTimeToClose as the lower bound; for example, 2 ticks at 500 ms give 3000 ms. The
		/// count is then cleared, and the device id is saved for the elapsed handler. Any other
		/// index does nothing.
		/// </summary>
		private void LauchManualCloseTimer(string idDevices, int doorNumber, int delay)
		{
			try
			{
				switch (doorNumber)
				{
					case 0:
						_delay1 = delay;
						_idDevice1Timer = idDevices;
						_timer1Relay.Stop();
						if (_closeCounts1 == 0)
							_timer1Relay.Interval = TimeOpen;
						else
							_timer1Relay.Interval = _closeCounts1 * (GetTimerCloseInterval() * 3);

						// The lower bound also covers a TimeOpen value smaller than
						// minTimeToClose.
						if (_timer1Relay.Interval < GetMinTimeToClose())
							_timer1Relay.Interval = GetMinTimeToClose();

						_closeCounts1 = 0;
						_timer1Relay.Start();
						LogMessage("||-> Started Manual close timer : _timer1Relay.Interval : " + _timer1Relay.Interval);
						break;
					case 1:
						_delay2 = delay;
						_idDevice2Timer = idDevices;
						_timer2Relay.Stop();
						if (_closeCounts2 == 0)
							_timer2Relay.Interval = TimeOpen;
						else
							_timer2Relay.Interval = _closeCounts2 * (GetTimerCloseInterval() * 3);

						if (_timer2Relay.Interval < GetMinTimeToClose())
							_timer2Relay.Interval = GetMinTimeToClose();

						_closeCounts2 = 0;
						_timer2Relay.Start();
						LogMessage("||-> Started Manual close timer : _timer2Relay.Interval : " + _timer2Relay.Interval);
						break;
					case 2:
						_delay3 = delay;
						_idDevice3Timer = idDevices;
						_timer3Relay.Stop();
						if (_closeCounts3 == 0)
							_timer3Relay.Interval = TimeOpen;
						else
							_timer3Relay.Interval = _closeCounts3 * (GetTimerCloseInterval() * 3);

						if (_timer3Relay.Interval < GetMinTimeToClose())
							_timer3Relay.Interval = GetMinTimeToClose();

						_closeCounts3 = 0;
						_timer3Relay.Start();
						LogMessage("||-> Started Manual close timer : _timer3Relay.Interval : " + _timer3Relay.Interval);

						break;
					case 3:
						_delay4 = delay;
						_idDevice4Timer = idDevices;
						_timer4Relay.Stop();
						if (_closeCounts4 == 0)
							_timer4Relay.Interval = TimeOpen;
						else
							_timer4Relay.Interval = _closeCounts4 * (GetTimerCloseInterval() * 3);

						if (_timer4Relay.Interval < GetMinTimeToClose())
							_timer4Relay.Interval = GetMinTimeToClose();

						_closeCounts4 = 0;
						_timer4Relay.Start();
						LogMessage("||-> Started Manual close timer : _timer4Relay.Interval : " + _timer4Relay.Interval);
						break;
				}
			}
			catch (Exception e)
			{
				LogMessage("Error Lauching ManualCloseTimer!!", e);
			}
		}

		/// <summary>
		/// Starts a door's closing window from zero ticks. doorNumber is 1-based here, matching the
		/// relay handlers that call it, while the timer helpers above use 0-based indexes.
		/// </summary>
		private void LauchWaitCloseTimer(int doorNumber)
		{
			switch (doorNumber)
			{
				case 1:
					_closeCounts1 = 0;
					_timerClosing1.Stop();
					_timerClosing1.Start();
					LogMessage("Lauch wait close timer 1!");
					break;
				case 2:
					_closeCounts2 = 0;
					_timerClosing2.Stop();
					_timerClosing2.Start();
					LogMessage("Lauch wait close timer 2!");
					break;
				case 3:
					_closeCounts3 = 0;
					_timerClosing3.Stop();
					_timerClosing3.Start();
					LogMessage("Lauch wait close timer 3!");
					break;
				case 4:
					_closeCounts4 = 0;
					_timerClosing4.Stop();
					_timerClosing4.Start();
					LogMessage("Lauch wait close timer 4!");
					break;
			}


		}

		/// <summary>
		/// Searches the relation table one entry at a time. When no node matches it returns "0",
		/// and callers pass that on as the device id.
		/// </summary>
		private string GetIdDevice(byte appId, byte nodeId)
		{
			foreach (string idDev in _kspIdDevRelations.Keys)
			{
				KSPAdress kspAdr = (KSPAdress)_kspIdDevRelations[idDev];
				if (kspAdr.AppId == appId && kspAdr.NodeId == nodeId)
					return idDev;
			}
			LogMessage("unable to get idDevice for appid : " + appId + " nodeid : " + nodeId);
			return "0";
		}

		/// <summary>
		/// Ends a wait-open pause by clearing the tick count and restarting the closing window from
		/// zero, so the full tick limit applies again. The other three wait-open handlers do the
		/// same for their doors.
		/// </summary>
		private void _timerWaitOpen4_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			LogMessage("-- _timerWaitOpen4 elapsed");
			_timerWaitOpen4.Stop();
			_closeCounts4 = 0;
			_timerClosing4.Start();
		}

		private void _timerWaitOpen3_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			LogMessage("-- _timerWaitOpen3 elapsed");
			_timerWaitOpen3.Stop();
			_closeCounts3 = 0;
			_timerClosing3.Start();
		}

		private void _timerWaitOpen2_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			LogMessage("-- _timerWaitOpen2 elapsed");
			_timerWaitOpen2.Stop();
			_closeCounts2 = 0;
			_timerClosing2.Start();
		}

		private void _timerWaitOpen1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			LogMessage("-- _timerWaitOpen1 elapsed");
			_timerWaitOpen1.Stop();
			_closeCounts1 = 0;
			_timerClosing1.Start();
		}

		/// <summary>
		/// The manual-close delay has passed. The relay fires once more with _defaultDelay through
		/// ForceUnlockDoor, which skips the running-timer checks, and then the closing window
		/// opens. Both calls use the 1-based door number 1. The other relay handlers follow the
		/// same steps for doors 2 to 4.
		/// </summary>
		private void _timer1Relay_Elapsed(object sender, ElapsedEventArgs e)
		{
			LogMessage("Timer1 elapsed delay :  " + _delay1);
			_timer1Relay.Stop();
			ForceUnlockDoor(_idDevice1Timer, _defaultDelay, 1);
			LauchWaitCloseTimer(1);
		}

		private void _timer2Relay_Elapsed(object sender, ElapsedEventArgs e)
		{
			LogMessage("Timer2 elapsed delay :  " + _delay2);
			_timer2Relay.Stop();
			ForceUnlockDoor(_idDevice2Timer, _defaultDelay, 2);
			LauchWaitCloseTimer(2);
		}

		private void _timer3Relay_Elapsed(object sender, ElapsedEventArgs e)
		{
			LogMessage("Timer3 elapsed delay :  " + _delay3);
			_timer3Relay.Stop();
			ForceUnlockDoor(_idDevice3Timer, _defaultDelay, 3);
			LauchWaitCloseTimer(3);

		}

		private void _timer4Relay_Elapsed(object sender, ElapsedEventArgs e)
		{
			LogMessage("Timer4 elapsed delay :  " + _delay4);
			_timer4Relay.Stop();
			ForceUnlockDoor(_idDevice4Timer, _defaultDelay, 4);
			LauchWaitCloseTimer(4);
		}

		/// <summary>
		/// In UDP mode nothing is tested. In TCP mode, a non-zero TestNodeLink marks the link down,
		/// clears crash info, closes the port, replaces the BioNet object and calls
		/// ConnectEthernet. On success ConnectEthernet subscribes its handlers on the new object
		/// and restarts this timer. The return codes of the cleanup calls are only logged.
		/// </summary>
		private void _kimaldiPing_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				LogMessage("Ping " + IdDevice);

				int result = 0;

				if (_kimaldiUdpCommunication)
				{

				}
				else
				{

					result = _kimaldiControl.TestNodeLink();
					if (result == 0)
					{
						LogMessage("Ping " + IdDevice + " connected");
						Connected = true;
					}
					else
					{
						LogMessage("Ping " + IdDevice + " disconnected");
						Connected = false;
						LogMessage("Ping " + IdDevice + " try cleanning");

						var resultClean = _kimaldiControl.ClearCrashInfo();
						var resultPort = _kimaldiControl.ClosePort();

						LogMessage("Ping " + IdDevice + " try to connect " + resultClean + " " + resultPort);

						// ConnectEthernet subscribes to whichever object this field holds, so it
						// must be replaced before that call.
						_kimaldiControl = new Kimaldi.BioNet();

						var resultConnectEth = ConnectEthernet();

						if (resultConnectEth)
						{
							LogMessage("Ping " + IdDevice + " disconnected, reconnected");
							Connected = true;
						}
						else
						{
							LogMessage("Ping " + IdDevice + " disconnected, not reconnected: " + resultConnectEth);
							Connected = false;
						}
					}

				}
			}
			catch (Exception ex)
			{
				LogMessage("error on _kimaldiPing_Elapsed ", ex);
			}
		}

		/// <summary>
		/// Counts one tick. On the tick after the limit the window ends: the timer stops, the count
		/// and limit reset, and the manual-close timer's interval returns to the configured open
		/// interval. With a limit of 8 and 500 ms ticks, the window lasts 9 ticks, about 4500 ms.
		/// The other three closing handlers do the same for their doors.
		/// </summary>
		private void _timerClosing1_Elapsed(object sender, ElapsedEventArgs e)
		{
			_closeCounts1++;

			LogMessage("_timerClosing1 counts : " + _closeCounts1 + " _timerClosing1 Interval : " + _timerClosing1.Interval);

			if (_closeCounts1 > _closeCountsTimeOut1)
			{
				_timerClosing1.Stop();
				_closeCounts1 = 0;
				_closeCountsTimeOut1 = GetCountsToClose();
				_timer1Relay.Interval = GetOpenInterval();
				LogMessage("_timerClosing1 has reach close counts!");
			}
		}

		private void _timerClosing2_Elapsed(object sender, ElapsedEventArgs e)
		{
			_closeCounts2++;

			LogMessage("_timerClosing2 counts : " + _closeCounts2 + " _timerClosing2 Interval : " + _timerClosing2.Interval);

			if (_closeCounts2 > _closeCountsTimeOut2)
			{
				_timerClosing2.Stop();
				_closeCounts2 = 0;
				_closeCountsTimeOut2 = GetCountsToClose();
				_timer2Relay.Interval = GetOpenInterval();
				LogMessage("_timerClosing2 has reach close counts!");
			}
		}

		private void _timerClosing3_Elapsed(object sender, ElapsedEventArgs e)
		{
			_closeCounts3++;

			LogMessage("_timerClosing3 counts : " + _closeCounts3 + " _timerClosing3 Interval : " + _timerClosing3.Interval);

			if (_closeCounts3 > _closeCountsTimeOut3)
			{
				_timerClosing3.Stop();
				_closeCounts3 = 0;
				_closeCountsTimeOut3 = GetCountsToClose();
				_timer3Relay.Interval = GetOpenInterval();
				LogMessage("_timerClosing3 has reach close counts!");
			}
		}

		private void _timerClosing4_Elapsed(object sender, ElapsedEventArgs e)
		{
			_closeCounts4++;

			LogMessage("_timerClosing4 counts : " + _closeCounts4 + " _timerClosing4 Interval : " + _timerClosing4.Interval);

			if (_closeCounts4 > _closeCountsTimeOut4)
			{
				_timerClosing4.Stop();
				_closeCounts4 = 0;
				_closeCountsTimeOut4 = GetCountsToClose();
				_timer4Relay.Interval = GetOpenInterval();
				LogMessage("_timerClosing4 has reach close counts!");
			}
		}

		/// <summary>
		/// Builds a table with one entry per device id in the relation table, each set to 0.
		/// </summary>
		private Hashtable BuildNodeTimeOutResults(Hashtable kspRelations)
		{
			Hashtable nodeResults = new Hashtable();
			foreach (string idDevice in kspRelations.Keys)
			{
				if (!nodeResults.ContainsKey(idDevice))
					nodeResults.Add(idDevice, 0);
			}
			return nodeResults;
		}

		private void ResetNodeTimeOutResults()
		{
			try
			{
				foreach (int key in _nodeTimeOutResults.Keys)
				{
					_nodeTimeOutResults[key] = 0;
				}
			}
			catch (Exception e)
			{
				LogMessage("Error reseting NodeTimeOuts ", e);
			}
		}

		#endregion UnlockDoor


		#region FingerPrint

		#region Functions

		/// <summary>
		/// Never contacts the device. It records ErrorConnectingEthernet, raises
		/// ErrorConnectingDevice and returns an empty string.
		/// </summary>
		public override String ReadFingerPrint()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorConnectingEthernet;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return String.Empty;
			}
		}

		/// <summary>
		/// Never contacts the device. It records ErrorConnectingEthernet, raises the error event
		/// and returns a new DataTable.
		/// </summary>
		public override DataTable ReadFingerPrintZKUSBv10()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorConnectingEthernet;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return new DataTable();
			}
		}

		#endregion Functions

		#endregion FingerPrint
		#region RFIDCard

		#region Functions

		/// <summary>
		/// Switches relay doorNumber (1 to 4, sent as 0-based) on or off without any timers.
		/// Unknown ids and -1 return false. SDK errors and range errors go to the catch, which
		/// records ErrorUnlockingDoor, logs it and restarts the ping.
		/// </summary>
		public override bool SwitchRelay(string idDevice, int doorNumber, bool activate)
		{
			try
			{
				LogMessage("Going switch " + activate + " door number : " + doorNumber);

				if (doorNumber != -1)
				{
					if ((doorNumber > 4) || (doorNumber < 1))
					{
						throw new Exception();
					}

					doorNumber--;

					if (_kspIdDevRelations.ContainsKey(idDevice))
					{
						_kimaldiPing.Stop();
						KSPAdress kspAdress = (KSPAdress)_kspIdDevRelations[idDevice];
						byte result;
						if (_kimaldiUdpCommunication)
						{
							result = _kimaldiControlUDP.SwitchRelay(kspAdress.AppId, kspAdress.NodeId, Convert.ToByte(doorNumber), activate);
						}
						else
							result = _kimaldiControl.SwitchRelay(Convert.ToByte(doorNumber), activate);

						LogMessage("Switched relay : " + doorNumber + " " + activate + " with result : " + result);
						if (result != 0)
						{
							_kimaldiPing.Stop();
							_kimaldiPing.Start();
							throw new Exception();
						}
						else
						{
							_kimaldiPing.Stop();
							_kimaldiPing.Start();
							return true;
						}
					}
					else
					{
						try
						{
							AccessUtils.AccessUtils.Log.Warn("_kspIdDevRelations dont contain idDevice :" + idDevice);
						}
						catch { }
						return false;
					}

				}
				else
				{
					return false;
				}
			}
			catch
			{
				_kimaldiPing.Stop();
				_kimaldiPing.Start();
				_lastError = LastError.ErrorUnlockingDoor;
				_lastErrorString = GetStringFromLastError();
				LogMessage(_lastErrorString);
				return false;
			}
		}

		#endregion

		#endregion RFIDCard

		#region ClockFunctions

		/// <summary>
		/// Init SDK
		/// </summary>
		/// <returns></returns>
		public override bool InitSDK()
		{
			// Always ends in the catch, which sets ErrorIniatingSDK, raises ErrorConnectingDevice
			// and returns false. Most overrides below follow the same throw-and-report pattern,
			// each with its own return value.
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		/// <summary>
		/// Set Time Zone
		/// </summary>
		/// <param name="startTime1"></param>
		/// <param name="stopTime1"></param>
		/// <param name="startTime2"></param>
		/// <param name="stopTime2"></param>
		/// <param name="startTime3"></param>
		/// <param name="stopTime3"></param>
		/// <returns></returns>
		public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2,
													DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
		{
			// Follows the same throw-and-report pattern, but records ErrorConfiguringEthernet as
			// the error kind.
			try
			{
				throw new Exception();
			}
			catch
			{

				_lastError = LastError.ErrorConfiguringEthernet;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override bool RemoveIDFromHashTable(string key)
		{
			try
			{
				throw new Exception();
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override string FirmwareVersion()
		{
			try
			{
				throw new Exception();
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return string.Empty;
			}
		}


		public override bool SetDeviceTime(int timeZoneGMT)
		{
			try
			{
				throw new Exception();
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool StartRealTimeReads()
		{
			try
			{
				throw new Exception();
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool StopRealTimeReads()
		{
			try
			{
				throw new Exception();
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool ConnectCOM()
		{
			try
			{
				throw new Exception();
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool CancelOperation()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool StartIdentifyMode()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool StartEnroll(int userId, int fingerID)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}
		public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override DataTable GetUserInfo(int dwEnrollNumber)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return null;
			}
		}

		public override DataTable GetAllUserInfo()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return null;
			}
		}

		public override DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				// Returns the table built by GenerateUserInformationTable instead of null, so
				// callers always receive a table.
				return AccessUtils.AccessUtils.GenerateUserInformationTable();
			}
		}

		public override int GetDeviceInfo(int dwInfo)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return -1;
			}
		}

		public override bool Beep(int delayMS)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		/// <summary>
		/// Returns true without any device call. ClearLCD, WriteToLCD and EnableDevice below do the
		/// same.
		/// </summary>
		public override bool PlaySound(int index)
		{
			try
			{
				return true;
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool ClearLCD()
		{
			try
			{
				return true;
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool WriteToLCD(int row, int col, string text)
		{
			try
			{
				return true;
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override string ProductCode()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return string.Empty;
			}
		}

		public override int GetDeviceStatus(int dwInfo)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return -1;
			}
		}

		public override DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return null;
			}
		}

		public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return null;
			}
		}

		public override bool ClearAdministrators()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}

		}

		public override bool ClearAllData()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool EnableDevice(bool enable)
		{
			try
			{
				return true;
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override void SetCardNumber(int index, uint cardNumber)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
			}
		}

		public override bool RefreshData()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool ReleaseMovimentsOnBuffer()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}
		public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override bool EnableUser(int enrollNumber, bool enable)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override DataTable GetNewRecords()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				// The fallback calls GetGeneralLogData, which raises a second error event and
				// returns null.
				return GetGeneralLogData(false, DateTime.Now, DateTime.Now);
			}
		}

		public override bool Restart()
		{
			try
			{
				throw new Exception();
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override bool UnlockDoor(int delay, int doorNumber)
		{
			try
			{
				throw new Exception();
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override bool ReadCard()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3,
											int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1,
											int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1,
											int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1,
											int Hol1Time2, int Hol1Time3, int Hol2Time1,
											int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2,
											int Hol3Time3)
		{
			try
			{
				throw new Exception();
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}



		public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
		{
			try
			{
				throw new Exception();
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override bool SetInBioConfigurations(string door1Name, string door2Name, string door3Name, string door4Name, int door1LockDuration, int door2LockDuration, int door3LockDuration, int door4LockDuration, int door1PunchTime, int door2PunchTime, int door3PunchTime, int door4PunchTime, string door1Sensor, string door2Sensor, string door3Sensor,
			string door4Sensor, int door1StatusDelay, int door2StatusDelay, int door3StatusDelay, int door4StatusDelay, bool door1Lock, bool door2Lock, bool door3Lock, bool door4Lock)
		{
			// Throws NotSupportedException to the caller instead of reporting and returning. The
			// other Inbio and work-code members below do the same, except the ones written with
			// the try and catch.
			throw new NotSupportedException();
		}

		public override string getDoorName()
		{
			throw new NotSupportedException();
		}

		public override DataTable GetAllUserInfoInbioDoors(bool getFingerPrints, int doorsInBio)
		{
			throw new NotSupportedException();
		}

		public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				// This overload records ErrorConnectingEthernet rather than ErrorIniatingSDK.
				_lastError = LastError.ErrorConnectingEthernet;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override string getWorkCode(string workCodeId)
		{
			throw new NotSupportedException();
		}

		public override string setWorkCode(string workCodeId, string workCodeName)
		{
			throw new NotSupportedException();
		}

		public override string deleteWorkCode(string workCodeId)
		{
			throw new NotSupportedException();
		}

		public override bool setInbioParameters(string value)
		{
			throw new NotSupportedException();
		}

		public override bool setInbioEvents(string value)
		{
			throw new NotSupportedException();
		}

		public override bool deleteInbioEvents(string value)
		{
			throw new NotSupportedException();
		}
		#endregion ClockFunctions
		#region EtherIO

		public override bool CheckConnection()
		{
			// Reports the link as good without testing it. In TCP mode the ping timer is what
			// tracks the link.
			return true;
		}
		#endregion EtherIO

		/// <summary>
		/// Uses the same report-and-return pattern and returns an empty string. The read, write and
		/// config members below follow it with their own return values.
		/// </summary>
		public override string ReadTag()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return "";
			}
		}

		public override bool WriteTag(string tagNumber)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override byte[] StartEnrollWithReturn(int userId, int fingerID)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return null;
			}
		}

		public override string ReadCardWithReturn()
		{
			try
			{
				throw new Exception();
			}
			catch (Exception)
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return "";
			}
		}

		public override string ReadSystemInfo()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return "";
			}
		}

		public override string ReadConfig()
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return "";
			}
		}
		public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime,
			string ipAddress, string gateway, string subnetMask,
			string serverIP, string port)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		//inbio
		public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override bool deleteInbioMultiCard(string index, string group)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return true;
			}
		}

		public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
		{
			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}

		public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
		{
			// An out parameter must be assigned on every return path, so strResult is set before
			// the try.
			strResult = "";

			try
			{
				throw new Exception();
			}
			catch
			{
				_lastError = LastError.ErrorIniatingSDK;
				_lastErrorString = GetStringFromLastError();
				ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
				return false;
			}
		}
	}
}
