/*
 * Builds an end-of-day summary screen in code as a single form-style table whose rows bind by name
 * to a view model held in BindingContext. The rows show the TotalHours and TotalTrans values, a
 * busy spinner with sync status text, the logout time, and a sign-out button wired to the view
 * model's EndCommand. The section header is computed once at construction from
 * Constants.Logindate, while the logout time is stamped each time the page appears. A matching
 * binding context must be set before the page appears, because OnAppearing writes through the
 * ViewModel property.
 */
using System;
using Xamarin.Forms;

namespace CALRILIO
{
    public class EndOfDayPage : ContentPage
    {
        /// <summary>
        /// Typed access to BindingContext; the as-cast yields null when no context is set or it is
        /// of another type.
        /// </summary>
        private EndOfDayPageViewModel ViewModel
        {
            get { return BindingContext as EndOfDayPageViewModel; }
            set { BindingContext = value; }
        }
        public EndOfDayPage()
        {
            Title = "End Of Day";

            // HasUnevenRows lets each ViewCell's own Height take effect, so the rows can differ in
            // height.
            var tableView = new TableView
            {
                Intent = TableIntent.Form,
                HasUnevenRows = true
            };

            var Hoursworked = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(20, 10, 30, 20)
            };

            var trans = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(20, 10, 30, 20)
            };

            var syncing = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10,10,10,10)
            };

	        var Signoff = new StackLayout
	        {
		        Orientation = StackOrientation.Horizontal,
		        Margin = new Thickness(20, 10, 30, 20)
	        };

	        var logout = new StackLayout
	        {
		        Orientation = StackOrientation.Horizontal
	        };

	        // Holds no children; it only fills the final 80-unit row beneath the sign-out button.
	        var signOffSpacer = new StackLayout
	        {
		        Orientation = StackOrientation.Horizontal
	        };

	        var Sign_Off = new Button
	        {
				Margin = new Thickness(10, 0, 10, 0),
		        Text = "SIGN OUT",
				BackgroundColor = Color.FromHex("#EF473A"),
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand
            };

	        // The command is resolved by path from whatever object is the binding context at
	        // runtime, so the button acts only once a context exposing EndCommand is bound.
	        Sign_Off.SetBinding(Button.CommandProperty, new Binding("EndCommand"));

	        logout.Children.Add(Sign_Off);

			Hoursworked.Children.Add(new Label
			{
				VerticalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text = "Hours Worked: ",
				TextColor = Color.ForestGreen,
				VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0)
			});

			var hoursLabel = new Label
			{
				VerticalTextAlignment = TextAlignment.End,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Text = "",
				TextColor = Color.ForestGreen,
				VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0)
			};

			// The empty initial text is replaced by the view model's TotalHours once a context is
			// bound.
			hoursLabel.SetBinding(Label.TextProperty, "TotalHours");

			Hoursworked.Children.Add(hoursLabel);

            trans.Children.Add(new Label
            {
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Clock IN/OUT: ",
                TextColor = Color.ForestGreen,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0)
            });

            var transaction = new Label
            {
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "",
                TextColor = Color.ForestGreen,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };

            transaction.SetBinding(Label.TextProperty, "TotalTrans");

            trans.Children.Add(transaction);

            var loading = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.ForestGreen,
                IsVisible = false
            };
            // Both running state and visibility follow IsBusy, so the spinner shows only while
            // work is in progress; the initial IsVisible of false covers the time before a context
            // exists.
            loading.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            loading.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");

            syncing.Children.Add(loading);

            var getstatus = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "",
                FontSize = 10,
                TextColor = Color.Red
            };

            getstatus.SetBinding(Label.TextProperty, "SyncState");

            syncing.Children.Add(getstatus);

            var logoutLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Logout Time: ",
                FontSize = 14
            };

            // The bound LogoutTime value replaces the "Logout Time: " placeholder text as soon as
            // a context supplies it.
            logoutLabel.SetBinding(Label.TextProperty, "LogoutTime");
            Signoff.Children.Add(logoutLabel);

	        // DateTime.Parse runs here in the constructor, so a null or unparseable
	        // Constants.Logindate throws and the page cannot be built; a valid value renders as
	        // weekday, day, month, two-digit year, then 24-hour time.
	        tableView.Root = new TableRoot
	        {
		        new TableSection("You logged-in: " + DateTime.Parse(Constants.Logindate).ToString(("ddd dd-MMM-yy | HH:mm")))
		        {
			        // Rows appear in this order; the sync row uses Device.OnPlatform, whose
			        // arguments are iOS, Android and Windows Phone, so it is 90 high on Android
			        // and 50 elsewhere.
			        new ViewCell
			        {
				        View = Hoursworked,
                        Height = 50
                    },

			        new ViewCell
			        {
				        View = trans,
                        Height = 50
                    },

                    new ViewCell
                    {
                        View = syncing,
                        Height = Device.OnPlatform(50, 90, 50)
                    },

			        new ViewCell
			        {
				        View = Signoff,
                        Height = 50
                    },

			        new ViewCell
			        {
				        View = logout,
						Height = 50
					} ,

                    new ViewCell
                    {
                        View = signOffSpacer,
                        Height = 80
                    }
                }

	        };

            Content = tableView;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning to the page refreshes the stamp; with no
            // matching view model bound, ViewModel is null and this line throws
            // NullReferenceException.
            ViewModel.LogoutTime = DateTime.Now.ToString("ddd dd-MMM-yy | HH:mm");
        }
    }
}
