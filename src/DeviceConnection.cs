/*
 * Defines the device enums, the event argument types and the abstract base for all device
 * connectors. The base class keeps the device id, name and IP, the connected flag and the last
 * error. It turns the last error into message text and raises the public events through protected
 * methods, so a subclass only overrides the operations and calls those methods. Its static
 * constructor configures log4net once, before any connector is created, so LogMessage output
 * follows the application configuration.
 */
using System;
using System.Collections;
using System.Data;
using log4net.Config;

namespace DeviceConnections
{
	public enum DevicesType { Kimaldi }

	public enum TimeTrackDevicesType { DEFAULT }

	/// <summary>
	/// ErrorIniatingSDK has no case in GetStringFromLastError, so it reads as "Operation not
	/// supported by the device", like any value that is not listed there.
	/// </summary>
	public enum LastError
	{
		ErrorConnectingEthernet,
		ErrorDisconnectingEthernet,
		ErrorConfiguringEthernet,
		ErrorRestartingDevice,
		ErrorUnlockingDoor,
		ErrorIniatingSDK
	}

	/// <summary>
	/// The tests expect a track read prefixed with '#' to land on DOOR_RETURN, and one prefixed
	/// with '*' or with no prefix on DOOR_EXIT. Serial reads land on UART_0 or UART_1 according to
	/// the port number.
	/// </summary>
	public enum DoorTypeKimaldi { DOOR_ENTER, DOOR_EXIT, DOOR_RETURN, UART_0, UART_1 }

	/// <summary>
	/// Used as the values of the doors Hashtable, which is keyed by DoorTypeKimaldi, to choose how
	/// a read on that door becomes a card number.
	/// </summary>
	public enum ReaderTypeKimaldi { READER_RFID_EM, READER_RFID_MIFARE, READER_MAGSTRIPE, READER_BARCODE, READER_RFID_H10302, READER_RFID_CPS_MIFARE }

	/// <summary>
	/// The 0-based position in the 10-hex-digit reading from which the card number is kept.
	/// </summary>
	public enum KimaldiCardType
	{
		/// <summary>
		/// Keeps the whole reading: the tests expect the EM reading 0123456789 to give 4886718345,
		/// which is 0x0123456789.
		/// </summary>
		ALL_DIGITS = 0,
		/// <summary>
		/// Drops the first two hex digits, so the same reading gives 591751049, which is
		/// 0x23456789.
		/// </summary>
		WITHOUT_SITE_AND_CUSTOMER_CODE = 2
	}

	/// <summary>
	/// The address of one UDP node.
	/// </summary>
	public class KSPAdress
	{
		/// <summary>
		/// Program builds it from the configuration text "app.node", so "1.2" gives AppId 1 and
		/// NodeId 2.
		/// </summary>
		public KSPAdress(byte appId, byte nodeId)
		{
			AppId = appId;
			NodeId = nodeId;
		}

		public byte AppId { get; }
		public byte NodeId { get; }
	}

	/// <summary>
	/// The tests expect Error to begin with the GetStringFromLastError text, followed by a newline
	/// and an error code, and IdDevice to be the connector's id.
	/// </summary>
	public class DeviceConnErrorEventArgs : EventArgs
	{
		public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime date, string error)
		{
			IdDevice = idDevice;
			Name = name;
			Ip = ip;
			Date = date;
			Error = error;
		}

