using System.Linq;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Cards;

namespace CALRILIO
{
    /// <summary>
    /// Class that displays details about the schedules. Also includes buttons to clock in/out, navigate, etc.
    /// </summary>
    public class TodoItemPageCS : ContentPage
    {
		#region Global Variables

		/// <summary>
		/// The two cards most recently read from the view model; the empty cards made in the
		/// constructor are replaced in OnAppearing before any card view is built.
		/// </summary>
		Card card;
        Card card2;
        /// <summary>
        /// Holds the card views; it is kept as a field so OnAppearing can empty and refill it
        /// without rebuilding the rest of the page.
        /// </summary>
        StackLayout cardstack;
        //scrollview variable to enable page being scollable
        ScrollView scrollView;

		#endregion


		#region Constructor
		/// <summary>
		/// Typed view of BindingContext; it is null when the context is absent or of another type,
		/// which the ?. calls in the lifecycle methods tolerate.
		/// </summary>
		TodoItemPageViewModel ViewModel
        {
            get { return BindingContext as TodoItemPageViewModel; }
            set { BindingContext = value; }
        }
        public TodoItemPageCS()
        {
            card = new Card();
            card2 = new Card();
            cardstack = new StackLayout { Spacing = 15, Padding = new Thickness(10), VerticalOptions = LayoutOptions.StartAndExpand };
            // Starts empty and is replaced with the real scroll view at the end of the
            // constructor.
            scrollView = new ScrollView { };

            Title = "Client Details";
            var profileImg = new CircleImage
            {
                BorderColor = Color.White,
                BorderThickness = 3,
                HeightRequest = 100,
                WidthRequest = 100,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center
            };
            profileImg.SetBinding(Image.SourceProperty, new Binding("ClientImage"));

            AbsoluteLayout absoluteLayout = new AbsoluteLayout();
            StackLayout headerLayout = new StackLayout { Spacing = 0 };


            ContentView headerContentView = new ContentView { Padding = 10 };
            StackLayout contentLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };
          

            // Proportional bounds (0,0,1,1) with every flag proportional make the header fill the
            // whole absolute layout, from the top-left corner at full width and height.
            AbsoluteLayout.SetLayoutBounds(headerLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(headerLayout, AbsoluteLayoutFlags.All);
            absoluteLayout.Children.Add(headerLayout);

			#region Section at the top with the client's profile showing
			//getting client Image
			headerLayout.Children.Add(headerContentView);
            // Header structure: a horizontal row with the photo on the left and, on the right, a
            // vertical column holding the name above the directions icon and address lines.
            headerContentView.Content = contentLayout;
            AbsoluteLayout profileLayout = new AbsoluteLayout();
            contentLayout.Children.Add(profileLayout);
            profileLayout.Children.Add(profileImg);

            StackLayout clientInfoLayout = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Vertical
            };
            StackLayout profileDetailsStack = new StackLayout { Spacing = 0 };
            ContentView clientDetailsContainer = new ContentView();
            ContentView clientDetails2Container = new ContentView();
            StackLayout clientDetails = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 8
            };
            
            contentLayout.Children.Add(clientInfoLayout);
            clientInfoLayout.Children.Add(clientDetailsContainer);
            clientDetailsContainer.Content = profileDetailsStack;
            clientDetails2Container.Content = clientDetails;
            clientInfoLayout.Children.Add(clientDetails2Container);

            //getting client name
            Label clientName = new Label
            {
                TextColor = Color.Silver,
                FontSize = 23
            };
            // The client name is the selected item's Subject, while the address lines below read a
            // separate SelectedClient object.
            clientName.SetBinding(Label.TextProperty, new Binding("SelectedItem.Subject"));
            profileDetailsStack.Children.Add(clientName);

            //Getting clients address
            Image directionsImg = new Image
            {
                HeightRequest = 20,
                WidthRequest = 20,
                Source = ImageSource.FromFile("directions.png"),
                Aspect = Aspect.AspectFit,
            };
			// Each address line truncates at its tail instead of wrapping, so the three lines stay
			// one row each beside the photo.
			Label address = new Label { LineBreakMode = LineBreakMode.TailTruncation, FontSize = 18 };
			address.SetBinding(Label.TextProperty, new Binding("SelectedClient.Address1"));
			Label town = new Label { LineBreakMode = LineBreakMode.TailTruncation, FontSize = 18 };
			town.SetBinding(Label.TextProperty, new Binding("SelectedClient.Town"));
			Label postCode = new Label { LineBreakMode = LineBreakMode.TailTruncation, FontSize = 18 };
			postCode.SetBinding(Label.TextProperty, new Binding("SelectedClient.PostCode"));

