/*
 * Each test saves a few rows through CALRILIODatabase, calls one query or clean-up, and asserts
 * which rows come back, so the expected ids, counts and sums below state the rules as numbers.
 * Call builds a call assigned through ResourceIDs, and Txn builds a transaction tied to a call by
 * putting its UniqueID in UtClientNo.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace CALRILIO.Tests
{
    /// <summary>
    /// The rules the jobs rest on, on a real database file through CALRILIODatabase.
    /// </summary>
    public class DatabaseRulesTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own empty database
        /// file in a fresh temporary folder.
        /// </summary>
        readonly CALRILIODatabase db = new CALRILIODatabase(Path.Combine(Directory.CreateTempSubdirectory("calrilio-db").FullName, "CALRILIO.db3"));

        static Appointment Call(int id, string resourceIDs)
        {
            return new Appointment { UniqueID = id, Subject = "Call " + id, ResourceIDs = resourceIDs, StartDate = "14/12/2026 09:00:00", CustomField1 = "101" };
        }

        static POS_Txn Txn(string session, int appointment, double amount)
        {
            return new POS_Txn { UID = Constants.getGUID(), SessionUID = session, ClientNo = "101", UtClientNo = appointment.ToString(), Amount = amount };
        }

        [Fact]
        public async Task ClockInAndClockOutLists_HoldTheUsersCallsByTheirClockCount()
        {
            Constants.UserSysID = "7";
            // With user 7, only calls where 7 is a whole entry of ResourceIDs are the user's, with
            // or without a space after the comma. That gives calls 1, 2, 3, 6, 7 and 10, but not
            // 17, 71 or 70 in calls 5, 8 and 9.
            foreach (var call in new[] { Call(1, "7"), Call(2, "3, 7"), Call(3, "7,3"), Call(4, "3"), Call(5, "17"), Call(6, "7"), Call(7, "7"), Call(8, "3, 71"), Call(9, "3, 70, 2"), Call(10, "3, 7, 2") })
            {
                await db.SaveAppointmentsAsync(call);
            }
            // Call 6 gets one transaction and call 7 gets two, one of them for 0. Call 9 gets one
            // too, but call 9 is not the user's.
            await db.SavePosTxnAsync(Txn("S1", 6, 45));
            await db.SavePosTxnAsync(Txn("S1", 7, 30));
            await db.SavePosTxnAsync(Txn("S1", 7, 0));
            await db.SavePosTxnAsync(Txn("S1", 9, 30));

            var clockIn = (await db.GetAppointmentsCLOCKINByLogin()).Select(a => a.UniqueID);
            var clockOut = (await db.GetAppointmentsCLOCKOUTByLogin()).Select(a => a.UniqueID);

            // Clock-in holds the user's calls that have no transaction (1, 2, 3, 10). Clock-out
            // holds only call 6, which has exactly one. Call 7, with two, appears in neither list.
            Assert.Equal(new[] { 1, 2, 3, 10 }, clockIn.OrderBy(id => id));
            Assert.Equal(new[] { 6 }, clockOut);
        }

        [Fact]
        public async Task SessionTotals_CountAndSumOnlyThatSessionsRows()
        {
            await db.SavePosTxnAsync(Txn("S1", 1, 45));
            await db.SavePosTxnAsync(Txn("S1", 1, 0));
            await db.SavePosTxnAsync(Txn("S1", 2, 30));
            await db.SavePosTxnAsync(Txn("S2", 3, 60));

            // All three S1 rows are counted, including the 0 one. The sum 45 + 0 + 30 = 75 leaves
            // out S2's 60, and a session with no rows sums to 0.
            Assert.Equal(3, await db.TransClockValidation("S1"));
            Assert.Equal(75, await db.fetchTransSumBySessUID("S1"));
            Assert.Equal(0, await db.fetchTransSumBySessUID("none"));
        }

        [Fact]
        public async Task UpdatePhoneDB_MarksOnlyThatRowSent_ForEachKind()
        {
            foreach (var uid in new[] { "a", "b" })
            {
                await db.SavePosTxnAsync(new POS_Txn { UID = uid });
                await db.SavePosSessAsync(new POS_Sess { UID = uid });
                await db.SavePosSessEAsync(new POS_SessE { UID = uid });
                await db.SavePosTracksAsync(new POS_Tracking { UID = uid });
            }

            // Every SyncType value must change exactly one row, "a" in its table. Afterwards each
            // Get call returns only "b", so those calls list only rows not yet marked sent.
            foreach (Constants.SyncType type in Enum.GetValues(typeof(Constants.SyncType)))
            {
                Assert.Equal(1, await db.UpdatePhoneDBAsync(type, "a"));
            }

            Assert.Equal("b", (await db.GetTransAsync()).Single().UID);
            Assert.Equal("b", (await db.GetSessAsync()).Single().UID);
            Assert.Equal("b", (await db.GetSessEAsync()).Single().UID);
            Assert.Equal("b", (await db.GetTrackingAsync()).Single().UID);
        }

        [Fact]
        public async Task Cleans_EmptyTheTablesTheyName()
        {
            await db.SaveAppointmentsAsync(Call(1, "7"));
            await db.SaveCustomersAsync(new Customer { SYSID = 101 });
            await db.SaveCustomerAccountsAsync(new CustomerAccount { AccountNo = "101" });
            await db.SavePosSessAsync(new POS_Sess { UID = "s" });
            await db.SavePosSessEAsync(new POS_SessE { UID = "e" });
            await db.SavePosTxnAsync(new POS_Txn { UID = "t" });
            await db.SavePosTracksAsync(new POS_Tracking { UID = "g" });
            await db.SavePosUAsync(new POS_U { SysID = "7" });

            // CleanDbManualSync empties calls and customers but keeps the session and transaction
            // rows. CleanSODDb then empties sessions, session ends, transactions and tracks, yet
            // keeps the user row.
            Assert.True(await db.CleanDbManualSync());
            Assert.Empty(await db.GetAppointmentsAsync());
            Assert.Null(await db.GetClientAsync(101));
            Assert.Equal(1, await db.CountSessAsync());
            Assert.Equal(1, await db.CountTransAsync());

            Assert.True(await db.CleanSODDb());
            Assert.Equal(0, await db.CountSessAsync());
            Assert.Equal(0, await db.CountSessEAsync());
            Assert.Equal(0, await db.CountTransAsync());
            Assert.Equal(0, await db.CountTrackAsync());
            Assert.Equal(1, await db.CountUsersAsync());
        }
    }
}