		public string IdDevice { get; }
		public string Name { get; }
		public string Ip { get; }
		public DateTime Date { get; }
		public string Error { get; }
	}

	/// <summary>
	/// With UDP nodes, IdDevice is the id of the node that read the card and ConnectorIdDevice is
	/// the connector's id ("2" and "1" in the tests). The tests expect CardNumber "-1" for a frame
	/// that cannot be decoded.
	/// </summary>
	public class CardVerifyKimaldiEventArgs : EventArgs
	{
		public CardVerifyKimaldiEventArgs(string idDevice, string name, string ip, DoorTypeKimaldi doorType, string cardNumber, string allData, string connectorIdDevice)
		{
			IdDevice = idDevice;
			Name = name;
			Ip = ip;
			DoorType = doorType;
			CardNumber = cardNumber;
			AllData = allData;
			ConnectorIdDevice = connectorIdDevice;
		}

		public string IdDevice { get; }
		public string Name { get; }
		public string Ip { get; }
		public DoorTypeKimaldi DoorType { get; }
		public string CardNumber { get; }
		public string AllData { get; }
		public string ConnectorIdDevice { get; }
	}

	/// <summary>
	/// For the input byte 5 the tests expect Button to be "101".
	/// </summary>
	public class CardVerifyKimaldiButtonClickEventArgs : EventArgs
	{
		public CardVerifyKimaldiButtonClickEventArgs(string button, string idDevice)
		{
			Button = button;
			IdDevice = idDevice;
		}

		public string Button { get; }
		public string IdDevice { get; }
	}

	/// <summary>
	/// DigitalInput is keyed by the int input numbers 1 to 4, which is how Program and the tests
	/// read it.
	/// </summary>
	public class KimaldiOnDigitalInputEventArgs : EventArgs
	{
		public KimaldiOnDigitalInputEventArgs(Hashtable digitalInput, string idDevice, string connectorIdDevice)
		{
			DigitalInput = digitalInput;
			IdDevice = idDevice;
			ConnectorIdDevice = connectorIdDevice;
		}

		public Hashtable DigitalInput { get; }
		public string IdDevice { get; }
		public string ConnectorIdDevice { get; }
	}

	/// <summary>
	/// One device of the access-control program. Each connector overrides the operations; the
	/// program subscribes the public events, which the connector raises through the protected
	/// methods of the same names without the "On".
	/// </summary>
	public abstract class DeviceConnection
	{
		protected string _idDevice;
		protected string _name;
		protected string _ip;
		/// <summary>
		/// Read and written here only through Connected; a subclass has to keep it in step with the
		/// link.
		/// </summary>
		protected bool _connected;
		protected Hashtable _kspIdDevRelations;
		/// <summary>
		/// Null until a subclass sets it, so DigitalInput returns null before then.
		/// </summary>
		protected Hashtable _digitalInput;
		protected DevicesType _deviceType;
		protected TimeTrackDevicesType _timeTrackDeviceType;
		/// <summary>
		/// Starts as ErrorConnectingEthernet, the first enum member, so GetStringFromLastError
		/// gives "Error connecting to the device" until a subclass sets another value. This is the
		/// text the tests expect from ReadFingerPrint on a connector with no controller.
		/// </summary>
		protected LastError _lastError;
		protected string _lastErrorString;

		public event EventHandler<string> OnConnectedDevice;
		public event EventHandler<string> OnDisconnectedDevice;
		public event EventHandler<DeviceConnErrorEventArgs> OnErrorConnectingDevice;
		public event EventHandler<CardVerifyKimaldiEventArgs> OnCardVerifyKimaldi;
		public event EventHandler<CardVerifyKimaldiButtonClickEventArgs> OnCardVerifyKimaldiButtonClicked;
		public event EventHandler<KimaldiOnDigitalInputEventArgs> OnKimaldiOnDigitalInput;

		/// <summary>
		/// Runs once, before the first DeviceConnection is created or any static member is used.
		/// XmlConfigurator.Configure reads the log4net section of the application configuration
		/// file.
		/// </summary>
		static DeviceConnection()
		{
			XmlConfigurator.Configure();
		}

		/// <summary>
		/// Only the id, name and IP are stored. The location, port, doors and flags are left to the
		/// subclass, and _connected starts false.
		/// </summary>
		protected DeviceConnection(string idDevice, string name, string location, string ip, int port, Hashtable doorDevices, bool timeDevice, bool accessDevice,
			bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards)
		{
			_idDevice = idDevice;
			_name = name;
			_ip = ip;
		}

		public string IdDevice
		{
			get { return _idDevice; }
		}

		/// <summary>
		/// The setter is public, so a caller can change the flag even when nothing has happened to
		/// the link.
		/// </summary>
		public bool Connected
		{
			get { return _connected; }
			set { _connected = value; }
		}

		public Hashtable DigitalInput
		{
			get { return _digitalInput; }
		}

		/// <summary>
		/// Milliseconds the relay timer waits on a fresh manual-closing cycle.
		/// </summary>
		public int TimeOpen { get; set; }

		/// <summary>
		/// Logs at Info level; the overload below logs at Error level with the exception attached.
		/// </summary>
		protected void LogMessage(string message)
		{
			AccessUtils.AccessUtils.Log.Info(message);
		}

		protected void LogMessage(string message, Exception e)
		{
			AccessUtils.AccessUtils.Log.Error(message, e);
		}

		/// <summary>
		/// Only the most recent error is turned into text, so a subclass must set _lastError before
		/// calling this.
		/// </summary>
		protected string GetStringFromLastError()
		{
			switch (_lastError)
			{
				case LastError.ErrorConnectingEthernet: return "Error connecting to the device";
				case LastError.ErrorDisconnectingEthernet: return "Error disconnecting from the device";
				case LastError.ErrorConfiguringEthernet: return "Error configuring the device";
				case LastError.ErrorRestartingDevice: return "Error restarting the device";
				case LastError.ErrorUnlockingDoor: return "Error unlocking the door";
				default: return "Operation not supported by the device";
			}
		}

		/// <summary>
		/// Each raise method does nothing when no handler is subscribed. The ?. operator reads the
		/// delegate once, so a handler removed between the check and the call cannot cause a null
		/// call.
		/// </summary>
		protected void ConnectedDevice(object sender, string idDevice)
		{
			OnConnectedDevice?.Invoke(sender, idDevice);
		}

		protected void DisconnectedDevice(object sender, string idDevice)
		{
			OnDisconnectedDevice?.Invoke(sender, idDevice);
		}

		protected void ErrorConnectingDevice(object sender, DeviceConnErrorEventArgs e)
		{
			OnErrorConnectingDevice?.Invoke(sender, e);
		}

		protected void CardVerifyKimaldi(object sender, CardVerifyKimaldiEventArgs e)
		{
			OnCardVerifyKimaldi?.Invoke(sender, e);
		}

		protected void CardVerifyKimaldiButtonClicked(object sender, CardVerifyKimaldiButtonClickEventArgs e)
		{
			OnCardVerifyKimaldiButtonClicked?.Invoke(sender, e);
		}

		/// <summary>
		/// Unlike the other raise methods, this one always passes the connector itself as the
		/// sender.
		/// </summary>
		protected void KimaldiOnDigitalInput(KimaldiOnDigitalInputEventArgs e)
		{
			OnKimaldiOnDigitalInput?.Invoke(this, e);
		}

		/// <summary>
		/// In the tests, ConnectEthernet returns false when the controller does not answer, raising
		/// the error event and leaving Connected false. Disconnect also leaves Connected false, and
		/// later commands fail.
		/// </summary>
		public abstract bool ConnectEthernet();
		public abstract bool Disconnect();
		/// <summary>
		/// The tests expect a hot reset of the named device, then a connected event with its id
		/// once it answers; an unknown id returns false.
		/// </summary>
		public abstract bool Restart(string idDevices);
		/// <summary>
		/// In the tests, doorNumber 1 to 4 pulses relays 0 to 3 for delay seconds. A delay of 255
		/// is accepted; 256 or -1, door 0 or 5, and an unknown idDevices return false. With
		/// manualClosing, the door and its pair are held off while a closing count runs.
		/// </summary>
		public abstract bool UnlockDoor(string idDevices, int delay, int doorNumber, bool manualClosing);
		/// <summary>
		/// The tests expect ReadFingerPrint to return an empty string and SetUserInfo to return
		/// true, each raising the error event, while PlaySound and WriteToLCD return true and raise
		/// nothing.
		/// </summary>
		public abstract String ReadFingerPrint();
		public abstract DataTable ReadFingerPrintZKUSBv10();
		/// <summary>
		/// Doors 1 to 4 map to relays 0 to 3, as for UnlockDoor; activate true turns the relay on
		/// and false turns it off.
		/// </summary>
		public abstract bool SwitchRelay(string idDevice, int doorNumber, bool activate);
		public abstract bool InitSDK();
		public abstract bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3);
		public abstract bool RemoveIDFromHashTable(string key);
		public abstract string FirmwareVersion();
		public abstract bool SetDeviceTime(int timeZoneGMT);
		public abstract bool StartRealTimeReads();
		public abstract bool StopRealTimeReads();
		public abstract bool ConnectCOM();
		public abstract bool CancelOperation();
		public abstract bool StartIdentifyMode();
		public abstract bool StartEnroll(int userId, int fingerID);
		public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword);
		public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes);
		public abstract bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length);
		public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime);
		public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime);
		public abstract DataTable GetUserInfo(int dwEnrollNumber);
		public abstract DataTable GetAllUserInfo();
		public abstract DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm);
		public abstract int GetDeviceInfo(int dwInfo);
		public abstract bool Beep(int delayMS);
		public abstract bool PlaySound(int index);
		public abstract bool ClearLCD();
		public abstract bool WriteToLCD(int row, int col, string text);
		public abstract string ProductCode();
		public abstract int GetDeviceStatus(int dwInfo);
		public abstract DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate);
		public abstract bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber);
		public abstract DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber);
		public abstract bool ClearAdministrators();
		public abstract bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate);
		public abstract bool ClearAllData();
		public abstract bool EnableDevice(bool enable);
		public abstract void SetCardNumber(int index, uint cardNumber);
		public abstract bool RefreshData();
		public abstract bool ReleaseMovimentsOnBuffer();
		public abstract bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds);
		public abstract bool EnableUser(int enrollNumber, bool enable);
		public abstract bool SetUserGroup(int enrollNumber, string idGroup, int userGroup);
		public abstract bool SetGroupTZ(int groupId, ArrayList timeZoneIds);
		public abstract bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone);
		public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates);
		public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates);
		public abstract DataTable GetNewRecords();
		public abstract bool Restart();
		public abstract bool UnlockDoor(int delay, int doorNumber);
		public abstract bool ReadCard();
		public abstract bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3);
		public abstract bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId);
		public abstract bool SetInBioConfigurations(string door1Name, string door2Name, string door3Name, string door4Name, int door1LockDuration, int door2LockDuration, int door3LockDuration, int door4LockDuration, int door1PunchTime, int door2PunchTime, int door3PunchTime, int door4PunchTime, string door1Sensor, string door2Sensor, string door3Sensor, string door4Sensor, int door1StatusDelay, int door2StatusDelay, int door3StatusDelay, int door4StatusDelay, bool door1Lock, bool door2Lock, bool door3Lock, bool door4Lock);
		public abstract string getDoorName();
		public abstract DataTable GetAllUserInfoInbioDoors(bool getFingerPrints, int doorsInBio);
		public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint);
		public abstract string getWorkCode(string workCodeId);
		public abstract string setWorkCode(string workCodeId, string workCodeName);
		public abstract string deleteWorkCode(string workCodeId);
		public abstract bool setInbioParameters(string value);
		public abstract bool setInbioEvents(string value);
		public abstract bool deleteInbioEvents(string value);
		public abstract bool CheckConnection();
		public abstract string ReadTag();
		public abstract bool WriteTag(string tagNumber);
		public abstract byte[] StartEnrollWithReturn(int userId, int fingerID);
		public abstract string ReadCardWithReturn();
		public abstract string ReadSystemInfo();
		public abstract string ReadConfig();
		public abstract bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port);
		public abstract bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5);
		public abstract bool deleteInbioMultiCard(string index, string group);
		public abstract bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template);
		public abstract bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult);
	}
}
