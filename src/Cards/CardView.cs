/*
 * Lays out the whole card once, in the constructor, with no bindings, so later edits to the Card
 * never reach the screen.
 */
using Xamarin.Forms;

namespace Cards
{
    /// <summary>
    /// Shows a card: its title, description, date and length, and its status and action lines.
    /// A null card shows nothing.
    /// </summary>
    public class CardView : ContentView
    {
        public CardView(Card card)
        {
            if (card == null)
            {
                // Content stays unset, so the view has nothing to draw.
                return;
            }

            // Alert gives orange and Completed gives green; any other status is silver. The same
            // colour is used for both the frame border and the status message text.
            Color statusColor = card.Status == CardStatus.Alert ? Color.FromHex("FF6A00")
                : card.Status == CardStatus.Completed ? Color.FromHex("33CD5F") : Color.Silver;

            // The date uses the current culture's day and month names with 24-hour time.
            // EndAndExpand pushes the duration label to the right edge.
            var schedule = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label { Text = card.DueDate.ToString("ddd dd-MMM-yy | HH:mm"), TextColor = Color.Gray },
                    new Label { Text = card.DurationInMinutes + " mins", TextColor = Color.Gray, HorizontalOptions = LayoutOptions.EndAndExpand }
                }
            };

            // EndAndExpand on the action image moves it and its label to the right, away from the
            // status icon and message.
            var footer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Image { Source = card.StatusMessageFileSource, HeightRequest = 20 },
                    new Label { Text = card.StatusMessage, TextColor = statusColor },
                    new Image { Source = card.ActionMessageFileSource, HeightRequest = 20, HorizontalOptions = LayoutOptions.EndAndExpand },
                    new Label { Text = card.ActionMessage }
                }
            };

            Content = new Frame
            {
                Padding = 10,
                BorderColor = statusColor,
                Content = new StackLayout
                {
                    Spacing = 5,
                    Children =
                    {
                        new Label { FormattedText = card.Title },
                        new Label { Text = card.Description },
                        schedule,
                        footer
                    }
                }
            };
        }
    }
}