			StackLayout addressLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
               
            };

            // The icon sits to the left of the address stack, which lists street, town and post
            // code from top to bottom.
            clientDetails.Children.Add(directionsImg);
            clientDetails.Children.Add(addressLayout);
            addressLayout.Children.Add(address);
            addressLayout.Children.Add(town);
            addressLayout.Children.Add(postCode);
            #endregion
            //Page Header End

            //Get client descriptoion
            //Header for client description
            Label clientDesc = new Label
			{ TextColor = Color.Silver,
				FontSize = 20,
                Text = "Client Details"
			};
            

			// An editable field bound to SelectedItem.Description; Editor text bindings are
			// two-way by default, so text typed here is written back to the selected item.
			Editor description = new Editor
			{
				BackgroundColor = Color.DodgerBlue,
				TextColor = Color.White,
				HeightRequest = 200,
                IsReadOnly = false,
			};
            description.SetBinding(Editor.TextProperty, new Binding("SelectedItem.Description"));

            //Getting care plan/notes and header
            Label clientNotes = new Label {
				TextColor = Color.Silver,
				FontSize = 20,
                Text = "Care Plan"
			};

            Editor notes = new Editor
            {
                HeightRequest = 50,
                TextColor = Color.Gray,
                BackgroundColor = Color.White
            };
            notes.SetBinding(Editor.TextProperty, new Binding("SelectedItem.Notes"));

            Button doClockIn = new Button
			{
				Text = "CLOCK-IN",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("33CD5F")
			};
			// Like the other buttons, it has no handler of its own and runs the ICommand found at
			// the named view-model property; if that property is missing, Command stays null and
			// tapping does nothing.
			doClockIn.SetBinding (Button.CommandProperty, new Binding ("DoClockin"));

			Button showMap = new Button { 
				Text = "GET DIRECTIONS",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("444444")
			};
			showMap.SetBinding (Button.CommandProperty, new Binding ("DoShowMap"));

			Button speak = new Button { 
				Text = "LISTEN",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("444444")
			};
			speak.SetBinding (Button.CommandProperty, new Binding ("DoSpeak"));

			Button delete = new Button
			{
				Text = "DELETE FROM MY LIST",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("FF6A00")
			};
			delete.SetBinding (Button.CommandProperty, new Binding ("DoDelete"));

			Button panic = new Button
			{
				Text = "PANIC ALARM",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("FF6A00")
			};
			panic.SetBinding (Button.CommandProperty, new Binding ("DoPanic"));

			// Vertical order: header, Client Details heading, card stack, Care Plan heading,
			// description editor, then the directions, clock-in, listen, delete and panic buttons.
			StackLayout layout = new StackLayout {
				Margin = new Thickness (10),
				Padding = new Thickness (5),
				Spacing = 10,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Children = {
					absoluteLayout,
					clientDesc,
                    cardstack,
					clientNotes,
					description,
					showMap,
					doClockIn,
					speak,
					delete,
					panic
				}
			};
            // Replaces the empty scroll view created earlier; Content is not assigned here, so the
            // page stays blank until OnAppearing.
            scrollView = new ScrollView() { Content=layout};
        }
		#endregion

        /// <summary>
        /// Method used to clear borrowed events, and disable borrowed services to save resources
        /// </summary>
		#region Methods
		protected override void OnDisappearing()
        {
            // Detaches events and disposes the view model each time the page leaves view; the view
            // model remains the BindingContext, so a later OnAppearing reads from that same
            // instance unless a new one is assigned.
            base.OnDisappearing();
            ViewModel?.ClearEvents();
            ViewModel?.Dispose();
        }

        /// <summary>
        /// Method that gets called when this page appears; it shows the cards of the TodoItemPageViewModel and sets the page content.
        /// </summary>
		protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reads the two current cards; with no view model both become null and are still
            // passed to CardView.
            card = ViewModel?.CurrCard;
            card2 = ViewModel?.CurrCard2;
            // Clearing first stops repeated appearances from stacking duplicate card views; two
            // new views are built on every appearance.
            cardstack.Children.Clear();
            cardstack.Children.Add(new CardView(card));
            cardstack.Children.Add(new CardView(card2));
            // Content is set here rather than in the constructor, so the page shows only after the
            // card stack has been filled.
            Content = scrollView;
		}
		#endregion
	}
}
