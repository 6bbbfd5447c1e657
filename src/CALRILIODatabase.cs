using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Forms;

namespace CALRILIO
{
	public class CALRILIODatabase
    {
		readonly SQLiteAsyncConnection database;
		public CALRILIODatabase(string dbPath)
		{
			// Each CreateTableAsync is waited on before the next, so every table exists before the
			// constructor returns; tables already present keep their rows.
			database = new SQLiteAsyncConnection(dbPath);
			//Data Tables Creation
			database.CreateTableAsync<AccType>().Wait();
			database.CreateTableAsync<Appointment>().Wait();
			database.CreateTableAsync<Branch>().Wait();
			database.CreateTableAsync<Customer>().Wait();
			database.CreateTableAsync<CustomerAccount>().Wait();
			database.CreateTableAsync<POS_Sess>().Wait();
			database.CreateTableAsync<POS_SessE>().Wait();
			database.CreateTableAsync<POS_Settings>().Wait();
			database.CreateTableAsync<POS_Tracking>().Wait();
			database.CreateTableAsync<POS_U>().Wait();
			database.CreateTableAsync<POS_UG>().Wait();
            database.CreateTableAsync<POS_Txn>().Wait();
			database.CreateTableAsync<TransactionTypes>().Wait();
			database.CreateTableAsync<Dev>().Wait();
		}

		//Data Table - Drop all records for specified tables(manual sync)
		public Task<bool> CleanDbManualSync()
		{
			// Drop then create empties each table. The pairs run one after another outside a
			// transaction, so if one throws, tables already rebuilt stay empty and false is
			// returned.
			try
			{
				database.DropTableAsync<Appointment>().Wait();
				database.CreateTableAsync<Appointment>().Wait();
				database.DropTableAsync<Customer>().Wait();
				database.CreateTableAsync<Customer>().Wait();
				database.DropTableAsync<CustomerAccount>().Wait();
				database.CreateTableAsync<CustomerAccount>().Wait();
			}catch (Exception)
			{
				return Task.FromResult(false);
			}
			return Task.FromResult(true);
		}

		//Data Table - Drop only user records
		public Task<bool> CleanUserDb()
		{
			// There is no try here, so a failure surfaces from Wait as an exception and the result
			// is true whenever the method returns.
			database.DropTableAsync<POS_U>().Wait();
			database.CreateTableAsync<POS_U>().Wait();
			return Task.FromResult(true);
		}

		//Data Table - Drop all records for specified tables(SOD)
		public Task<bool> CleanSODDb()
		{
			// Empties every table except POS_U and TransactionTypes. As in CleanDbManualSync,
			// tables cleared before an exception stay empty.
			try
			{
				database.DropTableAsync<AccType>().Wait();
				database.CreateTableAsync<AccType>().Wait();
				database.DropTableAsync<Appointment>().Wait();
				database.CreateTableAsync<Appointment>().Wait();
				database.DropTableAsync<Branch>().Wait();
				database.CreateTableAsync<Branch>().Wait();
				database.DropTableAsync<Customer>().Wait();
				database.CreateTableAsync<Customer>().Wait();
				database.DropTableAsync<CustomerAccount>().Wait();
				database.CreateTableAsync<CustomerAccount>().Wait();
				database.DropTableAsync<POS_Settings>().Wait();
				database.CreateTableAsync<POS_Settings>().Wait();
                database.DropTableAsync<POS_Tracking>().Wait();
				database.CreateTableAsync<POS_Tracking>().Wait();
				database.DropTableAsync<Dev>().Wait();
				database.CreateTableAsync<Dev>().Wait();
                database.DropTableAsync<POS_Sess>().Wait();
				database.CreateTableAsync<POS_Sess>().Wait();
				database.DropTableAsync<POS_SessE>().Wait();
				database.CreateTableAsync<POS_SessE>().Wait();
				database.DropTableAsync<POS_Txn>().Wait();
				database.CreateTableAsync<POS_Txn>().Wait();
				database.DropTableAsync<POS_UG>().Wait();
				database.CreateTableAsync<POS_UG>().Wait();
			}catch (Exception)
			{
				return Task.FromResult(false);
			}
			return Task.FromResult(true);
		}

