using System;
using System.Globalization;

namespace CALRILIO
{
    /// <summary>
    /// Session-wide values, the server's address and the shared enums.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Base address of the company's web service; SyncMaster adds "/esplus.asmx/..." to it.
        /// </summary>
        public static string ServerUrl = "https://server.example";

        public static string UserSysID;
        public static string UserLogin;
        public static string UserName;
        public static string UserBranchCode;
        public static string SessionUID;
        public static string SupervisorSysID;
        public static string Logindate;
        public static string DevID;

        public enum GetDataType
        {
            CheckConn,
            GetDeviceID,
            Appointments,
            Customer,
            CustomerAccounts,
            POS_U,
            POS_UG,
            AccTypes,
            Branch
        }

        public enum SyncType
        {
            transaction,
            session,
            sessionEnd,
            tracks
        }

        public static string getGUID()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Now, as text that sorts by time and that DateTime.Parse reads back.
        /// </summary>
        public static string getDate()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string getTransRef()
        {
            return DateTime.Now.ToString("yyMMddHHmmssfff", CultureInfo.InvariantCulture);
        }
    }
}
