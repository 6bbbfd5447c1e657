/*
 * Defines the rows kept in SQLite through sqlite-net, which maps each class to a table and each
 * public property to a column. POS_Txn, POS_Sess, POS_SessE and POS_Tracking each have a string
 * UID primary key and an int Sent flag. Appointment is keyed by the server's own number, and the
 * remaining classes have no primary key at all.
 */
using SQLite;

namespace CALRILIO
{
    /// <summary>
    /// A client call, as the server sends it; StartDate and EndDate read "dd/MM/yyyy HH:mm:ss".
    /// </summary>
    public class Appointment
    {
        /// <summary>
        /// The key allows only one row per server appointment, so an appointment whose UniqueID is
        /// already stored cannot be inserted again as a new row.
        /// </summary>
        [PrimaryKey]
        public int UniqueID { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The text is day first, so it does not sort by time as a string and must be parsed with
        /// that exact format. For example, 03/04 read under a month-first culture would become
        /// March 4 instead of April 3.
        /// </summary>
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string RecurrenceInfo { get; set; }
        public string ResourceIDs { get; set; }
        public string CustomField1 { get; set; }
    }

    public class Customer
    {
        /// <summary>
        /// With no key, nothing stops two rows from sharing the same SYSID if the same customer is
        /// inserted twice.
        /// </summary>
        public int SYSID { get; set; }
        public string FullName { get; set; }
        public string Address1 { get; set; }
        public string Town { get; set; }
        public string City { get; set; }
        public string PostCode { get; set; }
        public string ClientPhone { get; set; }
        public string KSC { get; set; }
        public string Frequency { get; set; }
        public string GP { get; set; }
        public string GPPhone { get; set; }
        public string NextOfKin { get; set; }
        public string NextOfKinPhone { get; set; }
    }

    /// <summary>
    /// A clock-in (type 1) or clock-out (type 2) of a call.
    /// </summary>
    public class POS_Txn
    {
        /// <summary>
        /// UID is the table key, so each transaction needs a distinct value, such as the one
        /// Constants.getGUID gives.
        /// </summary>
        [PrimaryKey]
        public string UID { get; set; }
        public string SessionUID { get; set; }
        public string DeviceSN { get; set; }
        public int UserID { get; set; }
        public int TransactionTypeID { get; set; }
        public string ClientNo { get; set; }
        public string AccountNo { get; set; }
        public double Amount { get; set; }
        public int CurrencyID { get; set; }
        /// <summary>
        /// This is stored as text, not DateTime. When filled by Constants.getDate in its
        /// "yyyy-MM-dd HH:mm:ss" form, string order matches time order.
        /// </summary>
        public string CreatedOn { get; set; }
        public string UtClientNo { get; set; }
        public string UtAccountNo { get; set; }
        public int UtBillID { get; set; }
        public double GPSx { get; set; }
        public double GPSy { get; set; }
        public string BranchCode { get; set; }
        public string LocationCode { get; set; }
        public string RefNo { get; set; }
        public int Sent { get; set; }
    }

    /// <summary>
    /// A session start.
    /// </summary>
    public class POS_Sess
    {
        [PrimaryKey]
        public string UID { get; set; }
        public string BranchCode { get; set; }
        public string CreatedOn { get; set; }
        public string DeviceSN { get; set; }
        public string LocationCode { get; set; }
        public string SupervisorID { get; set; }
        public string FloatValue { get; set; }
        /// <summary>
        /// UserID is text here but an int in POS_Txn, so a value copied between the two tables
        /// needs converting.
        /// </summary>
        public string UserID { get; set; }
        public int Sent { get; set; }
    }

    /// <summary>
    /// A session end.
    /// </summary>
    public class POS_SessE
    {
        [PrimaryKey]
        public string UID { get; set; }
        public string SessionUID { get; set; }
        public int CurrencyID { get; set; }
        public double CurrencyAmount { get; set; }
        public string CreatedOn { get; set; }
        public string EODSupervisor { get; set; }
        public int Sent { get; set; }
    }

    /// <summary>
    /// A position the GPSController read.
    /// </summary>
    public class POS_Tracking
    {
        [PrimaryKey]
        public string UID { get; set; }
        /// <summary>
        /// Lat and Lon are copied straight from the Location's Latitude and Longitude by
        /// GPSController.
        /// </summary>
        public double Lat { get; set; }
        public double Lon { get; set; }
        public string CreatedOn { get; set; }
        /// <summary>
        /// GPSController saves every new track with 0 here.
        /// </summary>
        public int Sent { get; set; }
    }

    /// <summary>
    /// A worker. No primary key: the start-of-day sync inserts the users again without clearing
    /// them.
    /// </summary>
    public class POS_U
    {
        public string SysID { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string BranchCode { get; set; }
    }

    public class AccType
    {
        public string SysID { get; set; }
    }

    public class Branch
    {
        public string BranchCode { get; set; }
    }

    public class CustomerAccount
    {
        public string AccountNo { get; set; }
    }

    public class POS_UG
    {
        public string SysID { get; set; }
    }

    public class POS_Settings
    {
        public string SysID { get; set; }
    }

    public class TransactionTypes
    {
        public int TransactionTypeID { get; set; }
    }

    public class Dev
    {
        public string DeviceSN { get; set; }
    }
}
