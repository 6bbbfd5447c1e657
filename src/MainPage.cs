/*
 * Builds the home screen entirely in code: a profile image, status labels, five command buttons, a
 * logo and two coloured summary strips, stacked vertically inside a scroll view. Every dynamic
 * value and every button action comes from bindings by property name, so the page holds no logic
 * of its own and relies on its BindingContext being a MainPageViewModel that exposes those names.
 * Each time the page appears it starts loading UI data and a timer routine on background tasks.
 * When it disappears it cancels the token kept on App.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
namespace CALRILIO
{
    [DesignTimeVisible(false)]
    public class MainPage : ContentPage
    {
        /// <summary>
        /// Typed view of BindingContext; the as cast yields null rather than throwing when the
        /// context is missing or of another type.
        /// </summary>
        MainPageViewModel ViewModel
        {
            get { return BindingContext as MainPageViewModel; }
            set { BindingContext = value; }
        }

        public MainPage()
        {
            // Removes the navigation bar's back button for this page when it sits in a
            // NavigationPage.
            NavigationPage.SetHasBackButton(this,false);
            Title = "CALRILIO";
            var profImg = new CircleImage
            {
                BorderColor = Color.White,
                BorderThickness = 3,
                HeightRequest = 100,
                WidthRequest = 100,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center
            };
            profImg.SetBinding(Image.SourceProperty, new Binding("UserImage"));

            var indicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.ForestGreen,
                IsVisible = true
            };
            // Both running state and visibility follow IsBusy, so the initial IsVisible = true
            // holds only until the binding applies; while hidden, the spinner takes no space in
            // the stack.
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            indicator.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");

            var welcomelbl = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            welcomelbl.SetBinding(Label.TextProperty, "WelcomeMsg");

            // The fixed text parses Constants.Logindate and formats it as two-digit day,
            // abbreviated month, two-digit year and abbreviated weekday; DateTime.Parse throws
            // FormatException if the stored string is not a recognisable date, which would abort
            // page construction.
            var logindatelbl = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Login: " + DateTime.Parse(Constants.Logindate).ToString("dd-MMM-yy ddd")
            };
            // The binding to Syncstate replaces the login text set above once the binding context
            // supplies a value, so the parsed date shows only until then.
            logindatelbl.SetBinding(Label.TextProperty, "Syncstate");

            var hourslbl = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 11
            };
            hourslbl.SetBinding(Label.TextProperty, "TotalHours");

            var totaltranslbl = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 11
            };
            totaltranslbl.SetBinding(Label.TextProperty, "TotalTrans");


            var statuslbl = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 11
            };
            // Shows the Loc property inside the green status strip built below.
            statuslbl.SetBinding(Label.TextProperty, "Loc");


            // None of the five buttons has a click handler; tapping runs whatever ICommand the
            // named view-model property holds, and a command whose CanExecute is false disables
            // its button.
            var clockIn = new Button
            {
                Text = "CLOCK-IN",
                CornerRadius = 20,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("33CD5F")
            };
            clockIn.SetBinding(Button.CommandProperty, new Binding("GoToMyClientsCommand"));

            var clockOut = new Button
            {
                Text = "CLOCK-OUT",
                CornerRadius = 20,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("387EF5")
            };
            clockOut.SetBinding(Button.CommandProperty, new Binding("GoToClockOutCommand"));

            var eDay = new Button
            {
                Text = "END OF DAY",
                CornerRadius = 20,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("FF6A00")
            };
            eDay.SetBinding(Button.CommandProperty, new Binding("GoToEODCommand"));

            var btnSync = new Button
            {
                Text = "MANUAL SYNC",
                CornerRadius = 20,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("444444")
            };
            btnSync.SetBinding(Button.CommandProperty, new Binding("GetDataCommand"));

            var btnScheduler = new Button
            {
                Text = "WORK SCHEDULE",
                CornerRadius = 20,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("444444")
            };
            btnScheduler.SetBinding(Button.CommandProperty, new Binding("GoToSchedulerCommand"));

            // Logo loaded by file name from the platform's bundled resources and not bound to the
            // view model.
            var shieldImg = new Image()
            {
                Margin = 10,
                Source = ImageSource.FromFile("DCTss.png"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End              
            };

            // Purple strip holding the hours and transaction labels side by side, each centred and
            // expanding so the two split the width.
            StackLayout totals = new StackLayout()
            { 
                Margin = 5,
                BackgroundColor = Color.FromHex("#886AEA"),
                Spacing = 1,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 35,
            
            };
            totals.Children.Add(hourslbl);
            totals.Children.Add(totaltranslbl);
            StackLayout status = new StackLayout()
            {
                Margin = 5,
                BackgroundColor = Color.FromHex("#6FA22E"),
                Spacing = 1,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 35,

            };
            status.Children.Add(statuslbl);

            // Child order is display order from top to bottom: spinner, login or sync line,
            // welcome text, avatar, the five buttons, logo, then the two strips.
            var layout = new StackLayout
            {
                Margin = 15,
                Spacing = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Children = { indicator, logindatelbl, welcomelbl, profImg, clockIn, clockOut, eDay, btnSync, btnScheduler,shieldImg, totals, status }
            };

			// Wrapping the stack in a ScrollView lets the tall column scroll on small screens; any
			// exception here is only written to the console and leaves Content unset.
			try
			{
				ScrollView scrollView = new ScrollView() {Content = layout};

                Content = scrollView;
            }
			catch (Exception ex)
			{
				Console.WriteLine("Error: " + ex.Message);
			}
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
         

            // Both calls are fire-and-forget: Task.Run starts them on the thread pool and
            // OnAppearing returns without waiting, so they run alongside each other and the page's
            // rendering. If ViewModel is null, the exception is raised inside the task and nothing
            // observes it. This runs on every appearance, so returning to the page starts new
            // tasks each time.
            Task.Run(async () => { await ViewModel.getUIData(); });
            Task.Run(async () => { await ViewModel.timerMP(); });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Calls Cancel on the object held in App.MPCancellationToken only when one has been
            // set; the page does not reset or replace it.
            if (App.MPCancellationToken != null)
            {
                App.MPCancellationToken.Cancel();
            }
        }
    }
}
