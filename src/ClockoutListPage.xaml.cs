/*
 * Builds a clock-out screen in code. It shows a table with a list of appointments to pick from, a
 * notes editor, a photo preview and an add-image button, all bound by property name to a view
 * model held as the binding context. The list's busy flag, refresh command and items are bound to
 * whatever context exists during construction. OnAppearing then rebinds the items to the current
 * context before starting a refresh. Tapping the photo and pressing the button both run the same
 * take-picture command, and leaving the page hands cleanup to the view model.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace CALRILIO
{
    public partial class ClockoutListPage : ContentPage
    {
        /// <summary>
        /// Typed view of BindingContext: reads give null when the context is not a
        /// ClockoutListPageViewModel, and writes replace the context.
        /// </summary>
        ClockoutListPageViewModel ViewModel
        {
            get { return BindingContext as ClockoutListPageViewModel; }
            set { BindingContext = value; }
        }

        ListView listView;

        [Obsolete]
        public ClockoutListPage()
        {
            InitializeComponent();

            Title = "Clock Out List";

            // Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so rows
            // are 75, 110 or 50 units tall.
            listView = new ListView
            {
                Margin = new Thickness(20),
                RowHeight = Device.OnPlatform<int>(75, 110, 50),
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each row shows the item's Subject, RecurrenceInfo and Location, read from
                    // the item by name and stacked in that order beside a fixed check icon.
                    Label titleLbl = new Label
                    {
                        VerticalTextAlignment = TextAlignment.Start,
                        HorizontalOptions = LayoutOptions.Start,

                    };
                    titleLbl.SetBinding(Label.TextProperty, "Subject");

                    Label addressLbl = new Label
                    {
                        VerticalTextAlignment = TextAlignment.Start,
                        TextColor = Color.AliceBlue,
                        FontSize = 12,
                        HorizontalOptions = LayoutOptions.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,

                    };
                    addressLbl.SetBinding(Label.TextProperty, "Location");

                    Label woLbl = new Label
                    {
                        VerticalTextAlignment = TextAlignment.Start,
                        TextColor = Color.ForestGreen,
                        FontSize = 14,
                        HorizontalOptions = LayoutOptions.Start,

                    };
                    woLbl.SetBinding(Label.TextProperty, "RecurrenceInfo", BindingMode.TwoWay);

                    Image checkIcon = new Image
                    {
                        Source = ImageSource.FromFile("check.png"),
                        HorizontalOptions = LayoutOptions.End,
                    };

                    var stackLayout = new StackLayout();
                    var topLayout = new StackLayout()
                    {
                        Margin = new Thickness(10, 0, 0, 0),
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand

                    };

                    topLayout.Children.Add(titleLbl);
                    topLayout.Children.Add(woLbl);
                    topLayout.Children.Add(addressLbl);

                    // The text column fills and expands across this horizontal row, which pushes
                    // the check icon to the right edge.
                    var bottomLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };

                    bottomLayout.Children.Add(topLayout);
                    bottomLayout.Children.Add(checkIcon);

                    stackLayout.Children.Add(bottomLayout);
                    return new ViewCell
                    {
                        View = stackLayout
                    };
                })
            };


            // These bindings take BindingContext as their explicit source at this moment, so they
            // stay tied to that object and do not follow a context assigned later.
            listView.SetBinding(ListView.IsRefreshingProperty,
                    new Binding("IsBusy",
                    source: BindingContext));

            listView.SetBinding(ListView.RefreshCommandProperty,
                new Binding("RefreshCommand",
                source: BindingContext));

            // With no explicit source, SelectedItem resolves against whatever binding context the
            // list inherits, and the two-way mode writes a chosen row back to it.
            listView.SetBinding(ListView.SelectedItemProperty,
                    "SelectedItem", BindingMode.TwoWay);

            listView.SetBinding(ListView.ItemsSourceProperty,
                new Binding("AppointmentList",
                source: BindingContext));

            var detail = new Editor
            {
                BackgroundColor = Color.DodgerBlue,
                TextColor = Color.White,
                HeightRequest = 150,
                Placeholder = "Additional notes...",
                Keyboard = Keyboard.Text
            };
            // Notes, GoToTakePicCommand and PhotoId are likewise resolved against the inherited
            // binding context rather than a fixed source.
            detail.SetBinding(Editor.TextProperty, "Notes", BindingMode.TwoWay);

            var addImgBtn = new Button
            {
                Text = "ADD IMAGE",
                Margin = new Thickness(10, 5, 10, 5),
                BackgroundColor = Color.FromHex("9f3986"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };

            addImgBtn.SetBinding(Button.CommandProperty,
                    new Binding("GoToTakePicCommand"));



            var imgView = new Image
            {
                HeightRequest = 250,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // PhotoId feeds the image source directly, so its value must convert to an
            // ImageSource, for example a file name string.
            imgView.SetBinding(Image.SourceProperty,
                    "PhotoId", BindingMode.TwoWay);

            // Tapping the preview runs the same command as the add-image button.
            imgView.GestureRecognizers.Add(new TapGestureRecognizer(onTap));


            TableView apptTableView = new TableView
            {
                Intent = TableIntent.Settings,
                HasUnevenRows = true,
                Root = new TableRoot
                {
                    new TableSection("Select Call to Clock-Out ")
                    {
                        new ViewCell
                        {
                            // The whole list sits inside a single table cell whose height is 110,
                            // 120 or 50 depending on platform, in the same iOS, Android, Windows
                            // Phone order.
                            View = listView,
                            Height = Device.OnPlatform<int>(110,120,50)
                        }
                    },

                    new TableSection("Add Comments")
                    {
                        new ViewCell
                        {
                            View = detail,
                            Height = 180
                        }
                    },

                    new TableSection("Add Image")
                    {
                        new ViewCell
                        {
                            View = imgView,
                            Height = 250
                        },

                        new ViewCell
                        {
                            View = addImgBtn,
                            Height = 70
                        }
                    },


                }
            };

            Content = apptTableView;


        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Rebinding here picks up a binding context set after construction, which the earlier
            // source-bound ItemsSource binding would not see.
            listView.SetBinding(ListView.ItemsSourceProperty,
            new Binding("AppointmentList",
            source: BindingContext));

            // BeginRefresh puts the list into its refreshing state and invokes the bound
            // RefreshCommand, so the appointments reload each time the page appears.
            listView.BeginRefresh();
        }

        void onTap(View arg1, object arg2)
        {
            // No parameter is passed, so the command receives null.
            ViewModel.GoToTakePicCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Cleanup runs on every disappearance, and the next OnAppearing rebinds and refreshes
            // the list.
            ViewModel.Cleanup();
        }
    }
}
