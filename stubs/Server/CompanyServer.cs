// Stand-in for the company's web service (esplus.asmx): answers the four calls the app makes,
// from the devices, users and client data in its data file, and keeps what the app syncs to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Server
{
    /// <summary>
    /// Listens with HttpListener on the loopback address and hands each request to its own task.
    /// The method name is the last segment of the URL path, and the JSON body supplies
    /// terminalCode, tableName, Type and TransJSON. Every answer, including the 404 for an unknown
    /// method, is wrapped as a JSON object whose only member "d" holds a string. Synced rows are
    /// deep-copied into kept under a lock, so Kept can be read while requests are still running.
    /// </summary>
    public class CompanyServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly JsonObject data;
        readonly Dictionary<string, List<JsonNode>> kept = new Dictionary<string, List<JsonNode>>();

        public int Port { get; }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        public CompanyServer(string dataFile, int port)
        {
            data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            Port = port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// The rows the app has synced, by the sync's Type (transaction, session, sessionEnd, tracks).
        /// </summary>
        public List<JsonNode> Kept(string type)
        {
            lock (kept)
            {
                return kept.TryGetValue(type, out var rows) ? rows.ToList() : new List<JsonNode>();
            }
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var method = context.Request.Url.AbsolutePath.Split('/').Last();
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var request = JsonNode.Parse(body)?.AsObject() ?? new JsonObject();
            var device = (string)request["terminalCode"] ?? "";
            string answer;
            int status = 200;
            switch (method)
            {
                case "CheckLink2Svr":
                    answer = "True";
                    break;
                case "CheckDevID":
                    answer = Registered(device) ? "True" : "False";
                    break;
                case "GetJson":
                    answer = GetJson(device, (string)request["tableName"]);
                    break;
                case "sync":
                    answer = Sync(device, (string)request["Type"], (string)request["TransJSON"]);
                    break;
                default:
                    answer = "Unknown method";
                    status = 404;
                    break;
            }
            Console.WriteLine("POST " + method + " " + device + " " + (string)request["tableName"] + (string)request["Type"] + " -> " + Shorten(answer));

            var bytes = Encoding.UTF8.GetBytes(new JsonObject { ["d"] = answer }.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        bool Registered(string device)
        {
            return data["devices"].AsArray().Any(d => (string)d == device.Trim());
        }

        /// <summary>
        /// A table's rows, as the JSON text of its wrapper; nothing for an unregistered device.
        /// </summary>
        string GetJson(string device, string tableName)
        {
            var table = tableName == null ? null : data["tables"][tableName];
            if (!Registered(device) || table == null)
            {
                return "";
            }
            return table.ToJsonString();
        }

        /// <summary>
        /// Keeps the rows of TransJSON and answers with their UIDs.
        /// </summary>
        string Sync(string device, string type, string transJson)
        {
            var uids = new JsonArray();
            var response = "Unregistered Device";
            if (Registered(device))
            {
                var rows = JsonNode.Parse(transJson).AsObject().SelectMany(p => p.Value.AsArray()).ToList();
                lock (kept)
                {
                    if (!kept.ContainsKey(type))
                    {
                        kept[type] = new List<JsonNode>();
                    }
                    foreach (var row in rows)
                    {
                        kept[type].Add(row.DeepClone());
                        uids.Add((string)row["UID"]);
                    }
                }
                response = "Synchronised";
            }
            return new JsonObject { ["Response"] = response, ["UID"] = uids }.ToJsonString();
        }

        static string Shorten(string text)
        {
            return text.Length > 80 ? text.Substring(0, 80) + "..." : text;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
