/*
 * Hosts the app's tabs: the constructor loads the XAML, sets the title and adds a login page as a
 * tab from code.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALRILIO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CALRILIOTabbedPage : TabbedPage
    {
        CALRILIOTabPageViewModel ViewModel
        {
            get { return BindingContext as CALRILIOTabPageViewModel; }
            set { BindingContext = value; }
        }


        public CALRILIOTabbedPage()
        {
            InitializeComponent();

            Title = "CALRILIO";

            Children.Add(new LoginPage());
        }
    }
}
