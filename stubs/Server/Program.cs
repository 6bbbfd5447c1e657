// Starts the stand-in of the company's web service on 127.0.0.1:
//   dotnet Server.dll [PORT] [DATA_FILE]     (defaults: 5080 and data.json beside the program)
using System;
using System.IO;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json");
            using (var server = new CompanyServer(dataFile, port))
            {
                Console.WriteLine("Company server stand-in on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
