/*
 * Authenticates a user against the local database, then either resumes an unfinished session or
 * downloads reference data and opens a new one, and finally makes the main page the navigation
 * root. ExecuteDoLogin drives the flow. DoSync fetches data types from SyncMaster in a fixed chain
 * that stops at the first failure. After each step it sets eventStatus and the link, devReg or
 * data flag, then raises myUserInterfaceUpdateEvent, whose handler turns that pair into SyncState
 * text. Session identity is published through static fields on Constants, which the end-of-day
 * page later clears. When no local user matches, the user table is refreshed from the server so a
 * retry can succeed.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CALRILIO
{
    /// <summary>
    /// This is the Login page(first Page), User authentication, data sync and session initialisation all start from here.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        private bool isbusy;
        private string passcodeID;
        private string loginID;
        private ICommand gotoFunction;
        private ICommand doLogin;
        private string syncstate   = string.Empty;


        //events
        public EventHandler myUserInterfaceUpdateEvent = null;

        /// <summary>
        /// Names the step that has just run. The handler reads it together with the flags, so each
        /// step must set both before raising the event.
        /// </summary>
        private Constants.GetDataType eventStatus;


        // helper variables
        bool link = false;
        /// <summary>
        /// devReg holds the device-registration reply, and link holds the connection reply.
        /// </summary>
        bool devReg = false;
        /// <summary>
        /// Reused for every download step, so at each event it holds the result of the step named
        /// by eventStatus.
        /// </summary>
        volatile bool data = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public LoginViewModel()
        {
        }

        /// <summary>
        /// Is busy 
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
        /// Csers's PasscodeID
        /// </summary>
        public string PasscodeID
        {
            get
            {
                return passcodeID;
            }

            set
            {
                passcodeID = value;
                ProcPropertyChanged("PasscodeID");
            }
        }

        /// <summary>
        /// Sers's LoginID
        /// </summary>
        public string LoginID
        {
            get
            {
                return loginID;
            }

            set
            {
                loginID = value;
                ProcPropertyChanged("LoginID");
            }
        }

        /// <summary>
        /// Progress label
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
        /// Function for future use
        /// </summary>
        public ICommand GoToFuncCommand
        {
            get
            {
                if (gotoFunction == null)
                {
                    gotoFunction = new Command(async () => await ExecuteGotoFunc());

                }

                return gotoFunction;
            }
        }

        /// <summary>
        /// Function for furture use
        /// </summary>
        private async Task ExecuteGotoFunc()
        {
        }

        /// <summary>
        /// User Login(user verification) and subsequent data sync starts here
        /// </summary>
        public ICommand DoLogin
        {
            get
            {
                if (doLogin == null)
                {
                    // Created once on first read, so every binding shares the same command.
                    doLogin = new Command(async () => await ExecuteDoLogin());

                }

                return doLogin;
            }
        }

        private async Task ExecuteDoLogin()
        {

            // Cleared before the busy check, so even an ignored tap removes the previous message.
            SyncState = "";

            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            // The handler is attached here, before DoSync runs. DoSync invokes it without a null
            // check, so it relies on this line having run first.
            myUserInterfaceUpdateEvent = new EventHandler(MyUserInterfaceUpdateEvent);
            // Looks up the login and passcode in the local database. Null means no local user
            // matches.
            POS_U user = await App.Database.GetUserAsync(LoginID, PasscodeID);


            //Authenticate in Local Device
            if (user != null) {

                SyncState = "Please wait...";

                var opSESS = await App.Database.CountSessAsync();
                var opSESSE = await App.Database.CountSessEAsync();

                // More sessions than session-end rows means an earlier session was never ended, so
                // it is resumed and no sync runs. With 3 sessions and 2 ends, the session is
                // resumed.
                if (opSESS > opSESSE)
                {
                    var oldSess = await App.Database.GetPosSessAsync();
                    var userold = await App.Database.GetUserSessAsync(oldSess.UserID);


                    // The open session's user, supervisor, date, UID and branch are copied into
                    // Constants. They stay set even when a different user is turned away below.
                    Constants.UserName = userold.FirstName + " " + userold.LastName;
                    Constants.UserSysID = oldSess.UserID;
                    Constants.UserLogin = userold.Login;

                    Constants.SupervisorSysID = oldSess.SupervisorID;
                    Constants.Logindate = oldSess.CreatedOn;

                    Constants.SessionUID = oldSess.UID;
                    Constants.UserBranchCode = oldSess.BranchCode;

                    IsBusy = false;

                    // Only the owner of the open session enters. While the counts stay unbalanced,
                    // any other user gets the message naming that owner.
                    if (user.SysID == userold.SysID)
                    {
                        SyncState = "";
                        PasscodeID = "";

                        NavigationService.SetRoot(new MainPageViewModel(), true);

                    }
                    else
                    {
                        SyncState = "Please login as " + Constants.UserName;
                    }
                }
                else
                {
                    //Clean SOD DB to ensure Shift Hours is effectively calculated
                    await App.Database.CleanSODDb();

                    // A session is created only when every DoSync step succeeds. Otherwise the
                    // user stays here, and the failing step's message remains in SyncState.
                    bool opPass = await DoSync() ;

                    IsBusy = false;


                    if (opPass)
                    {
                        POS_Sess transPOS = new POS_Sess();
                        // Each chained assignment writes the new GUID or branch to both the record
                        // and Constants.
                        transPOS.UID = Constants.SessionUID = Constants.getGUID();
                        transPOS.BranchCode = Constants.UserBranchCode = user.BranchCode;
                        transPOS.CreatedOn = Constants.getDate();
                        transPOS.DeviceSN = Constants.DevID;
                        transPOS.LocationCode = user.BranchCode;

                        // The supervisor is fixed at "1". The end-of-day page copies
                        // Constants.SupervisorSysID into the session-end record.
                        Constants.SupervisorSysID = transPOS.SupervisorID = "1";

                        transPOS.FloatValue = "0.00";
                        transPOS.UserID = user.SysID;
                        transPOS.Sent = 0;

                        Constants.UserName = user.FirstName + " " + user.LastName;
                        Constants.UserLogin = user.Login;
                        Constants.UserSysID = user.SysID;
                        Constants.Logindate = transPOS.CreatedOn;
                        Constants.UserBranchCode = user.BranchCode;

                        //1. Save session details
                        var count = await App.Database.SavePosSessAsync(transPOS);
                        // If the save reports no rows, Constants already hold the new user and
                        // session, but the page does not navigate.
                        if (count > 0)
                        {
                            SyncState = "Please wait...";
                            PasscodeID = "";

                            NavigationService.SetRoot(new MainPageViewModel(), true);

                        }


                    }



                }


                IsBusy = false;
            }else {

                SyncState = "No data for user";

                //1. Clean User Database to ensure valid User profiles are synced; with no connection the
                //   users stay, so they can still log in, and the fetch below reports the failure
                if (!bool.Parse(await SyncMaster.GetConnAsync(Constants.GetDataType.CheckConn)) || await App.Database.CleanUserDb())
                {
                    // Only the user table is downloaded. Its result decides which of the two
                    // messages below remains.
                    bool opPass = await SyncMaster.GetDataAsync(Constants.GetDataType.POS_U);

                    IsBusy = false;

                    // Set even after a successful download, because the entered credentials
                    // matched no user before the refresh, so the user has to try again.
                    SyncState = "Invalid login - Please try again...";

                    if (!opPass)
                    {
                        SyncState = "No Connection to Server! Contact Administrator";
                    }
                }
                else
                {
                    isbusy = false;
                    // Reached only when the server is reachable but CleanUserDb returns false, so
                    // no download is attempted.
                    SyncState = "Invalid User - Retry";
                }
            
            }

            // Final reset, reached on every path through the method.
            IsBusy = false;
        }

        /// <summary>
        /// Checks the connection, then device registration, then downloads Appointments, Customer,
        /// CustomerAccounts, POS_U, POS_UG, AccTypes and Branch in that order. Each step runs only
        /// if the previous one returned true. pass follows the latest step, so it ends true only
        /// when Branch loaded, and it stays false when the connection or registration check fails.
        /// </summary>
        public async Task<bool> DoSync()
        {

            bool pass = false;
            eventStatus = Constants.GetDataType.CheckConn;
            string opCheckConn = await SyncMaster.GetConnAsync(Constants.GetDataType.CheckConn);


            // bool.Parse accepts only "true" or "false" in any letter case, with surrounding
            // whitespace allowed. Any other reply throws.
            link = bool.Parse(opCheckConn);

            // eventStatus is still CheckConn here, so the handler reports the connection result.
            myUserInterfaceUpdateEvent.Invoke(null, null);

            if (!link)
            {
                IsBusy = false;
            }


            if (link)
            {
                opCheckConn = await SyncMaster.GetConnAsync(Constants.GetDataType.GetDeviceID);
                devReg = bool.Parse(opCheckConn);
                // Set after the request but before the event, which is the only order the handler
                // needs.
                eventStatus = Constants.GetDataType.GetDeviceID;
                myUserInterfaceUpdateEvent.Invoke(null, null);


                if (!devReg) {
                    IsBusy = false;
                }


                if (devReg)
                {

                    // pass and data take the same result. data drives the handler message and also
                    // gates the next step.
                    pass = data = await SyncMaster.GetDataAsync(Constants.GetDataType.Appointments);
                    eventStatus = Constants.GetDataType.Appointments;
                    myUserInterfaceUpdateEvent.Invoke(null, null);

                    if (data)
                    {
                        // Cleared before each fetch and then overwritten by that fetch's result on
                        // the next line.
                        this.data = false;
                        pass = data = await SyncMaster.GetDataAsync(Constants.GetDataType.Customer);
                        eventStatus = Constants.GetDataType.Customer;
                        myUserInterfaceUpdateEvent.Invoke(null, null);

                        if (data)
                        {
                            this.data = false;
                            pass = data = await SyncMaster.GetDataAsync(Constants.GetDataType.CustomerAccounts);

                            eventStatus = Constants.GetDataType.CustomerAccounts;
                            myUserInterfaceUpdateEvent.Invoke(null, null);

                            if (data) {

                                this.data = false;
                                // The user table is reloaded here as well, so any user who logs in
                                // later matches server data.
                                pass = data = await SyncMaster.GetDataAsync(Constants.GetDataType.POS_U);

                                eventStatus = Constants.GetDataType.POS_U;
                                myUserInterfaceUpdateEvent.Invoke(null, null);


                                if (data)
                                {
                                    this.data = false;
                                    pass = data = await SyncMaster.GetDataAsync(Constants.GetDataType.POS_UG);

                                    eventStatus = Constants.GetDataType.POS_UG;
                                    myUserInterfaceUpdateEvent.Invoke(null, null);


                                    if (data)
                                    {
                                        this.data = false;
                                        pass = data = await SyncMaster.GetDataAsync(Constants.GetDataType.AccTypes);

                                        eventStatus = Constants.GetDataType.AccTypes;
                                        myUserInterfaceUpdateEvent.Invoke(null, null);



                                        if (data)
                                        {
                                            this.data = false;
                                            pass = data = await SyncMaster.GetDataAsync(Constants.GetDataType.Branch);

                                            eventStatus = Constants.GetDataType.Branch;
                                            myUserInterfaceUpdateEvent.Invoke(null, null);

                                        }
                                    }

                                }

                            }
                        }

                    }
                }
            }
            return pass;
        }


        /// <summary>
        /// Maps the current step and its flag to progress text. For example, Customer with data
        /// false shows "Clients Load Failed". Branch is the last step, so its success reads "Sync
        /// Complete". There is no default case, so an unlisted eventStatus leaves SyncState
        /// unchanged.
        /// </summary>
        public void MyUserInterfaceUpdateEvent(object sender, EventArgs e)
        {
            switch (eventStatus)
            {

                case Constants.GetDataType.CheckConn:

                    SyncState =link? "Connection to Server Successful": "No Connection to Server";
                    break;

                case Constants.GetDataType.GetDeviceID:

                    SyncState = devReg? "Device Registered" : "Unregistered Device";
                    break;

                case Constants.GetDataType.Appointments:
                    SyncState = data? "Appointments Loaded" : "Appointments Load Failed";
                    break;

                case Constants.GetDataType.Customer:

                    SyncState = data ? "Clients Loaded" : "Clients Load Failed";

                    break;

                case Constants.GetDataType.CustomerAccounts:

                    SyncState = data ? "Client Accounts Loaded" : "Client Accounts Load Filed";

                    break;

                case Constants.GetDataType.Branch:

                    SyncState = data ? "Sync Complete" : "Branch Load Failed";

                    break;

                case Constants.GetDataType.AccTypes:

                    SyncState = data ? "Care Pkg Types Loaded" : "Care Pkg Types Load Failed";

                    break;

                case Constants.GetDataType.POS_U:

                    SyncState = data ? "Users Loaded" : "Users Load Failed";

                    break;

                case Constants.GetDataType.POS_UG:

                    SyncState = data ? "User Groups Loaded" : "User Groups Failed";

                    break;
            }
        }

        /// <summary>
        /// Adds nothing to the base behaviour. It only delegates to base.ClearEvents.
        /// </summary>
        public override void ClearEvents()
        {
            base.ClearEvents();
        }


    }
}
