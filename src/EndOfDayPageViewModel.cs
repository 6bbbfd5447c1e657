/*
 * Shows the end-of-day summary for the current session and signs the user out. The constructor
 * blocks on database tasks to fill the hours and clock-count labels, and it stamps the logout
 * time. EndCommand runs ExecuteEOD. That method warns about unmatched clock events and asks for
 * confirmation. When sessions outnumber session-end rows, it writes a session-end record. It then
 * pushes session-end data through SyncMaster, clears the shared Constants login fields and makes
 * the login page the navigation root. IsBusy stops overlapping runs, and SyncState carries
 * progress text to the view.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace CALRILIO
{
    /// <summary>
    /// The EndOfDay ViewModel Properties and Bindings
    /// </summary>
    public class EndOfDayPageViewModel : BaseViewModel
    {
        private string totalHours = string.Empty;
        private string totalTrans = string.Empty;
        private bool isbusy;
        private ICommand endCommand;


        private string syncstate   = string.Empty;
        private string logouttime = string.Empty;
        /// <summary>
        /// Held per page instance, so each new EndOfDayPageViewModel starts with no warning given.
        /// </summary>
        private int openCallWarnings = 0;

        /// <summary>
        /// Constructor: Estimates and computes accumulaed session data. Loads data into bindable controls
        /// </summary>
        public EndOfDayPageViewModel()
        {
            // The stored sum is divided by 60 to give hours, so it is taken to be in minutes: 150
            // gives "2.5 hrs".
            TotalHours = (App.Database.fetchTransSumBySessUID(Constants.SessionUID).Result / 60).ToString() + " hrs";
            // The constructor cannot await, so .Result waits for the count and the labels are
            // filled before the object is returned.
            TotalTrans = App.Database.CountTransBySessAsync(Constants.SessionUID).Result.ToString();
            // The format gives the abbreviated weekday, a two-digit day, the abbreviated month and
            // a two-digit year, then the time on a 24-hour clock, using the current culture.
            LogoutTime = DateTime.Now.ToString("ddd dd-MMM-yy | HH:mm");
        }

        /// <summary>
        /// Total session labour hours
        /// </summary>
        public string TotalHours
        {
            get
            {
                return totalHours;
            }

            set
            {
                totalHours = value;
                ProcPropertyChanged("TotalHours");
            }
        }

        /// <summary>
        /// Total Session Transactions executed
        /// </summary>
        public string TotalTrans
        {
            get
            {
                return totalTrans;
            }

            set
            {
                totalTrans = value;
                ProcPropertyChanged("TotalTrans");
            }
        }

        /// <summary>
        /// Check if class is busy
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isbusy;
            }

            set
            {
                isbusy = value;
                ProcPropertyChanged("IsBusy");

            }
        }

        /// <summary>
        /// Progress Label Handler
        /// </summary>
        public string SyncState
        {
            get
            {
                return syncstate;
            }

            set
            {
                syncstate = value;
                ProcPropertyChanged("SyncState");
            }
        }

        /// <summary>
        /// Sets logout time
        /// </summary>
        public string LogoutTime
        {
            get
            {
                return logouttime;
            }

            set
            {
                logouttime = value;
                ProcPropertyChanged("LogoutTime");
            }
        }

        /// <summary>
        /// End-Of-Day Data sync handler
        /// </summary>
        public ICommand EndCommand
        {
            get
            {
                // Created on first read and reused afterwards, so every binding gets the same
                // command instance.
                if (endCommand == null)
                {
                    endCommand = new Command(async () => await ExecuteEOD());

                }

                return endCommand;
            }
        }

        /// <summary>
        /// Execute sync based on type: sessions, session end and trans sync
        /// </summary>
        private async Task ExecuteEOD()
        {

            // A tap during a run returns at once, so a double tap cannot write two session-end
            // records.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            SyncState = "Please wait.... ";

            // An odd result counts as an open call. A result of 3 leaves remainder 1 and shows the
            // warning, while 4 leaves 0 and skips it.
            if ((App.Database.TransClockValidation(Constants.SessionUID)).Result % 2 == 1)
            {

                await NavigationService.DisplayMsg(this, "You haven't completely Clocked-out all your calls");
                IsBusy = false;
                SyncState = "";

                // The counter lets the first attempt with an open call stop after the warning; a
                // second press on the same page goes on to the sign-out prompt despite the open
                // call.
                if (openCallWarnings == 0)
                {
                    openCallWarnings++;
                    return;
                }

            }

            // Only a confirmed prompt goes on. Declining falls through to the final reset of
            // SyncState and IsBusy.
            if (await NavigationService.DisplayAlert(this, "Do you want to SIGN-OUT?"))
            {

                int opSESS = await App.Database.CountSessAsync();
                int opSESSE = await App.Database.CountSessEAsync();
                int count;

                // More sessions than session-end rows means the current session has no end record
                // yet, so one is written before syncing. With 5 sessions and 4 ends, one is
                // written; with 5 and 5, only the sync runs.
                if (opSESS > opSESSE)
                {
                    // CurrencyAmount reads the same session sum that feeds TotalHours, fetched
                    // again at sign-out. The record starts with Sent set to 0 and carries the
                    // supervisor chosen at login.
                    POS_SessE transcurr = new POS_SessE()
                    {
                        UID = Constants.getGUID(),
                        SessionUID = Constants.SessionUID,
                        CurrencyID = 1,
                        CurrencyAmount = App.Database.fetchTransSumBySessUID(Constants.SessionUID).Result,
                        CreatedOn = Constants.getDate(),
                        EODSupervisor = Constants.SupervisorSysID,
                        Sent = 0
                    };


                    count = await App.Database.SavePosSessEAsync(transcurr);

                    // When the save reports no rows, nothing is synced and no navigation happens.
                    // The user stays on this page, and the final lines reset the label and busy
                    // flag.
                    if (count > 0)
                    {
                        //1. Send Transaction (Essentially EOD: Sessions,  Clockins, clockouts)
                        var opTrans = await SyncMaster.GetTransDataAsync(Constants.SyncType.sessionEnd);

                        IsBusy = false;

                        SyncState = "End of Day Complete...";
                        // Both outcomes return to the login page, and a failed sync only changes
                        // the label. In this branch resetData runs after SetRoot, while the other
                        // branch resets before navigating.
                        if (opTrans)
                        {
                            NavigationService.SetRoot(new LoginViewModel(), true);
                        }
                        else
                        {
                            SyncState = "No Connection to Server";
                            NavigationService.SetRoot(new LoginViewModel(), true);
                        }
                        resetData();
                    }

                }
                else
                {
                    var opTrans = await SyncMaster.GetTransDataAsync(Constants.SyncType.sessionEnd);

                    if (opTrans)
                    {
                        resetData();

                        NavigationService.SetRoot(new LoginViewModel(), true);

                    }
                    else
                    {
                        SyncState = "No Connection to Server";
                        resetData();
                        NavigationService.SetRoot(new LoginViewModel(), true);
                    }
                }
            }

            // Runs on every path, including after navigation has replaced the page.
            SyncState = "";
            IsBusy = false;
        }

        /// <summary>
        /// Blanks the user and session fields in Constants that LoginViewModel fills at login, so
        /// the next login starts without the previous user's identity or SessionUID.
        /// </summary>
        private void resetData()
        {

            Constants.UserLogin = "";
            Constants.Logindate = "";
            Constants.SessionUID = "";
            Constants.UserBranchCode = "";
            Constants.UserName = "";
            Constants.UserSysID = "";
            Constants.SupervisorSysID = "";


        }

    }
}
