/*
 * Builds a page in code that shows the view model's AppointmentList in a ListView, with one row
 * per item showing its Subject, RecurrenceInfo, Location and StartDate, plus an image converted
 * from RecurrenceInfo. The list's refresh spinner, pull-to-refresh command and selected item are
 * bound to the page's BindingContext, so that object is expected to expose IsBusy, RefreshCommand
 * and SelectedItem. Each time the page appears, a refresh is started, and the bound RefreshCommand
 * reloads the list.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CALRILIO
{
    public partial class ClientListPage : ContentPage
    {
        /// <summary>
        /// Typed view of BindingContext; the "as" cast yields null when the context is set to an
        /// object of any other type.
        /// </summary>
        ClientListPageViewModel ViewModel
        {
            get { return BindingContext as ClientListPageViewModel; }
            set { BindingContext = value; }
        }
        ListView listView;
        /// <summary>
        /// The attribute makes every caller of this constructor get a compiler warning for using an
        /// obsolete member.
        /// </summary>
        [Obsolete]
        public ClientListPage()
        {
            Title = "My Clients";
            // Rows have a fixed height per platform, 90 on iOS, 110 on Android and 50 on WinPhone,
            // and it must leave room for the four stacked labels.
            listView = new ListView
            {
                Margin = new Thickness(15),
                RowHeight = Device.OnPlatform(
                    iOS: 90,
                    Android: 110,
                    WinPhone: 50),
                ItemTemplate = new DataTemplate(() =>
                {
                    // The template runs once per created cell, so every row gets its own labels
                    // and bindings against its item.
                    Label nameLabel = new Label
                    {
                        VerticalTextAlignment = TextAlignment.Start,
                        HorizontalOptions = LayoutOptions.Start,
                    };
                    nameLabel.SetBinding(Label.TextProperty, "Subject");

                    Label locationLabel = new Label
                    {
                        VerticalTextAlignment = TextAlignment.Start,
                        HorizontalOptions = LayoutOptions.Start,
                        TextColor = Color.DarkCyan,
                        FontSize = 12,
                        LineBreakMode = LineBreakMode.TailTruncation
                    };
                    locationLabel.SetBinding(Label.TextProperty, "Location");

                    Label recurrenceLabel = new Label
                    {
                        VerticalTextAlignment = TextAlignment.Start,
                        HorizontalOptions = LayoutOptions.Start,
                        TextColor = Color.ForestGreen,
                        FontSize = 14,
                    };
                    recurrenceLabel.SetBinding(Label.TextProperty, "RecurrenceInfo");

                    Label dateLabel = new Label
                    {
                        VerticalTextAlignment = TextAlignment.Start,
                        HorizontalOptions = LayoutOptions.Start,
                        TextColor = Color.Silver,
                        FontSize = 12,
                    };
                    dateLabel.SetBinding(Label.TextProperty, "StartDate");

                    Image checkedCircleImage = new Image
                    {
                        HorizontalOptions = LayoutOptions.End
                    };
                    // The image source comes from the same RecurrenceInfo value as the green
                    // label, passed through the converter instead of a separate property.
                    checkedCircleImage.SetBinding(Image.SourceProperty, "RecurrenceInfo", converter: new MyByteToImageSourceConverter());

                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Children = {
                                new StackLayout {
                                    Orientation = StackOrientation.Horizontal,
                                    Children = {
                                        new StackLayout {
                                            // The left margin of 10 keeps the text column off the
                                            // list's edge, and FillAndExpand pushes the image to
                                            // the right end of the row.
                                            Margin = new Thickness(10, 0, 0, 0),
                                            Orientation = StackOrientation.Vertical,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            Children = {
                                                nameLabel, recurrenceLabel,locationLabel,dateLabel
                                            }
                                        },checkedCircleImage
                                    }
                                }
                            }
                        }
                    };
                })
            };
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("AppointmentList", BindingMode.Default, source: BindingContext));
            listView.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.Default, source: BindingContext));
            listView.SetBinding(ListView.RefreshCommandProperty, new Binding("RefreshCommand", BindingMode.Default, source: BindingContext));
            // With pull-to-refresh on, a pull gesture sets IsRefreshing and runs the bound
            // RefreshCommand.
            listView.IsPullToRefreshEnabled = true;
            // TwoWay mode writes the tapped row's item back into SelectedItem, and a change to
            // SelectedItem also moves the list's selection.
            listView.SetBinding(ListView.SelectedItemProperty, "SelectedItem", mode: BindingMode.TwoWay);
            Content = listView;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // BeginRefresh shows the spinner and runs the refresh command, so the data reloads on
            // every appearance, not only the first.
            listView.BeginRefresh();
        }
    }
}
