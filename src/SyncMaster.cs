/*
 * Moves data between the device database and a web service under Constants.ServerUrl by POSTing
 * JSON and reading the service's "d" wrapper. GetConnAsync posts to CheckLink2Svr or CheckDevID
 * and returns the "d" text, or "false" on failure. GetDataAsync builds a table request with
 * GetSODData, and SODSync posts it to GetJson and saves each returned row through App.Database.
 * GetTransDataAsync gathers local rows with GetTransData and posts them to sync with
 * PostTransSync. On "Synchronised" it marks each UID the service returns. Each call creates and
 * disposes its own HttpClient over a NativeMessageHandler.
 */
using DataLayer;
using ModernHttpClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace CALRILIO
{
    /// <summary>
    /// For classes that sync application to server
    /// </summary>
    public class SyncMaster
    {
        /// <summary>
        /// Holds no state; every member is static, so no instance is needed.
        /// </summary>
        public SyncMaster()
        {

        }

        /// <summary>
        /// For pinging server
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static async Task<string> GetConnAsync(Constants.GetDataType type)
        {
            JObject result = null;
            JObject jsonData = null;

            using HttpClient client = new HttpClient(new NativeMessageHandler());
            // Each request asks for JSON, and the service answers with its payload wrapped in a
            // "d" property, as read below.
            client.DefaultRequestHeaders.Add("Accept", "application/json");

            string url = "";
            // Only CheckConn and GetDeviceID set a URL and a body. For any other type jsonData is
            // still null when it is serialized below, which throws outside the try, so callers
            // must pass one of these two.
            switch (type)
            {
                case Constants.GetDataType.CheckConn:
                    url = Constants.ServerUrl + "/esplus.asmx/CheckLink2Svr";
                    jsonData = GetSODData(type);
                    break;
                case Constants.GetDataType.GetDeviceID:
                    url = Constants.ServerUrl + "/esplus.asmx/CheckDevID";
                    jsonData = GetSODData(type);
                    break;
            }
            // The body comes from GetSODData, e.g. {"terminalCode":"<trimmed DevID>"} for
            // CheckConn; GetDeviceID also sends empty sDeviceID and sError fields.
            var sod_content = new StringContent(jsonData.ToString(), Encoding.UTF8, "application/json");

            // No status code is checked: any reply body is parsed, and a network failure or a body
            // that is not a JSON object gives "false".
            try
            {
                using var response = await client.PostAsync(url, sod_content);

                string _content = await response.Content.ReadAsStringAsync();
                result = JObject.Parse(_content);
            }
            catch (Exception)
            {
                return "false";
            }
            // Web service responses wrap the payload in a "d" property; a missing "d" is reported
            // as "false" too.
            return result["d"]?.ToString() ?? "false";
        }

        /// <summary>
        /// For getting uptodate company data on device
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static async Task<bool> GetDataAsync(Constants.GetDataType type)
        {
            // SODSync returns false on any failure, so callers can report it.
            return await SODSync(GetSODData(type), type);
        }

        /// <summary>
        /// For sending transactions from device to server
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static async Task<bool> GetTransDataAsync(Constants.SyncType type)
        {

            // GetTransData returns an empty object for an unhandled type or after a JsonException,
            // and that object is still posted.
            JObject jsonData = await GetTransData(type);
            return await PostTransSync(jsonData, type);
        }

        /// <summary>
        /// Prepare transactions for sync
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        static async Task<JObject> GetTransData(Constants.SyncType type)
        {
            // Stays empty when the type matches no case below or serialization fails.
            JObject jsonData = new JObject();

            try
            {
                // Each case reads its table from App.Database and puts the rows as a JSON string
                // inside TransJSON, so they are double-encoded, e.g.
                // {"TransJSON":"{\"Transactions\":[...]}","Type":"transaction","terminalCode":"<DevID>"}.
                switch (type)
                {
                    case Constants.SyncType.transaction:

                        // The rows are serialized and parsed back into a JToken so they nest under
                        // their key; Type is the enum member's name from Enum.GetName.
                        jsonData = new JObject(
                            new JProperty("TransJSON", new JObject(
                                new JProperty("Transactions", JToken.Parse(JsonConvert.SerializeObject(await App.Database.GetTransAsync())))).ToString()),
                            new JProperty("Type", Enum.GetName(typeof(Constants.SyncType), type)),
                            new JProperty("terminalCode", Constants.DevID));

                        break;
                    // Same shape, with the rows from GetSessAsync under the key Session.
                    case Constants.SyncType.session:

                        jsonData = new JObject(
                            new JProperty("TransJSON", new JObject(
                                new JProperty("Session", JToken.Parse(JsonConvert.SerializeObject(await App.Database.GetSessAsync())))).ToString()),
                            new JProperty("Type", Enum.GetName(typeof(Constants.SyncType), type)),
                            new JProperty("terminalCode", Constants.DevID));

                        break;
                    // Same shape, with the rows from GetSessEAsync under the key SessionEnd.
                    case Constants.SyncType.sessionEnd:

                        jsonData = new JObject(
                            new JProperty("TransJSON",
                            new JObject(
                                new JProperty("SessionEnd", JToken.Parse(JsonConvert.SerializeObject(await App.Database.GetSessEAsync())))).ToString()),
                            new JProperty("Type", Enum.GetName(typeof(Constants.SyncType), type)),
                            new JProperty("terminalCode", Constants.DevID));

                        break;
                    // Same shape, with the rows from GetTrackingAsync under the key Trackings.
                    case Constants.SyncType.tracks:

                        jsonData = new JObject(
                            new JProperty("TransJSON", new JObject(
                                new JProperty("Trackings", JToken.Parse(JsonConvert.SerializeObject(await App.Database.GetTrackingAsync())))).ToString()),
                            new JProperty("Type", Enum.GetName(typeof(Constants.SyncType), type)),
                            new JProperty("terminalCode", Constants.DevID));

                        break;
                }
            }
            catch (JsonException)
            {
            }

            // Only a JsonException is swallowed; a failing database read propagates to the caller
            // of GetTransDataAsync.
            return jsonData;
        }

        /// <summary>
        /// Sync transactions to server
        /// </summary>
        /// <param name="jsonObject"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        static async Task<bool> PostTransSync(JObject jsonObject, Constants.SyncType type)
        {
            try
            {
                // Every SyncType posts to the same sync endpoint, and the Type field in the body
                // tells the kinds apart.
                string url = Constants.ServerUrl + "/esplus.asmx/sync";

                using HttpClient client = new HttpClient(new NativeMessageHandler());
                client.DefaultRequestHeaders.Add("Accept", "application/json");

                var phn_content = new StringContent(jsonObject.ToString(), Encoding.UTF8, "application/json");

                using var response = await client.PostAsync(url, phn_content);

                string _content = await response.Content.ReadAsStringAsync();
                // The "d" property holds the service's reply as a JSON string, which is
                // deserialized a second time into ResponseJson.
                var res = JObject.Parse(_content);
                ResponseJson jcontent = JsonConvert.DeserializeObject<ResponseJson>(res["d"].ToString());

                // Only the exact text "Synchronised" marks rows. Any other Response still returns
                // true with no local change, so true means the exchange finished, not that the
                // rows were accepted.
                if (jcontent.Response == "Synchronised")
                {
                    // The service's UID list decides which local rows UpdatePhoneDBAsync marks for
                    // this type; a null list throws and is reported as false.
                    foreach (var transId in jcontent.UID)
                    {
                        await App.Database.UpdatePhoneDBAsync(type, transId);
                    }
                }
            }
            catch (Exception)
            {
                // A failure part-way through the loop returns false after some rows have already
                // been marked.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sync uptodate company data to device
        /// </summary>
        /// <param name="jsonObject"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        static async Task<bool> SODSync(JObject jsonObject, Constants.GetDataType type)
        {

            try
            {
                string result = string.Empty;
                using HttpClient client = new HttpClient(new NativeMessageHandler());
                client.DefaultRequestHeaders.Add("Accept", "application/json");

                var sod_content = new StringContent(jsonObject.ToString(), Encoding.UTF8, "application/json");
                // Every table request goes to GetJson, and the table is named by tableName in the
                // body from GetSODData.
                using var response = await client.PostAsync(Constants.ServerUrl + "/esplus.asmx/GetJson", sod_content);

                string _content = await response.Content.ReadAsStringAsync();
                // The "d" property holds the table's JSON as a string; a missing "d" throws here
                // and is reported as false.
                result = JObject.Parse(_content)["d"].ToString();

                // The requested type picks the wrapper class and the save call. CheckConn and
                // GetDeviceID match no case, so nothing is saved and true is returned.
                switch (type)
                {
                    case Constants.GetDataType.Appointments:
                        var appointments = JsonConvert.DeserializeObject<Appointments>(result);
                        // A null list in the response throws here and is reported as false.
                        if (appointments.appointments.Count > 0)
                        {
                            // Rows are saved one at a time in list order; an empty list saves
                            // nothing and still returns true.
                            foreach (var row in appointments.appointments)
                            {
                                await App.Database.SaveAppointmentsAsync(row);
                            }
                        }
                        break;

                    // The remaining cases repeat this pattern with their own wrapper type and list
                    // field: customers, customerAccount, accType, branch, pos_u and pos_ug.
                    case Constants.GetDataType.Customer:
                        var clients = JsonConvert.DeserializeObject<Customers>(result);
                        if (clients.customers.Count > 0)
                        {
                            foreach (var row in clients.customers)
                            {
                                await App.Database.SaveCustomersAsync(row);
                            }
                        }
                        break;

                    case Constants.GetDataType.CustomerAccounts:
                        var accs = JsonConvert.DeserializeObject<CustomerAccounts>(result);
                        if (accs.customerAccount.Count > 0)
                        {
                            foreach (var row in accs.customerAccount)
                            {
                                await App.Database.SaveCustomerAccountsAsync(row);
                            }
                        }
                        break;

                    case Constants.GetDataType.AccTypes:
                        var acctypes = JsonConvert.DeserializeObject<AccTypes>(result);
                        if (acctypes.accType.Count > 0)
                        {
                            foreach (var row in acctypes.accType)
                            {
                                await App.Database.SaveAccTypesAsync(row);
                            }
                        }
                        break;

                    case Constants.GetDataType.Branch:
                        var branches = JsonConvert.DeserializeObject<Branches>(result);
                        if (branches.branch.Count > 0)
                        {
                            foreach (var row in branches.branch)
                            {
                                await App.Database.SaveBranchAsync(row);
                            }
                        }
                        break;

                    case Constants.GetDataType.POS_U:
                        var pos_u = JsonConvert.DeserializeObject<POS_Us>(result);
                        if (pos_u.pos_u.Count > 0)
                        {
                            foreach (var row in pos_u.pos_u)
                            {
                                await App.Database.SavePosUAsync(row);
                            }
                        }
                        break;

                    case Constants.GetDataType.POS_UG:
                        var pos_ug = JsonConvert.DeserializeObject<POS_UGs>(result);
                        if (pos_ug.pos_ug.Count > 0)
                        {
                            foreach (var row in pos_ug.pos_ug)
                            {
                                await App.Database.SavePosUGAsync(row);
                            }
                        }
                        break;
                }
            }
            catch (Exception)
            {
                // Any failure (no connection, an answer that is not the table's JSON) is reported
                // as false, and GetDataAsync hands that on.
                return false;
            }

            // Reached after every row has been saved, or when the type has no case above.
            return true;
        }

        /// <summary>
        /// Get JSON for requesting company data
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        static JObject GetSODData(Constants.GetDataType type)
        {

            // Returned unchanged for a type with no branch below.
            JObject jsonData = new JObject();

            try
            {
                // Every body carries the trimmed DevID as terminalCode; a null DevID throws a
                // NullReferenceException, which the JsonException catch does not stop.
                if (type == Constants.GetDataType.CheckConn)
                {
                    jsonData = new JObject(
                        new JProperty("terminalCode", Constants.DevID.Trim()));
                }
                else if (type == Constants.GetDataType.GetDeviceID)
                {
                    // The device-ID check also sends empty sDeviceID and sError fields.
                    jsonData = new JObject(
                        new JProperty("terminalCode", Constants.DevID.Trim()), new JProperty("sDeviceID", ""), new JProperty("sError", ""));
                }
                else if (type == Constants.GetDataType.Customer)
                {
                    // Table requests add a tableName spelled like the GetDataType value, e.g.
                    // {"terminalCode":"<trimmed DevID>","tableName":"Customer"}.
                    jsonData = new JObject(
                        new JProperty("terminalCode", Constants.DevID.Trim()), new JProperty("tableName", "Customer"));
                }
                else if (type == Constants.GetDataType.AccTypes)
                {
                    jsonData = new JObject(
                        new JProperty("terminalCode", Constants.DevID.Trim()), new JProperty("tableName", "AccTypes"));
                }
                else if (type == Constants.GetDataType.CustomerAccounts)
                {
                    jsonData = new JObject(
                        new JProperty("terminalCode", Constants.DevID.Trim()), new JProperty("tableName", "CustomerAccounts"));
                }
                else if (type == Constants.GetDataType.POS_U)
                {
                    jsonData = new JObject(
                        new JProperty("terminalCode", Constants.DevID.Trim()), new JProperty("tableName", "POS_U"));
                }
                else if (type == Constants.GetDataType.POS_UG)
                {
                    jsonData = new JObject(
                        new JProperty("terminalCode", Constants.DevID.Trim()), new JProperty("tableName", "POS_UG"));
                }
                else if (type == Constants.GetDataType.Branch)
                {
                    jsonData = new JObject(
                        new JProperty("terminalCode", Constants.DevID.Trim()), new JProperty("tableName", "Branch"));
                }
                else if (type == Constants.GetDataType.Appointments)
                {
                    jsonData = new JObject(
                        new JProperty("terminalCode", Constants.DevID.Trim()), new JProperty("tableName", "Appointments"));
                }
            }
            catch (JsonException)
            {
            }
            return jsonData;
        }
    }
}