		//Data Table - Fetch Appointments
		public Task<List<Appointment>> GetAppointmentsAsync()
		{
			return database.Table<Appointment>().OrderBy(p => p.StartDate).ToListAsync();
		}

		//Data Table - Fetch Appointments - available for clock in - w/o any transactions
		public Task<List<Appointment>> GetAppointmentsCLOCKINByLogin()
        {
			// Lists appointments that have no POS_Txn row for their UniqueID and whose ResourceIDs
			// comma list holds the user's id. The three LIKE tests match the whole field, a later
			// item and the first item. The appended comma lets the last item match, and a later
			// item must follow a comma and a space. For id 12, "12", "7, 12", "7, 12, 30" and
			// "12,30" match, but "112" does not.
			string strSql = "SELECT * FROM [Appointment] WHERE [UniqueID] NOT IN (SELECT UtClientNo FROM [POS_Txn] ) AND " +
                            "((ResourceIDs Like ?) OR ((ResourceIDs || ',') Like '%_, ' || ? || ',%') OR " +
                            "(ResourceIDs Like ? || ',_%')) ORDER BY StartDate asc";
            return database.QueryAsync<Appointment>(strSql, Constants.UserSysID, Constants.UserSysID, Constants.UserSysID);
        }

        //Data Table - Fetch Appointments - available for clock out - with clocked in transaction
        public Task<List<Appointment>> GetAppointmentsCLOCKOUTByLogin()
        {
            // Keeps only appointments with exactly one POS_Txn row; those with none or with two or
            // more are left out. Resource matching is the same as in
            // GetAppointmentsCLOCKINByLogin.
            string strSql = "SELECT * FROM [Appointment] WHERE [UniqueID] IN (SELECT UtClientNo FROM [POS_Txn] Group by UtClientNo Having COUNT(*)=1 ) AND " +
                            "((ResourceIDs Like ?) OR ((ResourceIDs || ',') Like '%_, ' || ? || ',%') OR " +
                            "(ResourceIDs Like ? || ',_%')) ORDER BY StartDate asc";
            return database.QueryAsync<Appointment>(strSql, Constants.UserSysID, Constants.UserSysID, Constants.UserSysID);
        }

        //Data Table - Fetch Client By sysid
        public Task<Customer> GetClientAsync(int id)
		{
            return database.Table<Customer>().Where(p => p.SYSID == id).FirstOrDefaultAsync();
        }

        //Data Table - Fetch pending Transactions
        public Task<List<POS_Txn>> GetTransAsync()
		{
			// Sent stays 0 until UpdatePhoneDBAsync sets it to 1 after sync.
			return database.Table<POS_Txn>().Where(p => p.Sent == 0).ToListAsync();
		}

		//Data Table - Fetch pending Session Starts
		public Task<List<POS_Sess>> GetSessAsync()
		{
			return database.Table<POS_Sess>().Where(p => p.Sent == 0).ToListAsync();
		}

		//Data Table - Fetch pending Session Ends
		public Task<List<POS_SessE>> GetSessEAsync()
		{
			return database.Table<POS_SessE>().Where(p => p.Sent == 0).ToListAsync();
		}

		//Data Table - Fetch pending Tracking
		public Task<List<POS_Tracking>> GetTrackingAsync()
		{
			return database.Table<POS_Tracking>().Where(p => p.Sent == 0).ToListAsync();
		}

		//Data Table - Fetch GPS Info for indicator
		public Task<POS_Tracking> GetGPSAsync()
        {
			// Returns the newest tracking row by CreatedOn; null when the table is empty.
			return database.Table<POS_Tracking>().OrderByDescending(p => p.CreatedOn).FirstOrDefaultAsync();
		}

