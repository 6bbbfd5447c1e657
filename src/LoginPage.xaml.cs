/*
 * Builds the login form in code as a settings-style table whose cells bind by name to the binding
 * context's LoginID, PasscodeID, DoLogin, IsBusy and SyncState, so the page holds no login logic
 * itself. StartChk separately asks the database whether a session is still open and returns its
 * user's login. When the page disappears, it clears the view model's events and then disposes it.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace CALRILIO
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		/// <summary>
		/// Returns null whenever BindingContext is not a LoginViewModel, which the null-conditional
		/// calls in OnDisappearing allow for.
		/// </summary>
		private LoginViewModel ViewModel
		{
			get
			{
				return BindingContext as LoginViewModel;
			}
			set
			{
				BindingContext = value;
			}
		}

		public LoginPage()
		{
			InitializeComponent();

			Title = "Login";

			TableView table = new TableView
			{
				Intent = TableIntent.Settings,
				HasUnevenRows = true
			};

			var AbsLayout = new AbsoluteLayout();

			var stackLogin = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(10, 10, 10, 10)
			};

			var stackBtn = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Margin = new Thickness(10, 10, 10, 10)
			};

			var stackVerBtn = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
			};

			var stackVerInfo = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
			};

			AbsLayout.Children.Add(table);

			var img = new Image { Source = ImageSource.FromFile("DCTs.png"), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };

			stackLogin.Children.Add(img);

			var setting = new ToolbarItem
			{
				Icon="settings.png"
			};


			var login = new EntryCell { Label = "Login:       ", Placeholder = "Enter Login ID", Keyboard = Keyboard.Numeric };
			// Two-way binding writes typed text back to LoginID; the numeric keyboard only chooses
			// the input keyboard and the bound value stays a string.
			login.SetBinding(EntryCell.TextProperty, "LoginID", BindingMode.TwoWay);


			var passcode = new EntryCell { Label = "Passcode:", Placeholder = "Enter Passcode", Keyboard = Keyboard.Numeric };
			passcode.SetBinding(EntryCell.TextProperty, "PasscodeID", BindingMode.TwoWay);

			var btnLogin = new Button
			{
				Margin = new Thickness(10, 0, 10, 0),
				Text = "Login",
				BackgroundColor = Color.FromHex("387EF5"),
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				CornerRadius = 20
			};
			// The button runs whatever command DoLogin holds and follows that command's CanExecute
			// for its enabled state.
			btnLogin.SetBinding(Button.CommandProperty, "DoLogin");

			stackVerBtn.Children.Add(btnLogin);


			var act=new ActivityIndicator()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Color=Color.ForestGreen,
				IsVisible = false,
			};
			// Binding both running and visibility to IsBusy keeps the spinner hidden and out of
			// the layout whenever IsBusy is false.
			act.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
			act.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");

			stackBtn.Children.Add(act);


			var syncStateLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Text = "" ,
				TextColor = Color.Red,
				FontSize = 10
			};
			stackBtn.Children.Add(syncStateLabel);
			syncStateLabel.SetBinding(Label.TextProperty, "SyncState");




			var versionLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Text = "Ver: " + Device.OnPlatform(App.AppVer, App.AppVer, "v 1.0"),
				TextColor = Color.Silver,
				FontSize = 10
			};
			stackVerInfo.Children.Add(versionLabel);

			// Top padding is 10 on iOS and 0 on the other platforms.
			this.Padding = new Thickness(10, Device.OnPlatform<int>(10, 0, 0), 10, 5);


			table.Root = new TableRoot
			{
				new TableSection("")
				{
					// Cells appear in this order; the button row's height is 50 on iOS and Windows
					// Phone and 90 on Android.
					new ViewCell{View=stackLogin,Height=60},
					login,
					passcode,
					new ViewCell{View=stackBtn,Height= Device.OnPlatform<int>(50,90,50) },
					new ViewCell{View=stackVerBtn,Height=50 },
					new ViewCell{View=stackVerInfo,Height=200 }

				}

			};
		
			Content = table;

		}

		public async Task<string> StartChk()
		{
			// More session rows than session-end rows is taken to mean a session is open, e.g. 5
			// and 4 returns a login while 4 and 4 returns null.
			int sessCount = await App.Database.CountSessAsync();
			int sessEndCount = await App.Database.CountSessEAsync();

			if (sessCount > sessEndCount)
			{
				POS_Sess pss = await App.Database.GetPosSessAsync();
				POS_U usr = await App.Database.GetUserSessAsync(pss.UserID);

				return usr.Login;
			}
			else
			{
				return null;
			}

		}


		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Events are cleared before disposal, and both calls are skipped when no
			// LoginViewModel is bound.
			ViewModel?.ClearEvents();
			ViewModel?.Dispose();
		}
	}
}
