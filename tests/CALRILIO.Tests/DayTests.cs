/*
 * Drives the app end to end: each test starts a local server with StartServer and a phone process
 * pointed at it, taps through pages, and checks the screens the phone prints and the records the
 * server kept. Some tests also open the phone's SQLite file to check that pending rows lose their
 * Sent = 0 flag once uploaded. Tests that pass a folder from WithOpenSession start with the
 * worker's session already open, so one login is enough and the first-login retry is skipped.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using SQLite;
using Xunit;

namespace CALRILIO.Tests
{
    /// <summary>
    /// The main page, end of day, manual sync and location, through the phone and the server
    /// stand-in.
    /// </summary>
    public class DayTests
    {
        /// <summary>
        /// Opens the database file inside the data folder the driver gave the phone process, so a
        /// test reads the rows the app wrote; each caller disposes the connection.
        /// </summary>
        static SQLiteConnection PhoneDatabase(PhoneDriver phone)
        {
            return new SQLiteConnection(Path.Combine(phone.DataFolder, "CALRILIO.db3"));
        }

        /// <summary>
        /// Polls through the driver's WaitUntil until no row of the table has Sent = 0, failing
        /// after the driver's patience; an empty table passes at once, since COUNT(*) gives 0.
        /// </summary>
        static void WaitSent(PhoneDriver phone, SQLiteConnection db, string table)
        {
            phone.WaitUntil(() => db.ExecuteScalar<int>("SELECT COUNT(*) FROM " + table + " WHERE Sent = 0") == 0, table + " to be marked sent");
        }

        [Fact]
        public void MainPage_ShowsTheSessionsTotals_AndSendsAndMarksThePendingRows()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                // WaitFor returns the page from its last ==== heading to the next blank line, so
                // the welcome and hours lines checked below must sit on the same page as the zero
                // count.
                var screen = phone.WaitFor("Clock-in/out: 0");
                Assert.Contains("Welcome Ann Smith", screen);
                Assert.Contains("Hours Accrued: 0hrs", screen);

                phone.ClockIn("Edith White");
                // Hours Accrued follows the clocked call; the clock-in test shows 0.75hrs for a
                // 45-minute call, so the value here depends on which client is clocked in.
                phone.WaitFor("Hours Accrued: 1hrs");

                // Both the clock-in transaction and the session must have arrived before the
                // database is read, or rows still in flight could hold Sent = 0.
                phone.WaitUntil(() => server.Kept("transaction").Count == 1 && server.Kept("session").Count == 1, "the rows to reach the server");
                using (var db = PhoneDatabase(phone))
                {
                    WaitSent(phone, db, "POS_Txn");
                    WaitSent(phone, db, "POS_Sess");
                }
            }
        }

        [Fact]
        public void Location_ShowsTheDevicesFix_AndAClockInSendsTheTrackersTracks()
        {
            // WithOpenSession runs a separate phone through FirstLogin, quits it and hands back
            // its data folder, so this phone starts with the session open.
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url, PhoneDriver.WithOpenSession(server)))
            {
                // The start-of-day sync clears the tracks, so this is a phone restarted mid-day,
                // whose tracker saved the fix at start.
                phone.WaitFor("[Login]");
                phone.Login("1001", "1234");
                // These coordinates are the fix the driver puts in CALRILIO_GPS, so the page shows
                // the device's position.
                phone.WaitFor("Location: 53.8008, -1.5491 |");
                phone.ClockIn("Mary Brown");

                // Any kept track with that latitude and longitude counts; the clock-in is the step
                // that sends the fix the tracker saved.
                phone.WaitUntil(() => server.Kept("tracks").Any(t => (double)t["Lat"] == 53.8008 && (double)t["Lon"] == -1.5491), "a track to reach the server");
                using (var db = PhoneDatabase(phone))
                {
                    WaitSent(phone, db, "POS_Tracking");
                }
            }
        }

        [Fact]
        public void EndOfDay_ShowsTheDay_AndWarnsOfAnOpenCall()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.ClockIn("Mary Brown");
                // END OF DAY summarises the session: one clock-in so far and 0.75 hrs worked for
                // that call.
                phone.Send("tap END OF DAY");
                var screen = phone.WaitFor("[SIGN OUT]");
                Assert.Contains("-- You logged-in: ", screen);
                // Carriage returns are stripped so a label and its value on the next line match
                // whatever line endings the phone prints.
                Assert.Contains("Hours Worked:\n0.75 hrs", screen.Replace("\r", ""));
                Assert.Contains("Clock IN/OUT:\n1", screen.Replace("\r", ""));

                phone.Send("tap SIGN OUT");
                // With a call clocked in but not out, SIGN OUT warns instead of asking whether to
                // sign out.
                phone.WaitFor("You haven't completely Clocked-out all your calls");
                phone.Send("tap OK");
                // After OK the phone stays on End Of Day and no session end is kept, so the
                // session stays open.
                Assert.StartsWith("==== End Of Day ====", phone.WaitFor("[SIGN OUT]"));
                Assert.Empty(server.Kept("sessionEnd"));
            }
        }

        [Fact]
        public void SignOut_EndsTheSession_AndTheNextLoginStartsANewOne()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.SignOut();

                phone.WaitUntil(() => server.Kept("sessionEnd").Count == 1, "the session end to reach the server");
                var first = (string)server.Kept("session").Single()["UID"];
                // The session end points back to its session by UID, so the single session and the
                // single end must carry the same value.
                Assert.Equal(first, (string)server.Kept("sessionEnd").Single()["SessionUID"]);

                // This second login on the same phone needs no retry, since the users were fetched
                // at the first, and it runs the sync again.
                phone.Login("1001", "1234");
                phone.WaitFor("Sync Complete");
                phone.WaitFor("Welcome Ann Smith");
                phone.WaitUntil(() => server.Kept("session").Count == 2, "the new session to reach the server");
                // The new session gets a UID different from the first one's.
                Assert.NotEqual(first, (string)server.Kept("session").Last()["UID"]);

                // The pages of the first session's navigation are shown again.
                phone.SignOut();
                // A second end shows the second session also closes, so each login is paired with
                // one end.
                phone.WaitUntil(() => server.Kept("sessionEnd").Count == 2, "the second session end to reach the server");
            }
        }

        [Fact]
        public void SignOut_ServerDown_StillEndsTheSessionOnThePhone()
        {
            // Kept out of a using block because the test disposes it midway to take the server
            // down.
            var server = PhoneDriver.StartServer();
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                // The session must reach the server before it goes down, so only the session end
                // is left to send.
                phone.WaitUntil(() => server.Kept("session").Count == 1, "the session to reach the server");
                server.Dispose();
                phone.SignOut();

                Assert.Empty(server.Kept("sessionEnd"));
                using (var db = PhoneDatabase(phone))
                {
                    // The phone still saved its session end in POS_SessE, with Sent left at 0
                    // because the upload could not connect.
                    Assert.Equal(0, db.ExecuteScalar<int>("SELECT Sent FROM POS_SessE"));
                }
            }
        }

        [Fact]
        public void ManualSync_ReloadsTheCallsFromTheServer()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.OpenClient("John Green");
                phone.Send("tap DELETE FROM MY LIST");
                phone.WaitFor("Are you sure you want to delete this client call?");
                phone.Send("tap Yes");
                // Waiting for another client's line confirms the list was redrawn after the
                // delete, without the deleted call.
                phone.WaitFor("* Edith White");
                phone.Send("back");

                phone.Send("tap MANUAL SYNC");
                // Each WaitFor reads all output since the tap, so this loop checks that every step
                // appears, not the order they come in.
                foreach (var step in new[] { "Connection to Server Successful", "Device Registered", "Appointments Loaded", "Clients Loaded", "Sync Complete" })
                {
                    phone.WaitFor(step);
                }
                phone.Send("tap CLOCK-IN");
                // The deleted call is listed again, so the sync reloaded the calls from the server
                // and not only the phone's copy.
                phone.WaitFor("* John Green");
            }
        }

        [Fact]
        public void ManualSync_AccountsFail_ShowsTheFailure()
        {
            // Builds a copy of the server's data without its CustomerAccounts table, written to a
            // temp file for a second server.
            var data = JsonNode.Parse(File.ReadAllText(PhoneDriver.ServerData));
            data["tables"].AsObject().Remove("CustomerAccounts");
            var file = Path.GetTempFileName();
            File.WriteAllText(file, data.ToJsonString());
            using (var server = PhoneDriver.StartServer())
            using (var noAccounts = PhoneDriver.StartServer(file))
            using (var phone = new PhoneDriver(noAccounts.Url, PhoneDriver.WithOpenSession(server)))
            {
                phone.WaitFor("[Login]");
                phone.Login("1001", "1234");
                phone.WaitFor("[MANUAL SYNC]");
                phone.Send("tap MANUAL SYNC");
                phone.WaitFor("Clients Loaded");
                // Steps up to Clients Loaded succeed, then the accounts step fails and the page
                // stops short of Sync Complete.
                Assert.DoesNotContain("Sync Complete", phone.WaitFor("Client Accounts Load Filed"));
            }
            File.Delete(file);
        }

        [Fact]
        public void ManualSync_RefusedByTheServer_ClearsNothing()
        {
            using (var server = PhoneDriver.StartServer())
            {
                // The extra setting gives the phone a device serial the server does not know, so
                // the server refuses the sync.
                using (var phone = new PhoneDriver(server.Url, PhoneDriver.WithOpenSession(server), "CALRILIO_DEVICE=DEV-9999"))
                {
                    phone.WaitFor("[Login]");
                    phone.Login("1001", "1234");
                    phone.WaitFor("[MANUAL SYNC]");
                    phone.Send("tap MANUAL SYNC");
                    phone.WaitFor("Unregistered Device");
                    // Taking the server down makes the second sync fail at connecting, the other
                    // failure path.
                    server.Dispose();
                    phone.Send("tap MANUAL SYNC");
                    phone.WaitFor("No Connection to Server");

                    phone.Send("tap CLOCK-IN");
                    phone.WaitFor("* Edith White");
                    phone.Send("look");
                    // After both failures all three calls saved at login are still listed, so
                    // neither failure cleared local data.
                    Assert.Equal(3, PhoneDriver.Count(phone.WaitFor("==== My Clients ===="), "* "));
                }
            }
        }
    }
}
