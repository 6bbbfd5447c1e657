/*
 * Checks the login page and each way a login can go, mostly by driving a phone process against a
 * local server and reading its screens. The first login on a fresh phone is refused because the
 * phone holds no users yet; that refusal fetches them, so the same passcode works on the next tap,
 * the path FirstLogin follows. Tests given a folder from WithOpenSession start with a session
 * open, and the last test calls the app's login page in this process against a temporary database.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Phone;
using Xunit;

namespace CALRILIO.Tests
{
    /// <summary>
    /// The start and each branch of the login job, through the phone and the server stand-in.
    /// </summary>
    public class LoginTests
    {
        [Fact]
        public void Start_ShowsTheLoginPage()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                // The returned screen runs from the login heading to the next blank line, so all
                // three lines must be on the login page.
                var screen = phone.WaitFor("==== Login ====");
                Assert.Contains("Login = ", screen);
                Assert.Contains("Passcode = ", screen);
                Assert.Contains("[Login]", screen);
            }
        }

        [Fact]
        public void UnknownLogin_FetchesTheUsers_AndAWrongPasscodeStaysInvalid()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.WaitFor("[Login]");
                phone.Login("1001", "9999");
                // A wrong passcode is refused both before and after the users are fetched, and no
                // session reaches the server.
                phone.WaitFor("Invalid login - Please try again...");
                phone.Send("tap Login");
                phone.WaitFor("Invalid login - Please try again...");
                Assert.Empty(server.Kept("session"));
            }
        }

        [Fact]
        public void KnownWorker_RunsTheStartOfDaySync_AndOpensASession()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();

                // Every wait reads all output since the last tap, so the loop checks that each
                // sync step appears, ending on the main page's welcome.
                foreach (var step in new[] { "Connection to Server Successful", "Device Registered", "Appointments Loaded", "Clients Loaded",
                    "Client Accounts Loaded", "Users Loaded", "User Groups Loaded", "Care Pkg Types Loaded", "Sync Complete", "Welcome Ann Smith" })
                {
                    phone.WaitFor(step);
                }
                phone.WaitUntil(() => server.Kept("session").Count == 1, "the session to reach the server");
                var session = server.Kept("session").Single();
                // The session carries the stored user id, the device serial and the branch code,
                // each checked by value.
                Assert.Equal("7", (string)session["UserID"]);
                Assert.Equal("DEV-0001", (string)session["DeviceSN"]);
                Assert.Equal("BR01", (string)session["BranchCode"]);
            }
        }

        [Fact]
        public void OpenSession_LetsOnlyItsOwnerIn()
        {
            using (var server = PhoneDriver.StartServer())
            {
                // NoServer gives a free port with nothing listening, so the phone can only decide
                // from the session stored in its data folder.
                using (var phone = new PhoneDriver(PhoneDriver.NoServer(), PhoneDriver.WithOpenSession(server)))
                {
                    phone.WaitFor("[Login]");
                    phone.Login("1002", "5678");
                    // Another worker's valid login is refused while the session is open, and the
                    // message names the session's owner.
                    phone.WaitFor("Please login as Ann Smith");
                    phone.Login("1001", "1234");
                    var screen = phone.WaitFor("Welcome Ann Smith");
                    Assert.Contains("[CLOCK-IN]", screen);
                }
            }
        }

        [Fact]
        public void ServerDown_UnknownLogin_AsksForTheAdministrator_AndKeepsTheWorkers()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(PhoneDriver.NoServer(), PhoneDriver.WithOpenSession(server)))
            {
                phone.WaitFor("[Login]");
                phone.Login("1001", "9999");
                // A wrong passcode counts as unknown and needs the server to fetch users, which
                // fails here.
                phone.WaitFor("No Connection to Server! Contact Administrator");
                phone.Login("1001", "1234");
                // The right passcode matches the users stored when the open session was created,
                // so it logs in without a server.
                phone.WaitFor("Welcome Ann Smith");
            }
        }

        [Fact]
        public void ServerError_UnknownLogin_AsksForTheAdministrator()
        {
            // Set by the start callback, which runs again if a port is taken, so it ends as the
            // address of the listener that started.
            var url = "";
            using (var listener = PhoneDriver.Listen(port =>
            {
                url = "http://127.0.0.1:" + port;
                var started = new HttpListener();
                started.Prefixes.Add(url + "/");
                started.Start();
                return started;
            }))
            {
                // Answers every request with status 500 and a JSON error body for as long as the
                // listener runs.
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        var context = await listener.GetContextAsync();
                        var error = Encoding.UTF8.GetBytes("{\"Message\":\"There was an error processing the request.\"}");
                        context.Response.StatusCode = 500;
                        context.Response.OutputStream.Write(error, 0, error.Length);
                        context.Response.Close();
                    }
                });
                using (var phone = new PhoneDriver(url))
                {
                    phone.WaitFor("[Login]");
                    phone.Login("1001", "1234");
                    // A fresh phone has no users, so even the right login goes to the server, and
                    // the error reply is shown like no connection.
                    phone.WaitFor("No Connection to Server! Contact Administrator");
                }
            }
        }

        [Fact]
        public void ServerDown_KnownLogin_SaysNoConnection_AndStaysOnLogin()
        {
            // Kept out of a using block because the test disposes it between the two taps.
            var server = PhoneDriver.StartServer();
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.WaitFor("[Login]");
                phone.Login("1001", "1234");
                phone.WaitFor("Invalid login - Please try again...");
                server.Dispose();
                // The first tap fetched the users, so this is a known login; with the server gone
                // it fails at connecting instead of asking for the administrator.
                phone.Send("tap Login");
                var screen = phone.WaitFor("No Connection to Server");
                // The screen starts at the login heading, so the phone stayed on the login page.
                Assert.StartsWith("==== Login ====", screen);
                Assert.DoesNotContain("Contact Administrator", screen);
            }
        }

        [Fact]
        public async Task StartChk_GivesTheOpenSessionsLogin()
        {
            // Runs the app's classes in this process: the data folder, the UI thread and a fresh
            // database file are all set before LoginPage is created.
            Environment.SetEnvironmentVariable("CALRILIO_DATA", Directory.CreateTempSubdirectory("calrilio-page").FullName);
            Phone.Program.Init(new UiThread());
            App.Database = new CALRILIODatabase(Path.Combine(Directory.CreateTempSubdirectory("calrilio-db").FullName, "CALRILIO.db3"));
            // One stored user, with SysID 7 and login 1001, is what StartChk maps an open session
            // back to.
            await App.Database.SavePosUAsync(new POS_U { SysID = "7", Login = "1001" });
            var page = new LoginPage();

            // With no session saved, StartChk returns null.
            Assert.Null(await page.StartChk());
            await App.Database.SavePosSessAsync(new POS_Sess { UID = "s1", UserID = "7", CreatedOn = Constants.getDate() });
            // A session for user 7 with no end row makes StartChk return that user's login.
            Assert.Equal("1001", await page.StartChk());
            await App.Database.SavePosSessEAsync(new POS_SessE { UID = "e1", SessionUID = "s1" });
            // An end row whose SessionUID names the session closes it, so StartChk is back to
            // null.
            Assert.Null(await page.StartChk());
        }
    }
}
