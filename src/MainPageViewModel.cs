/*
 * Backs the main menu page after login. It shows a welcome line, a profile image, session hours
 * and a clock count, pushes pending records to the server, and navigates to the client list, the
 * clock-out list or end of day. getUIData fills the labels, then syncs pending transactions
 * (followed by tracks) and pending sessions through SyncMaster. timerMP loops about once a second
 * until App.MPCancellationToken is cancelled. Each tick runs GetGpsDataCommand on the main thread
 * to refresh Loc from App.IPlaceMark or App.Pos_err. ExecuteGetData is a manual refresh that calls
 * CleanDbManualSync and reloads appointments, clients and client accounts, reporting each step
 * through MyUserInterfaceUpdateEvent as the login page does.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;


namespace CALRILIO
{
    public class MainPageViewModel : BaseViewModel
    {

        private string welcomeMsg   = string.Empty;
        private string totalHours   = string.Empty;
        private string totalTrans  = string.Empty;
        private string syncstate   = string.Empty;
        private ImageSource userimage;
        
        public EventHandler myUserInterfaceUpdateEvent = null;
        /// <summary>
        /// Names the step whose result the handler should report next. It is set together with
        /// link, devReg or data before each invoke.
        /// </summary>
        private Constants.GetDataType eventStatus;

        bool link = false;
        bool devReg = false;
        volatile bool data = false;

        private bool isbusy;
        private ICommand gotoMyClients;
        private ICommand gotoClockOut;
        private ICommand gotoEod;
        private ICommand gotoSchedule;

        private ICommand getData;
        public EventHandler gpsInterfaceUpdateEvent = null;
        private ICommand getgpsData;
        private string loc = string.Empty;

        /// <summary>
        /// Starts at 1 and is increased once per timer tick in timerMP.
        /// </summary>
        int _counter = 1;

        public MainPageViewModel()
        {
        }


        /// <summary>
        /// Must run after login has filled Constants, because the welcome text, image path and
        /// session queries all read them. The pending counts are read with .Result before each sync
        /// is awaited.
        /// </summary>
        public async Task getUIData()
        {

            WelcomeMsg = "Welcome " + Constants.UserName;
            // The image is requested by the user's system ID with a .jpg suffix.
            UserImage = ImageSource.FromUri(new Uri("http://app.carehub.example:9900/Profile/" + Constants.UserSysID + ".jpg"));

            // Uses the same division by 60 as the end-of-day page, with a "Hours Accrued:" prefix
            // and an "hrs " suffix.
            TotalHours = "Hours Accrued: " + (App.Database.fetchTransSumBySessUID(Constants.SessionUID).Result / 60).ToString() + "hrs ";
            TotalTrans = "Clock-in/out: " + App.Database.CountTransBySessAsync(Constants.SessionUID).Result.ToString();

            //sync Trans
            if (App.Database.CountPendingTransAsync().Result >= 1)
            {
                await doSync();
            }

            //Sync Sess
            if (App.Database.CountPendingSessAsync().Result >= 1)
            {
                await doSessSync();
            }
        }

        async Task doSync()
        {
            // Any exception from this call stops doSync before tracks are sent and reaches
            // getUIData's caller.
            await SyncMaster.GetTransDataAsync(Constants.SyncType.transaction);

            // Tracks are sent after the transactions, and errors from that send reach this caller.
            await doTracksSync();
        }

        async Task doTracksSync()
        {
            await SyncMaster.GetTransDataAsync(Constants.SyncType.tracks);
        }


        async Task doSessSync()
        {

            // Sends pending sessions only. It runs after the transaction push in getUIData.
            await SyncMaster.GetTransDataAsync(Constants.SyncType.session);
        }



        public ImageSource UserImage
        {
            get
            {
                return userimage;
            }

            set
            {
                userimage = value;
                ProcPropertyChanged("UserImage");
            }
        }

        public string WelcomeMsg
        {
            get
            {
                return welcomeMsg;
            }

            set
            {
                welcomeMsg = value;
                ProcPropertyChanged("WelcomeMsg");
            }
        }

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

        public string Syncstate
        {
            get
            {
                return syncstate;
            }

            set
            {
                syncstate = value;
                ProcPropertyChanged("Syncstate");
            }
        }

        public string Loc
        {
            get
            {
                return loc;
            }

            set
            {
                loc = value;
                ProcPropertyChanged("Loc");
            }
        }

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

        public ICommand GoToMyClientsCommand
        {
            get
            {
                if (gotoMyClients == null)
                {
                    // Created once on first use and shared by all bindings.
                    gotoMyClients = new Command(async () => await ExecuteGotoClients());

                }

                return gotoMyClients;
            }
        }

        /// <summary>
        /// Location permission is checked only while App.IPos is null. A denial shows a message,
        /// opens the app settings through IFileHelper and stops before the client list opens.
        /// </summary>
        private async Task ExecuteGotoClients()
        {

            //check if Location services are enabled
            if (App.IPos == null)
            {
                if (await CheckAndRequestLocationPermission() != PermissionStatus.Granted)
                {
                    await NavigationService.DisplayMsg(this, "Permission Denied: Click Ok to enable location services as CALRILIO needs to access your location to ensure you are claiming for client calls within the proximity of the client's location.");
                    DependencyService.Get<IFileHelper>().OpenAppSettings();
                    return;
                }
            }


            // The busy check comes after the permission step, so a permission prompt can appear
            // even while a sync is running.
            if (IsBusy)
            {
                return;
            }

            // An odd clock count means the last call is still open, so the client list is not
            // opened. A count of 3 is blocked, while 4 goes on.
            if ((App.Database.TransClockValidation(Constants.SessionUID)).Result % 2 == 1)
            {

                await NavigationService.DisplayMsg(this, "You haven't Clocked out your last Call");
                IsBusy = false;

                return;

            }
            

            //Allocate / Schedule a job (appointmnets) for login staff
            await NavigationService.PushAsync(new ClientListPageViewModel());
        }


        /// <summary>
        /// When the permission is not granted, the request runs on the main thread and is awaited,
        /// so the status returned is the user's answer.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestLocationPermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            if (status != PermissionStatus.Granted)
            {


                // The request is made from the main thread, and status is overwritten inside the
                // lambda before the method returns it.
                await MainThread.InvokeOnMainThreadAsync(async () =>

                {

                    if (status != PermissionStatus.Granted)
                    {
                        status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    }

                });
            }
                return status;
        }
        public ICommand GoToClockOutCommand
        {
            get
            {
                if (gotoClockOut == null)
                {
                    gotoClockOut = new Command(async () => await ExecuteGotoClockout());

                }

                return gotoClockOut;
            }
        }

        /// <summary>
        /// Opens the clock-out list with only the busy check, without the open-call test used for
        /// the client list.
        /// </summary>
        private async Task ExecuteGotoClockout()
        {
            
            if (IsBusy)
            {
                return;
            }

            await NavigationService.PushAsync(new ClockoutListPageViewModel());
        }

        public ICommand GoToEODCommand
        {
            get
            {
                if (gotoEod == null)
                {
                    gotoEod = new Command(async () => await ExecuteGotoEOD());

                }

                return gotoEod;
            }
        }

        private async Task ExecuteGotoEOD()
        {

            if (IsBusy)
            {
                return;
            }

            // A new page model is created on each push, so its open-call warning counter starts
            // again every time.
            await NavigationService.PushAsync(new EndOfDayPageViewModel());

        }

        public ICommand GoToSchedulerCommand
        {
            get
            {
                if (gotoSchedule == null)
                {
                    gotoSchedule = new Command(async () => await ExecuteGotoScheduler());

                }

                return gotoSchedule;
            }
        }

        private async Task ExecuteGotoScheduler()
        {

            if (IsBusy)
            {
                return;
            }

        }

        public ICommand GetDataCommand
        {
            get
            {
                if (getData == null)
                {
                    getData = new Command(async () => await ExecuteGetData());

                }

                return getData;
            }
        }


        /// <summary>
        /// Each call stores a new CancellationTokenSource in App.MPCancellationToken, and the loop
        /// rereads that property, so cancelling the stored source ends the loop.
        /// </summary>
        public async Task timerMP()
        {
            App.MPCancellationToken  = new CancellationTokenSource();
            while (!(App.MPCancellationToken.IsCancellationRequested))
            {
                try
                {
                    App.MPCancellationToken.Token.ThrowIfCancellationRequested();

                    // The continuation runs after the one-second delay whether the delay finished
                    // or was cancelled. It queues a GPS refresh on the main thread only when no
                    // cancellation has been requested.
                    await Task.Delay(1000, App.MPCancellationToken.Token).ContinueWith(async (arg) =>
                    {
                        if (!App.MPCancellationToken.Token.IsCancellationRequested)
                        {
                            App.MPCancellationToken.Token.ThrowIfCancellationRequested();

                            MainThread.BeginInvokeOnMainThread(() => GetGpsDataCommand.Execute(null));
                            _counter += 1;
                        }

                    });
                }
                catch (Exception ex)
                {
                    // Exceptions are kept in App.Pos_err instead of ending the loop.
                    // InterfaceUpdateEvent shows that text whenever no placemark is available.
                    App.Pos_err = "GPS Error: " + ex.Message;
                }

            }
        }
        public ICommand GetGpsDataCommand
        {
            get
            {
                if (getgpsData == null)
                {
                    getgpsData = new Command(async () => await ExecuteGpsRefreshData());

                }

                return getgpsData;
            }
        }
        /// <summary>
        /// Attaches and invokes the handler right away, so a refresh is a synchronous update of the
        /// Loc label.
        /// </summary>
        public async Task ExecuteGpsRefreshData()
        {
            gpsInterfaceUpdateEvent = new EventHandler(InterfaceUpdateEvent);
            gpsInterfaceUpdateEvent.Invoke(null, null);
        }

        /// <summary>
        /// With a placemark, Loc shows its feature name and postal code. Without one, it shows the
        /// latest error text.
        /// </summary>
        public void InterfaceUpdateEvent(object sender, EventArgs e)
            {
            if (App.IPlaceMark != null)
            {
                    Loc = "Location: " + App.IPlaceMark.FeatureName + " | " + App.IPlaceMark.PostalCode;
            }
            else
            {
                
                Loc = App.Pos_err;
            }
        }

        private async Task ExecuteGetData()
        {

            //act
            if (IsBusy)
            {
                return;
            }


            //set busy
            IsBusy = true;

            // Attached before the first invoke below. All step reports go through this handler.
            myUserInterfaceUpdateEvent = new EventHandler(MyUserInterfaceUpdateEvent);

            try {
                eventStatus = Constants.GetDataType.CheckConn;
            string opCheckConn = await SyncMaster.GetConnAsync(Constants.GetDataType.CheckConn);


            // bool.Parse throws on any reply other than "true" or "false". The catch below turns
            // that into the Syncstate message.
            link = bool.Parse(opCheckConn);

            myUserInterfaceUpdateEvent.Invoke(null, null);

            if (link)
            {
                opCheckConn = await SyncMaster.GetConnAsync(Constants.GetDataType.GetDeviceID);
                devReg = bool.Parse(opCheckConn);
                eventStatus = Constants.GetDataType.GetDeviceID;
                myUserInterfaceUpdateEvent.Invoke(null, null);
                if (devReg)
                {

                    // Runs only after the connection and device checks pass, and before any
                    // download.
                    await App.Database.CleanDbManualSync();

                    bool opPass = await SyncMaster.GetDataAsync(Constants.GetDataType.Appointments);

                    eventStatus = Constants.GetDataType.Appointments;
                    // data mirrors opPass so the handler can pick the success or failure text for
                    // this step.
                    data = opPass;

                    myUserInterfaceUpdateEvent.Invoke(null, null);


                    if (opPass)
                    {
                        data = false;

                        opPass = await SyncMaster.GetDataAsync(Constants.GetDataType.Customer);

                        eventStatus = Constants.GetDataType.Customer;
                        this.data = opPass;
                        myUserInterfaceUpdateEvent.Invoke(null, null);


                        if (opPass)
                        {

                            this.data = false;
                            opPass = await SyncMaster.GetDataAsync(Constants.GetDataType.CustomerAccounts);



                            eventStatus = Constants.GetDataType.CustomerAccounts;
                            this.data = opPass;
                            myUserInterfaceUpdateEvent.Invoke(null, null);
                            // This label is set only when the accounts step passed, so a failure
                            // message stays.
                            if (opPass)
                                Syncstate = "Sync Complete";

                        }

                    }
                }
            }
            }catch(Exception ex)
            {
                // Any exception ends the chain, and its message replaces the step text in
                // Syncstate.
                Syncstate = ex.Message;
                IsBusy = false;
            }


            IsBusy = false;

        }


        /// <summary>
        /// Refreshes Loc whenever a placemark exists, then maps the current step to Syncstate text.
        /// For example, Appointments with data false shows "Appointments Load Failed".
        /// ExecuteGetData raises only CheckConn, GetDeviceID, Appointments, Customer and
        /// CustomerAccounts, so the later cases apply only when eventStatus holds those other
        /// values. The default case leaves Syncstate unchanged.
        /// </summary>
        public void MyUserInterfaceUpdateEvent(object sender, EventArgs e)
        {

            if (App.IPlaceMark != null)
            {
                Loc = "Location: " + App.IPlaceMark.FeatureName + " | "+ App.IPlaceMark.PostalCode;
            }

            switch (eventStatus)
            {

                default:
                    break;

                case Constants.GetDataType.CheckConn:

                    Syncstate = link ? "Connection to Server Successful" : "No Connection to Server";
                    break;

                case Constants.GetDataType.GetDeviceID:

                    Syncstate = devReg ? "Device Registered" : "Unregistered Device";
                    break;

                case Constants.GetDataType.Appointments:

                    Syncstate = data ? "Appointments Loaded" : "Appointments Load Failed";

                    break;

                case Constants.GetDataType.Customer:

                    Syncstate = data ? "Clients Loaded" : "Clients Load Failed";

                    break;

                case Constants.GetDataType.CustomerAccounts:

                    Syncstate = data ? "Client Accounts Loaded" : "Client Accounts Load Filed";

                    break;

                case Constants.GetDataType.Branch:

                    Syncstate = data ? "Sync Complete" : "Branch Load Failed";

                    break;

                case Constants.GetDataType.AccTypes:

                    Syncstate = data ? "Care Pkg Types Loaded" : "Care Pkg Types Load Failed";

                    break;

                case Constants.GetDataType.POS_U:

                    Syncstate = data ? "Users Loaded" : "Users Load Failed";

                    break;

                case Constants.GetDataType.POS_UG:

                    Syncstate = data ? "User Groups Loaded" : "User Groups Failed";

                    break;
            }


        }
    }
}
