/*
 * Holds the log4net logger shared by the device classes, and builds the empty user table whose
 * columns match the arguments of SetCompleteUserInfo.
 */
using System;
using System.Data;
using log4net;

namespace AccessUtils
{
	public static class AccessUtils
	{
		/// <summary>
		/// Named after this class. DeviceConnection.LogMessage writes through it, and
		/// DeviceConnection's static constructor loads the log4net configuration.
		/// </summary>
		public static readonly ILog Log = LogManager.GetLogger(typeof(AccessUtils));

		/// <summary>
		/// An empty table with one column for each user field that SetCompleteUserInfo takes.
		/// </summary>
		public static DataTable GenerateUserInformationTable()
		{
			DataTable users = new DataTable("Users");
			users.Columns.Add("EnrollNumber", typeof(int));
			users.Columns.Add("Name", typeof(string));
			// Password is an int column and RFIDCardnumber a uint column, the same types that
			// SetCompleteUserInfo takes.
			users.Columns.Add("Password", typeof(int));
			users.Columns.Add("Enabled", typeof(bool));
			users.Columns.Add("Privilege", typeof(int));
			users.Columns.Add("RFIDCardnumber", typeof(uint));
			users.Columns.Add("NumberOfFingers", typeof(int));
			users.Columns.Add("Templates", typeof(byte[]));
			users.Columns.Add("RfidCustomID", typeof(int));
			users.Columns.Add("ScheduleGroup", typeof(int));
			users.Columns.Add("FaceTemplates", typeof(byte[]));
			return users;
		}
	}
}
