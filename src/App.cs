/*
 * Builds the shared state that the rest of the app reads through static fields. The database path
 * and the device ID both come from the platform's IFileHelper, and GPSController later fills IPos,
 * IPlaceMark and Pos_err.
 */
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CALRILIO
{
    /// <summary>
    /// The application: opens the database, registers each view model with its page and shows
    /// the Login page; the location tracker starts with the app.
    /// </summary>
    public class App : Application
    {
        public static CALRILIODatabase Database;
        public static Location IPos;
        public static Placemark IPlaceMark;
        public static string Pos_err;
        public static CancellationTokenSource MPCancellationToken;
        public static string AppVer;

        GPSController gps;

        public App()
        {
            var fileHelper = DependencyService.Get<IFileHelper>();
            // This constructor needs an IFileHelper registered with DependencyService before App
            // is created, because the database path and device ID both come from it.
            Database = new CALRILIODatabase(fileHelper.GetLocalFilePath("CALRILIO.db3"));
            Constants.DevID = fileHelper.PhoneId();
            AppVer = fileHelper.ApplicationVer();

            // NavigationService can only build the pages paired here. SetRoot below already relies
            // on the Login pair, so registration has to come first.
            SimpleIoC.RegisterPage<LoginViewModel, LoginPage>();
            SimpleIoC.RegisterPage<MainPageViewModel, MainPage>();
            SimpleIoC.RegisterPage<ClientListPageViewModel, ClientListPage>();
            SimpleIoC.RegisterPage<TodoItemPageViewModel, TodoItemPageCS>();
            SimpleIoC.RegisterPage<ClockoutListPageViewModel, ClockoutListPage>();
            SimpleIoC.RegisterPage<EndOfDayPageViewModel, EndOfDayPage>();
            SimpleIoC.RegisterPage<CALRILIOTabPageViewModel, CALRILIOTabbedPage>();

            NavigationService.SetRoot(new LoginViewModel(), true);
        }

        protected override void OnStart()
        {
            gps = new GPSController();
            gps.Start();
        }
    }
}