		//Data Table - Fetch User By Login & Passcode for login validation
		public Task<POS_U> GetUserAsync(string login, string passcode)
		{
			// Both fields must match exactly; null when no row matches.
			return database.Table<POS_U>().Where(u => u.Login == login && u.Password == passcode).FirstOrDefaultAsync();
		}

		

		public Task<POS_Sess> GetPosSessAsync()
		{
			// Returns the latest session start by CreatedOn; null when there is none.
			return database.Table<POS_Sess>().OrderByDescending(p => p.CreatedOn).FirstOrDefaultAsync();
		}

		//Data Table - Fetch User By SysID
		public Task<POS_U> GetUserSessAsync(string userID)
		{
			return database.Table<POS_U>().Where(u => u.SysID == userID).FirstOrDefaultAsync();
		}

		//Data Table - Device Info Table
		public Task<Dev> GetDeviceAsync()
		{
			// There is no ordering, so with several rows any one may come back; null when the
			// table is empty.
			return database.Table<Dev>().FirstOrDefaultAsync();
		}

		//Data Table - Counting POS Users
		public Task<int> CountUsersAsync()
		{
			return database.Table<POS_U>().CountAsync();
		}

		//Data Table - Counting POS Session Starts
		public Task<int> CountSessAsync()
		{
			return database.Table<POS_Sess>().CountAsync();
		}

		//Data Table - Counting POS Session Ends
		public Task<int> CountSessEAsync()
		{
			return database.Table<POS_SessE>().CountAsync();
		}

		//Data Table - Fetch Sum of Transactions By Sess UID
		public Task<double> fetchTransSumBySessUID(string uid)
		{
			// SUM over no rows is NULL, and COALESCE turns that into 0 so a session without
			// transactions reads as 0.
			string strSql = "SELECT COALESCE(SUM(Amount),0) FROM POS_Txn WHERE [SessionUID] = ?";
			return database.ExecuteScalarAsync<double>(strSql, uid);
		}

		//Data Table - Counts the transaction entries by Session UID
		public Task<int> TransClockValidation(string uid)
        {
			// COUNT(clientNo) skips rows whose clientNo is NULL, so it can be lower than
			// CountTransBySessAsync for the same session.
			string strSql = "SELECT COUNT(clientNo) FROM [POS_Txn] WHERE sessionUID = ?";
			return database.ExecuteScalarAsync<int>(strSql, uid);
		}

		//Data Table - Counting transactions by session
		public Task<int> CountTransBySessAsync(string uid)
		{
			return database.Table<POS_Txn>().Where(s => s.SessionUID == uid).CountAsync();
		}

		//Data Table - Counting POS Session Start(pending) table
		public Task<int> CountPendingSessAsync()
		{
			return database.Table<POS_Sess>().Where(s => s.Sent == 0).CountAsync();
		}

		//Data Table - Counting POS Session End (pending) table
		public Task<int> CountPendingSessEAsync()
		{
			return database.Table<POS_SessE>().Where(s => s.Sent == 0).CountAsync();
		}

		//Data Table - Counting POS Transactions(pending) table
		public Task<int> CountPendingTransAsync()
		{
			return database.Table<POS_Txn>().Where(s => s.Sent == 0).CountAsync();
		}

		//Data Table - Counting POS Tracking(pending) table
		public Task<int> CountPendingTracksAsync()
		{
			return database.Table<POS_Tracking>().Where(s => s.Sent == 0).CountAsync();
		}

		//Data Table - Counting Tracking record 
		public Task<int> CountTrackAsync()
		{
			return database.Table<POS_Tracking>().CountAsync();
		}

		//Data Table - Counting Tranasction Records
		public Task<int> CountTransAsync()
		{
			return database.Table<POS_Txn>().CountAsync();
		}


		//Data Table - Delete appointment when transaction is made
		public Task<int> DeleteAppointmentAsync(Appointment item)
		{
			// Deletes by the item's primary key and returns the number of rows removed.
			return database.DeleteAsync(item);
		}




