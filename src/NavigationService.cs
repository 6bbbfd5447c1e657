using System.Threading.Tasks;
using Xamarin.Forms;

namespace CALRILIO
{
    /// <summary>
    /// Alerts and page navigation for the view models, on the application's main page.
    /// </summary>
    public static class NavigationService
    {
        const string AlertTitle = "CALRILIO";

        static Page RootPage
        {
            get { return Application.Current.MainPage; }
        }

        /// <summary>
        /// Asks a Yes/No question; true for Yes.
        /// </summary>
        public static Task<bool> DisplayAlert(BaseViewModel model, string message)
        {
            return RootPage.DisplayAlert(AlertTitle, message, "Yes", "No");
        }

        public static Task DisplayMsg(BaseViewModel model, string message)
        {
            return RootPage.DisplayAlert(AlertTitle, message, "OK");
        }

        /// <summary>
        /// Returns the button picked, or "Cancel".
        /// </summary>
        public static Task<string> DisplayActionSheet(BaseViewModel model, string title, params string[] buttons)
        {
            return RootPage.DisplayActionSheet(title, "Cancel", null, buttons);
        }

        /// <summary>
        /// Shows a new page of the type registered for the model, bound to it: a page left on the
        /// stack of a root that SetRoot replaced still has that root as its parent.
        /// </summary>
        public static Task PushAsync(BaseViewModel model)
        {
            return RootPage.Navigation.PushAsync(SimpleIoC.GetPage(model, false));
        }

        public static Task PopAsync()
        {
            return RootPage.Navigation.PopAsync();
        }

        public static void PopToRoot()
        {
            RootPage.Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Makes the model's page the new root, inside a NavigationPage when asked.
        /// </summary>
        public static void SetRoot(BaseViewModel model, bool withNavigation)
        {
            var page = SimpleIoC.GetPage(model);
            Application.Current.MainPage = withNavigation ? new NavigationPage(page) : page;
        }
    }
}
