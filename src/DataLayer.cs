/*
 * Each wrapper holds only a single list whose items are row classes from Tables.cs. ResponseJson
 * is the one type here that wraps no table; it pairs a response text with a list of UID strings.
 */
using System.Collections.Generic;
using CALRILIO;

namespace DataLayer
{
    /// <summary>
    /// The wrappers that SyncMaster reads the server's JSON into.
    /// </summary>
    public class Appointments
    {
        public List<Appointment> appointments { get; set; }
    }

    public class Customers
    {
        public List<Customer> customers { get; set; }
    }

    public class CustomerAccounts
    {
        public List<CustomerAccount> customerAccount { get; set; }
    }

    public class AccTypes
    {
        public List<AccType> accType { get; set; }
    }

    public class Branches
    {
        public List<Branch> branch { get; set; }
    }

    public class POS_Us
    {
        public List<POS_U> pos_u { get; set; }
    }

    public class POS_UGs
    {
        public List<POS_UG> pos_ug { get; set; }
    }

    public class ResponseJson
    {
        public string Response { get; set; }
        public List<string> UID { get; set; }
    }
}