		//Update Data Table - Mark records as sent after sync
		public Task<int> UpdatePhoneDBAsync(Constants.SyncType type, string uid)
		{
			int data = 0;
			// Each case blocks on Result. data stays 0 for a type not listed or a uid with no row;
			// otherwise it is the number of rows marked.
			switch (type)
			{
				case Constants.SyncType.transaction:
					data = database.ExecuteAsync("UPDATE POS_Txn SET Sent = 1 WHERE [UID] = ?", uid).Result;
					break;
				case Constants.SyncType.session:
					data = database.ExecuteAsync("UPDATE POS_Sess SET Sent = 1 WHERE [UID] = ?", uid).Result;
					break;
				case Constants.SyncType.sessionEnd:
					data = database.ExecuteAsync("UPDATE POS_SessE SET Sent = 1 WHERE [UID] = ?", uid).Result;
					break;
				case Constants.SyncType.tracks:
					data = database.ExecuteAsync("UPDATE POS_Tracking SET Sent = 1 WHERE [UID] = ?", uid).Result;
					break;
				default:
					break;
			}
			return Task.FromResult(data);
		}





		//Data Table - Save Tracks
		public Task<int> SavePosTracksAsync(POS_Tracking item)
		{
			return database.InsertAsync(item);
		}

		//Data Table - Save Transactions
		public Task<int> SavePosTxnAsync(POS_Txn item)
		{
			return database.InsertAsync(item);
		}

		//Data Table - Save Session Start
		public Task<int> SavePosSessAsync(POS_Sess item)
		{
			return database.InsertAsync(item);
		}

		//Data Table - Save Session Ends
		public Task<int> SavePosSessEAsync(POS_SessE item)
		{
			return database.InsertAsync(item);
		}


		








		//Data Table - Save Appointments
		public Task<int> SaveAppointmentsAsync(Appointment item)
		{
			return database.InsertAsync(item);
		}

		//Data Table - Save CustomerAccounts
		public Task<int> SaveCustomerAccountsAsync(CustomerAccount item)
		{
			return database.InsertAsync(item);
		}

		//Data Table - Save Customers
		public Task<int> SaveCustomersAsync(Customer item)
		{
			return database.InsertAsync(item);
		}

		//Data Table - Save Account Types
		public Task<int> SaveAccTypesAsync(AccType item)
		{
			return database.InsertAsync(item);
		}

		//Data Table - Save Branchs
		public Task<int> SaveBranchAsync(Branch item)
		{
			return database.InsertAsync(item);
		}

		//Data Table - Save POS Users
		public Task<int> SavePosUAsync(POS_U item)
		{
			return database.InsertAsync(item);
		}

		//Data Table - Save POS User Groups
		public Task<int> SavePosUGAsync(POS_UG item)
		{
			return database.InsertAsync(item);
		}

		//Data Table - Save Customer Accounts in bulk
		public Task<int> SaveCustomerAccountsAllAsync(List<CustomerAccount> item)
		{
			// All rows go in one transaction, so if any insert fails none are kept. Returns the
			// number inserted.
			return database.InsertAllAsync(item, runInTransaction: true);
		}

		//Data Table - Save Customers in bulk
		public Task<int> SaveCustomersAllAsync(List<Customer> item)
		{
			return database.InsertAllAsync(item, runInTransaction: true);
		}

		//Data Table - Save Account Types in bulk
		public Task<int> SaveAccTypesAsync(List<AccType> item)
		{
			return database.InsertAllAsync(item, runInTransaction: true);
		}

		//Data Table - Save Branchs in bulk
		public Task<int> SaveBranchAsync(List<Branch> item)
		{
			return database.InsertAllAsync(item, runInTransaction: true);
		}

		//Data Table - Save POS Users in bulk
		public Task<int> SavePosUAsync(List<POS_U> item)
		{
			return database.InsertAllAsync(item, runInTransaction: true);
		}

		//Data Table - Save POS User Groups in bulk
		public Task<int> SavePosUGAsync(List<POS_UG> item)
		{
			return database.InsertAllAsync(item, runInTransaction: true);
		}
	}
}
