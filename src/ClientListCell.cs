/*
 * Shows one bound item as a horizontal row holding an image, a name label and an info label,
 * inside a container with a light grey background; each element reads its value from the cell's
 * binding context through the property names Subject, RecurrenceInfo and image.
 */
using Xamarin.Forms;

namespace CALRILIO
{
    public class ClientListCell : ViewCell
    {
        public ClientListCell()
        {
            Image image = new Image();
            StackLayout container = new StackLayout();
            StackLayout cview = new StackLayout();
            Label nameLabel = new Label();
            Label infoLabel = new Label();

            // Bind the two labels
            nameLabel.SetBinding(Label.TextProperty, "Subject");
            infoLabel.SetBinding(Label.TextProperty, "RecurrenceInfo");
            image.SetBinding(Image.SourceProperty, "image");
            // Set some style for the container
            container.BackgroundColor = Color.FromHex("#eee");
            cview.Orientation = StackOrientation.Horizontal;
            
            // EndAndExpand gives the info label the row's spare width and pushes its text to the
            // right edge, after the image and the name.
            infoLabel.HorizontalOptions = LayoutOptions.EndAndExpand;

            // Setup the fonts and and colors.
            nameLabel.TextColor = Color.FromHex("#f35e20");
            infoLabel.TextColor = Color.FromHex("503026");

            // Add labels to the container
            cview.Children.Add(image);
            cview.Children.Add(nameLabel);
            cview.Children.Add(infoLabel);
            
            container.Children.Add(cview);
            // Set the View.
            this.View = container;
        }

       
    }


}
