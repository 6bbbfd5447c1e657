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
                var screen = phone.WaitFor("==== My Clients ====");

                Assert.Equal(1, PhoneDriver.Count(screen, "* Mary Brown | Daily"));
                Assert.Equal(1, PhoneDriver.Count(screen, "* John Green"));
                Assert.Equal(1, PhoneDriver.Count(screen, "* Edith White"));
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
                var screen = phone.OpenClient("Mary Brown");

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
                phone.WaitFor("[PANIC ALARM]");
                phone.Send("tap CLOCK-IN");
                phone.WaitFor("Are you sure you want to Clock-In?");
                phone.Send("tap Yes");
                phone.WaitFor("Hours Accrued: 0.75hrs");

                phone.WaitUntil(() => server.Kept("transaction").Count == 1, "the clock-in to reach the server");
                var txn = server.Kept("transaction").Single();
                Assert.Equal(1, (int)txn["TransactionTypeID"]);
                Assert.Equal(45, (double)txn["Amount"]);
                Assert.Equal((string)server.Kept("session").Single()["UID"], (string)txn["SessionUID"]);
                Assert.Equal("DEV-0001", (string)txn["DeviceSN"]);
                Assert.Equal("BR01", (string)txn["BranchCode"]);
                Assert.Equal(1001, (int)txn["UserID"]);
                Assert.Equal("101", (string)txn["ClientNo"]);
                Assert.Equal("1", (string)txn["UtClientNo"]);
                Assert.StartsWith("1001/", (string)txn["RefNo"]);
                Assert.Equal(53.8008, (double)txn["GPSx"]);
                Assert.Equal(-1.5491, (double)txn["GPSy"]);

                phone.Send("tap CLOCK-IN");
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
                Assert.Equal(1, PhoneDriver.Count(screen, "* "));

                phone.Send("tap Mary Brown");
                phone.WaitFor("Proceed to Clock-Out?");
                phone.Send("tap No");
                phone.WaitFor("==== Clock Out List ====");
                phone.Send("tap Mary Brown");
                phone.WaitFor("Proceed to Clock-Out?");
                phone.Send("tap Yes");
                phone.WaitFor("Clock-in/out: 2");

                phone.WaitUntil(() => server.Kept("transaction").Count == 2, "the clock-out to reach the server");
                var txn = server.Kept("transaction").Last();
                Assert.Equal(2, (int)txn["TransactionTypeID"]);
                Assert.Equal("1", (string)txn["UtClientNo"]);

                phone.Send("tap CLOCK-IN");
                phone.WaitFor("* John Green");
                phone.Send("look");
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
                phone.WaitFor("==== Client Details ====");
                phone.Send("tap DELETE FROM MY LIST");
                phone.WaitFor("Are you sure you want to delete this client call?");
                phone.Send("tap Yes");
                var screen = phone.WaitFor("* Edith White");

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
                phone.WaitFor("[speaks] Mary Brown Morning call: breakfast and medication");
            }
        }

        [Fact]
        public void PanicAlarm_AsksTheReason_AndGoesOnToTheSms()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.OpenClient("Mary Brown");
                phone.Send("tap PANIC ALARM");
                phone.WaitFor("Are you sure you want to raise a PANIC ALARM for Mary Brown");
                phone.Send("tap Yes");
                phone.WaitFor("[Client Injured] [Client Deceased] [Client Fell] [Cancel]");
                phone.Send("tap Client Fell");
                phone.Send("look");
                phone.WaitFor("==== Client Details ====");

                // The SMS composer is Xamarin.Essentials', which cannot run here: SendSms swallows
                // its failure, so no confirmation shows and the app goes on.
                Assert.DoesNotContain("Panic Alarm Sent", phone.Output);
                Assert.False(phone.HasExited);
            }
        }

        [Fact]
        public void GetDirections_RunsToTheMapWithTheClientsAddress()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.OpenClient("Mary Brown");
                phone.Send("tap GET DIRECTIONS");
                phone.WaitFor("Are you sure you want to Navigate to address?");
                phone.Send("tap Yes");

                // Xamarin.Essentials' Map cannot run here, so the phone stops the app at that call.
                phone.WaitFor("*** The app stopped");
                phone.WaitFor("at Xamarin.Essentials.Map.OpenAsync");
                phone.WaitFor("at CALRILIO.TodoItemPageViewModel.Navigate()");
            }
        }

        [Fact]
        public void AddImage_RunsToTheCameraPermission()
        {
            using (var server = PhoneDriver.StartServer())
            using (var phone = new PhoneDriver(server.Url))
            {
                phone.FirstLogin();
                phone.Send("tap CLOCK-OUT");
                phone.WaitFor("[ADD IMAGE]");
                phone.Send("tap ADD IMAGE");

                // Xamarin.Essentials' Permissions cannot run here, so the phone stops the app there.
                phone.WaitFor("*** The app stopped");
                phone.WaitFor("at CALRILIO.ClockoutListPageViewModel.CheckAndRequestCameraPermission()");
            }
        }
    }
}
