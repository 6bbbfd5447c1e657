using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Server;
using Xunit;

namespace CALRILIO.Tests
{
    /// <summary>
    /// Runs the stand-in phone with the app as its own process, types into it and waits for what
    /// its screen shows.
    /// </summary>
    public sealed class PhoneDriver : IDisposable
    {
        public static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);
        static readonly HashSet<int> handedOut = new HashSet<int>();

        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        int mark;

        public string DataFolder { get; }

        /// <summary>
        /// Starts the phone with its position fix at Leeds; each of the settings ("NAME=value")
        /// sets or overrides one of the phone's.
        /// </summary>
        public PhoneDriver(string serverUrl, string dataFolder = null, params string[] settings)
        {
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("calrilio-phone").FullName;
            var config = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
            var start = new ProcessStartInfo("dotnet", Path.Combine(Root, "stubs", "Phone", "bin", config, "net10.0", "Phone.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.Environment["CALRILIO_SERVER"] = serverUrl;
            start.Environment["CALRILIO_DATA"] = DataFolder;
            start.Environment["CALRILIO_GPS"] = "53.8008,-1.5491";
            foreach (var setting in settings)
            {
                var equals = setting.IndexOf('=');
                start.Environment[setting.Substring(0, equals)] = setting.Substring(equals + 1);
            }
            process = new Process { StartInfo = start };
            process.OutputDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); } };
            process.ErrorDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); } };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public static string Root
        {
            get
            {
                var folder = new DirectoryInfo(AppContext.BaseDirectory);
                while (!Directory.Exists(Path.Combine(folder.FullName, "stubs")))
                {
                    folder = folder.Parent;
                }
                return folder.FullName;
            }
        }

        /// <summary>
        /// The server stand-in's data file.
        /// </summary>
        public static string ServerData
        {
            get { return Path.Combine(Root, "stubs", "Server", "data.json"); }
        }

        public static CompanyServer StartServer(string dataFile = null)
        {
            return Listen(port => new CompanyServer(dataFile ?? ServerData, port));
        }

        /// <summary>
        /// Starts a listener on a free loopback port; a port that another socket took between the
        /// choice and the start is given up for the next.
        /// </summary>
        public static T Listen<T>(Func<int, T> start)
        {
            for (var tries = 1; ; tries++)
            {
                try
                {
                    return start(FreePort());
                }
                catch (HttpListenerException) when (tries < 10)
                {
                }
            }
        }

        /// <summary>
        /// The address of a loopback port where no server listens.
        /// </summary>
        public static string NoServer()
        {
            return "http://127.0.0.1:" + FreePort();
        }

        /// <summary>
        /// A loopback port that is free now and not handed out before in this run.
        /// </summary>
        static int FreePort()
        {
            while (true)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                lock (handedOut)
                {
                    if (handedOut.Add(port))
                    {
                        return port;
                    }
                }
            }
        }

        /// <summary>
        /// Types a line into the phone; the next wait reads only what the phone shows after it.
        /// </summary>
        public void Send(string line)
        {
            lock (output)
            {
                mark = output.Length;
            }
            process.StandardInput.WriteLine(line);
        }

        /// <summary>
        /// Waits until the phone shows the text, and returns the screen that shows it.
        /// </summary>
        public string WaitFor(string text)
        {
            string screen = null;
            WaitUntil(() =>
            {
                string shown;
                lock (output)
                {
                    shown = output.ToString(mark, output.Length - mark);
                }
                var at = shown.LastIndexOf(text, StringComparison.Ordinal);
                if (at < 0)
                {
                    return false;
                }
                var top = shown.LastIndexOf("==== ", at, StringComparison.Ordinal);
                var end = shown.IndexOf(Environment.NewLine + Environment.NewLine, at, StringComparison.Ordinal);
                screen = shown.Substring(Math.Max(top, 0), (end < 0 ? shown.Length : end) - Math.Max(top, 0));
                return true;
            }, "the phone to show \"" + text + "\"");
            return screen;
        }

        public void WaitUntil(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > Patience)
                {
                    Assert.Fail("Waited in vain for " + what + ". The phone printed:\n" + Output);
                }
                Thread.Sleep(50);
            }
        }

        public string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        /// <summary>
        /// Types the login and passcode and taps Login.
        /// </summary>
        public void Login(string login, string passcode)
        {
            Send("type Login=" + login);
            Send("type Passcode=" + passcode);
            Send("tap Login");
        }

        /// <summary>
        /// A worker's first login on this phone: the users are fetched, then the login works and
        /// the start-of-day sync leads to the main page.
        /// </summary>
        public void FirstLogin(string login = "1001", string passcode = "1234")
        {
            WaitFor("[Login]");
            Login(login, passcode);
            WaitFor("Invalid login - Please try again...");
            Send("tap Login");
            WaitFor("Clock-in/out:");
        }

        /// <summary>
        /// From the main page, opens the client's call from My Clients.
        /// </summary>
        public string OpenClient(string client)
        {
            Send("tap CLOCK-IN");
            WaitFor("* " + client);
            Send("tap " + client);
            return WaitFor("[PANIC ALARM]");
        }

        /// <summary>
        /// From the main page, clocks in to the client's call, the session's first.
        /// </summary>
        public void ClockIn(string client)
        {
            OpenClient(client);
            Send("tap CLOCK-IN");
            WaitFor("Are you sure you want to Clock-In?");
            Send("tap Yes");
            WaitFor("Clock-in/out: 1");
        }

        /// <summary>
        /// From the main page, signs out at the end of the day.
        /// </summary>
        public void SignOut()
        {
            Send("tap END OF DAY");
            WaitFor("[SIGN OUT]");
            Send("tap SIGN OUT");
            WaitFor("Do you want to SIGN-OUT?");
            Send("tap Yes");
            WaitFor("==== Login ====");
        }

        /// <summary>
        /// A phone's data folder where Ann logged in and her session is still open.
        /// </summary>
        public static string WithOpenSession(CompanyServer server)
        {
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.Quit();
                return phone.DataFolder;
            }
        }

        public void Quit()
        {
            Send("quit");
            process.WaitForExit((int)Patience.TotalMilliseconds);
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.Dispose();
        }

        public static int Count(string screen, string text)
        {
            return screen.Split(Environment.NewLine).Count(line => line.StartsWith(text, StringComparison.Ordinal));
        }
    }
}
