/*
 * Checks what a worker does on a call: listing clients, the client details page, clocking in and
 * out, deleting a call, speaking it, the panic alarm, directions and the clock-out photo. Each
 * test starts a local server and a phone process, logs in through FirstLogin and drives taps,
 * reading back the screens and, where something is uploaded, the records the server kept. Device
 * features are switched by settings passed to the phone, such as CALRILIO_NO_SMS, CALRILIO_PHOTO,
 * CALRILIO_DENY, CALRILIO_ASK and an empty CALRILIO_GPS that overrides the driver's default fix.
 * Lines the phone prints behind markers such as [sms], [map] and [speaks] show the actions it
 * took.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace CALRILIO.Tests
{
    /// <summary>
    /// Clock-in, client details and clock-out, through the phone and the server stand-in, as Ann
    /// (worker 7), whose calls are Mary Brown, John Green and Edith White.
    /// </summary>
    public class VisitTests
    {
        [Fact]
        public void MyClients_ListsEachOfTheWorkersUnclockedCallsOnce()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.Send("tap CLOCK-IN");
                phone.WaitFor("* Edith White");
                phone.Send("look");
                // The look command reprints the page, and the wait after it reads only what
                // followed, so the screen is the whole My Clients list.
                var screen = phone.WaitFor("==== My Clients ====");

                // Count matches lines by prefix, so each client must appear exactly once.
                Assert.Equal(1, PhoneDriver.Count(screen, "* Mary Brown | Daily"));
                Assert.Equal(1, PhoneDriver.Count(screen, "* John Green"));
                Assert.Equal(1, PhoneDriver.Count(screen, "* Edith White"));
                // Three lines starting with "* " in all rules out duplicates and any call beyond
                // these three.
                Assert.Equal(3, PhoneDriver.Count(screen, "* "));
            }
        }

        [Fact]
        public void ClientDetails_ShowsTheClientAndBothCards()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                // OpenClient returns the client details page from its heading to the next blank
                // line, so every line below must be on that page.
                var screen = phone.OpenClient("Mary Brown");

                // Covers the address, ids, contact lines and the call's date, time and length; the
                // 45 minutes match the Amount of its clock-in transaction.
                foreach (var shown in new[] { "==== Client Details ====", "12 High Street", "Headingley", "LS6 1AA",
                    "Client ID: 101 | Daily", "Phone: 0113 496 0101 | KSC: KS-4411", "Frequency: Daily",
                    "NOK: Tom Brown | Tel: 07700 900101", "GP: Dr Patel | Tel: 0113 496 0900", "Mon 14-Dec-26 | 09:00", "45 mins" })
                {
                    Assert.Contains(shown, screen);
                }
            }
        }

        [Fact]
        public void ClockIn_SavesATypeOneTransactionOnYesOnly_AndThenRefusesAnotherClockIn()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.OpenClient("Mary Brown");
                phone.Send("tap CLOCK-IN");
                phone.WaitFor("Are you sure you want to Clock-In?");
                phone.Send("tap No");
                // No leaves the details page as it was and saves nothing, which the single
                // transaction below confirms.
                phone.WaitFor("[PANIC ALARM]");
                phone.Send("tap CLOCK-IN");
                phone.WaitFor("Are you sure you want to Clock-In?");
                phone.Send("tap Yes");
                // Hours go from 0 to 0.75: the call's 45 minutes divided by 60.
                phone.WaitFor("Hours Accrued: 0.75hrs");

                phone.WaitUntil(() => server.Kept("transaction").Count == 1, "the clock-in to reach the server");
                var txn = server.Kept("transaction").Single();
                // Type 1 is the clock-in; the clock-out test checks type 2 for the same call.
                Assert.Equal(1, (int)txn["TransactionTypeID"]);
                Assert.Equal(45, (double)txn["Amount"]);
                // The transaction links to the session opened at login through that session's UID.
                Assert.Equal((string)server.Kept("session").Single()["UID"], (string)txn["SessionUID"]);
                Assert.Equal("DEV-0001", (string)txn["DeviceSN"]);
                Assert.Equal("BR01", (string)txn["BranchCode"]);
                // Here UserID is the number typed as the login, while the session record in the
                // login test carries the stored id 7.
                Assert.Equal(1001, (int)txn["UserID"]);
                Assert.Equal("101", (string)txn["ClientNo"]);
                // The clock-out record carries the same UtClientNo, tying both transactions to one
                // call.
                Assert.Equal("1", (string)txn["UtClientNo"]);
                // Only the prefix of RefNo, the login and a slash, is checked.
                Assert.StartsWith("1001/", (string)txn["RefNo"]);
                // The position is the fix the driver sets in CALRILIO_GPS.
                Assert.Equal(53.8008, (double)txn["GPSx"]);
                Assert.Equal(-1.5491, (double)txn["GPSy"]);

                phone.Send("tap CLOCK-IN");
                // A second clock-in while this call is still open is refused.
                phone.WaitFor("You haven't Clocked out your last Call");
            }
        }

        [Fact]
        public void ClockOut_ListsTheClockedInCall_AndSavesATypeTwoTransactionOnYesOnly()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.ClockIn("Mary Brown");
                phone.Send("tap CLOCK-OUT");
                phone.WaitFor("* Mary Brown");
                phone.Send("type Additional notes...=Ate well");
                var screen = phone.WaitFor("Additional notes... = Ate well");
                // The clock-out list holds only the one clocked-in call, and the notes field keeps
                // the typed text.
                Assert.Equal(1, PhoneDriver.Count(screen, "* "));

                phone.Send("tap Mary Brown");
                phone.WaitFor("Proceed to Clock-Out?");
                phone.Send("tap No");
                // No goes back to the list without saving, which the count of two transactions
                // below confirms.
                phone.WaitFor("==== Clock Out List ====");
                phone.Send("tap Mary Brown");
                phone.WaitFor("Proceed to Clock-Out?");
                phone.Send("tap Yes");
                // The page counts clock-ins and clock-outs together, so one of each reads 2.
                phone.WaitFor("Clock-in/out: 2");

                phone.WaitUntil(() => server.Kept("transaction").Count == 2, "the clock-out to reach the server");
                var txn = server.Kept("transaction").Last();
                Assert.Equal(2, (int)txn["TransactionTypeID"]);
                Assert.Equal("1", (string)txn["UtClientNo"]);

                phone.Send("tap CLOCK-IN");
                phone.WaitFor("* John Green");
                phone.Send("look");
                // Once clocked out, the call drops from My Clients while the other calls stay.
                Assert.DoesNotContain("* Mary Brown", phone.WaitFor("==== My Clients ===="));
            }
        }

        [Fact]
        public void Delete_RemovesTheCallOnYesOnly()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.OpenClient("John Green");
                phone.Send("tap DELETE FROM MY LIST");
                phone.WaitFor("Are you sure you want to delete this client call?");
                phone.Send("tap No");
                // No returns to the details page and keeps the call.
                phone.WaitFor("==== Client Details ====");
                phone.Send("tap DELETE FROM MY LIST");
                phone.WaitFor("Are you sure you want to delete this client call?");
                phone.Send("tap Yes");
                var screen = phone.WaitFor("* Edith White");

                // Yes deletes the call and goes back to My Clients, where the remaining calls are
                // listed.
                Assert.StartsWith("==== My Clients ====", screen);
                Assert.DoesNotContain("John Green", screen);
            }
        }

        [Fact]
        public void Listen_SpeaksTheCall()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.OpenClient("Mary Brown");
                phone.Send("tap LISTEN");
                // LISTEN prints what the device speaks: the client's name followed by the call
                // text.
                phone.WaitFor("[speaks] Mary Brown Morning call: breakfast and medication");
            }
        }

        /// <summary>
        /// On Mary Brown's Client Details, taps PANIC ALARM, Yes and the reason.
        /// </summary>
        static void RaisePanicAlarm(PhoneDriver phone, string reason)
        {
            // Shared by both alarm tests; the caller waits for what follows the chosen reason.
            phone.Send("tap PANIC ALARM");
            phone.WaitFor("Are you sure you want to raise a PANIC ALARM for Mary Brown");
            phone.Send("tap Yes");
            phone.WaitFor("[Client Injured] [Client Deceased] [Client Fell] [Cancel]");
            phone.Send("tap " + reason);
        }

        [Fact]
        public void PanicAlarm_SendsNothingOnCancel_AndOpensTheSmsWithTheReason()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.OpenClient("Mary Brown");
                RaisePanicAlarm(phone, "Cancel");
                // Cancel returns to the details page without sending anything.
                phone.WaitFor("[PANIC ALARM]");
                RaisePanicAlarm(phone, "Client Fell");
                phone.WaitFor("Panic Alarm Message Ready at ");

                // Splitting all output on the marker gives one part more than there are messages,
                // so a length of 2 means exactly one message, from the second alarm.
                var sms = phone.Output.Split("[sms] ");
                Assert.Equal(2, sms.Length);
                // The message names the worker, the client and the time, and the chosen issue
                // follows.
                Assert.StartsWith("to 07700900123: Ann Smith initated a panic alarm at Mary Brown's at ", sms[1]);
                Assert.Contains("Issue: Client Fell", sms[1]);
            }
        }

        [Fact]
        public void PanicAlarm_OnADeviceWithoutSms_SaysItFailed()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url, null, "CALRILIO_NO_SMS=1"))
            {
                phone.FirstLogin();
                phone.OpenClient("Mary Brown");
                RaisePanicAlarm(phone, "Client Fell");
                // With SMS switched off by CALRILIO_NO_SMS, the alarm reports the failure and its
                // reason.
                phone.WaitFor("Panic Alarm Failed: SMS is not supported on this device");
            }
        }

        [Fact]
        public void GetDirections_OpensTheMapToTheClientsAddressOnYesOnly()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.OpenClient("Mary Brown");
                phone.Send("tap GET DIRECTIONS");
                phone.WaitFor("Are you sure you want to Navigate to address?");
                phone.Send("tap No");
                // No keeps the details page and opens no map.
                phone.WaitFor("[PANIC ALARM]");
                phone.Send("tap GET DIRECTIONS");
                phone.WaitFor("Are you sure you want to Navigate to address?");
                phone.Send("tap Yes");
                phone.WaitFor("[map] Transit to 12 High Street, Leeds, LS6 1AA");

                // Skip(1) drops the text before the first marker, so Single proves the map opened
                // once, only after Yes.
                Assert.Single(phone.Output.Split("[map] ").Skip(1));
            }
        }

        [Fact]
        public void AddImage_OffersTheCameraAndTheAlbum_OnADeviceWithNeither()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.Send("tap CLOCK-OUT");
                phone.WaitFor("[ADD IMAGE]");
                phone.Send("tap ADD IMAGE");
                phone.WaitFor("[Camera] [Photo Album] [Remove] [Cancel]");
                phone.Send("tap Camera");
                // With no photo setting the device has neither camera nor album, so picking Camera
                // shows the no-camera message.
                phone.WaitFor(":-( No Camera Available.");
            }
        }

        [Fact]
        public void AddImage_ShowsThePhotoFromTheCameraOrTheAlbum_AndRemoveBringsBackTheIcon()
        {
            var photo = Path.GetTempFileName();
            // Only the file's size matters: the page describes the picture by its byte count.
            File.WriteAllBytes(photo, new byte[1234]);
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url, null, "CALRILIO_PHOTO=" + photo))
            {
                phone.FirstLogin();
                phone.Send("tap CLOCK-OUT");
                phone.WaitFor("(picture: ic_camera.png)");
                // Both sources are tried in turn, and Remove at the end of each pass restores the
                // icon so the next pass starts from the same page.
                foreach (var source in new[] { "Camera", "Photo Album" })
                {
                    phone.Send("tap ADD IMAGE");
                    phone.WaitFor("[Camera] [Photo Album] [Remove] [Cancel]");
                    phone.Send("tap " + source);
                    // The picture line replaces the icon, so the icon name must be gone from the
                    // screen.
                    Assert.DoesNotContain("ic_camera.png", phone.WaitFor("(picture: photo, 1234 bytes)"));
                    phone.Send("tap ADD IMAGE");
                    phone.WaitFor("[Camera] [Photo Album] [Remove] [Cancel]");
                    phone.Send("tap Remove");
                    phone.WaitFor("(picture: ic_camera.png)");
                }
            }
            File.Delete(photo);
        }

        [Fact]
        public void DeniedPermissions_StopClockInAndAddImage_AndOpenTheAppSettings()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url, null, "CALRILIO_DENY=location,camera"))
            {
                phone.FirstLogin();
                // With location denied, the main page shows a GPS error.
                phone.WaitFor("GPS Error: ");
                phone.Send("tap CLOCK-IN");
                phone.WaitFor("Permission Denied: Click Ok to enable location services");
                phone.Send("tap OK");
                // Clock-in stops at the location permission, and OK opens the app settings instead
                // of My Clients.
                phone.WaitFor("[app settings opened]");

                phone.Send("tap CLOCK-OUT");
                phone.WaitFor("[ADD IMAGE]");
                phone.Send("tap ADD IMAGE");
                // The camera permission is checked when ADD IMAGE is tapped, before the source
                // choice is offered.
                phone.WaitFor("Permission Denied: Click Ok and enable camera permissions to proceed");
                phone.Send("tap OK");
                phone.WaitFor("[app settings opened]");
                // My Clients appears nowhere in the output, so the denied clock-in never reached
                // the list.
                Assert.DoesNotContain("My Clients", phone.Output);
            }
        }

        [Fact]
        public void ClockIn_WithoutAFix_AsksForLocation_AndSavesPositionZero()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url, null, "CALRILIO_GPS=", "CALRILIO_ASK=location"))
            {
                phone.FirstLogin();
                phone.ClockIn("Mary Brown");

                phone.WaitUntil(() => server.Kept("transaction").Count == 1, "the clock-in to reach the server");
                // Without a fix the clock-in is still saved, with both coordinates set to 0.
                Assert.Equal(0, (double)server.Kept("transaction").Single()["GPSx"]);
                Assert.Equal(0, (double)server.Kept("transaction").Single()["GPSy"]);
            }
        }
    }
}
