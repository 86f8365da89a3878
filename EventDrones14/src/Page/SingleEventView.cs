/*
 * Shows one event's details on a page. The constructor stores the event, fills the labels and
 * places a map pin through PopulateField, and wires the share, navigation, PDF and participation
 * buttons. It hides the PDF button or the profile image when their fields are empty strings.
 * Participation and removal each call the subscription connection, swap which of the two buttons
 * is visible, update the event's ImSubscribed flag and then reload the subscriber count.
 * LoadContestants keeps the Wheel showing until that count returns.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Plugin.Share;
using Plugin.Share.Abstractions;

using Xamarin.Forms;
using Xamarin.Forms.Maps;

using EventDrones1._4.Connections;
using EventDrones1._4.Model;

namespace EventDrones1._4.Page
{
    public partial class SingleEventView : ContentPage
    {
        /// <summary>
        /// The button handlers change this event's ImSubscribed flag, and getImg stores the loaded
        /// image in its img field.
        /// </summary>
        Event selectedEvent;

        #region Constructor
        public SingleEventView(Event selectedEvent)
        {
            this.selectedEvent = selectedEvent;

            InitializeComponent();

            // The navigation bar is hidden on every platform except iOS, where the next line turns
            // it back on.
            NavigationPage.SetHasNavigationBar(this, false);
            if (Device.OS == TargetPlatform.iOS)
                NavigationPage.SetHasNavigationBar(this, true);

            // OnPlatform takes the iOS, Android and Windows Phone values in that order, so only
            // Android uses logo.png and the other two use Images/logo1.png.
            this.FindByName<Xamarin.Forms.Image>("Logo").Source = Device.OnPlatform(
                        ImageSource.FromFile("Images/logo1.png"),
                        ImageSource.FromFile("logo.png"),
                        ImageSource.FromFile("Images/logo1.png"));

            opNav.Clicked += (e, m) =>
            {
                OpenNavigator();
            };

            ShareButton.Clicked += (e, m) =>
            {
                ShareEvent();
            };

            // The map type comes from the shared Options setting, not from the event.
            EventViewMap.MapType = Options.mapType;

            PopulateField();

            PdfButton.Clicked += (e, m) =>
            {
                OpenPdf();
            };

            // An empty Pdf string means there is nothing to open, so the button stays hidden.
            if (selectedEvent.Pdf.Equals(""))
            {
                PdfButton.IsVisible = false;
            }

            if (selectedEvent.imageUri.Equals(""))
            {
                ProfileImage.IsVisible = false;
            }
            else
            {
                // The task runs on the UI synchronization context, so getImg can set
                // ProfileImage.Source from that thread.
                new Task(getImg).Start(TaskScheduler.FromCurrentSynchronizationContext());
            }

            ParticipateButton.Clicked += async (object sender, EventArgs args) =>
            {
                EventSubscriptionConnection subscription = new EventSubscriptionConnection();
                // On false, the else branch shows the value of the first ErrorList entry as the
                // alert text.
                bool outcome = await subscription.Subscribe(User.Auth, selectedEvent.EventId);
                if (outcome)
                {
                    await DisplayAlert("Participation successfull!", "You are now registered as a participant to the event!", "OK");
                    // Swapping the two buttons keeps exactly one of them visible, in step with
                    // ImSubscribed.
                    ParticipateButton.IsVisible = false;
                    RemPartButton.IsVisible = true;
                    selectedEvent.ImSubscribed = true;
                }
                else
                {
                    await DisplayAlert("Participation error!", subscription.ErrorList.First().Value, "OK");
                }
                // Runs after either outcome, so the shown count is refreshed even when the request
                // was refused.
                LoadContestants();
            };

            RemPartButton.Clicked += async (object sender, EventArgs args) =>
            {
                EventSubscriptionConnection subscription = new EventSubscriptionConnection();
                bool outcome = await subscription.UnSubscribe(User.Auth, selectedEvent.EventId);
                if (outcome)
                {
                    await DisplayAlert("Participation removal successfull!", "You are no more registered as a participant to the event!", "OK");
                    RemPartButton.IsVisible = false;
                    ParticipateButton.IsVisible = true;
                    selectedEvent.ImSubscribed = false;
                }
                else
                {
                    await DisplayAlert("Participation removal error!", subscription.ErrorList.First().Value, "OK");
                }
                LoadContestants();
            };

            // At start, only the button for the action still open to the user is shown.
            if (selectedEvent.ImSubscribed)
            {
                ParticipateButton.IsVisible = false;
            }
            else
            {
                RemPartButton.IsVisible = false;
            }

            // The count label and SeeButton start hidden, and the Wheel spins until
            // LoadContestants finishes.
            Wheel.IsVisible = true;
            CurrentUsers.IsVisible = false;
            SeeButton.IsVisible = false;
            LoadContestants();
            
        }
        #endregion

        /// <summary>
        /// Fetches the subscriber total into CurrentUsers. If the call fails, the label keeps its
        /// earlier text, but the Wheel is still hidden and the label shown.
        /// </summary>
        public async void LoadContestants()
        {
            EventSubscriptionConnection conn = new EventSubscriptionConnection();
            bool success = await conn.GetSubscribers(User.Auth, selectedEvent.EventId);
            if (success)
            {
                CurrentUsers.Text = conn.totalSubscribers;
            }
            Wheel.IsVisible = false;
            CurrentUsers.IsVisible = true;
        }

        public async void OpenBoard(Object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new EventBoard(selectedEvent));
        }

        /// <summary>
        /// The image source is built only once per event object; later calls reuse
        /// selectedEvent.img.
        /// </summary>
        public async void getImg()
        {
            if (selectedEvent.img == null)
                selectedEvent.img = await ImageFromUri(selectedEvent.imageUri);
            ProfileImage.Source = selectedEvent.img;
        }

        /// <summary>
        /// Wraps the URI string as an image source; a malformed string makes the Uri constructor
        /// throw.
        /// </summary>
        public async Task<ImageSource> ImageFromUri(String uri)
        {
            return ImageSource.FromUri(new Uri(uri));
        }

        public async void OpenPdf()
        {
            // Hands the Pdf address to the platform, which opens it with whatever app handles that
            // kind of URI.
            Device.OpenUri(new Uri(selectedEvent.Pdf));
        }

        public async void ShareEvent()
        {
            string title = "Share Event";
            // An empty ClubName falls back to "Drone", giving "Drone event held in: " followed by
            // the address.
            string message = "Event shared from the GetFPV app for Android.\n" + (selectedEvent.ClubName.Equals("") ? "Drone" : selectedEvent.ClubName) + " event held in: " + selectedEvent.Address;
            await CrossShare.Current.ShareLink("http://link.example/event-app", message, title);
        }

        public async void OpenNavigator()
        {
            // Only Android has a case, so on other platforms this method does nothing.
            switch (Device.OS)
            {
                case TargetPlatform.Android:
                    {
                        // Forces '.' as the decimal separator so that locales using a comma still
                        // produce 45.5 rather than 45,5. The query then joins latitude and
                        // longitude with a space.
                        NumberFormatInfo n = new NumberFormatInfo();
                        n.NumberDecimalSeparator = ".";
                        Device.OpenUri(new Uri("geo:0,0?q=" + selectedEvent.Latitude.ToString(n) + " " + selectedEvent.Longitude.ToString(n)));
                        break;
                    }
            }
        }

        #region Maps
        /// <summary>
        /// Pins the event's coordinates and centres the map on them with a 1 km radius, then fills
        /// the detail labels.
        /// </summary>
        private async void PopulateField()
        {
            Pin pin = new Pin()
            {
                Position = new Position(selectedEvent.Latitude, selectedEvent.Longitude),
                Address = selectedEvent.Address,
                Label = selectedEvent.ClubName
            };

            EventViewMap.Pins.Add(pin);

            EventViewMap.MoveToRegion(MapSpan.FromCenterAndRadius(pin.Position, Distance.FromKilometers(1.0)));

            Address.Text = selectedEvent.Address;
            // Begin and End are written as year-month-day with a 24-hour time.
            Begin.Text = selectedEvent.Begin.ToString("yyyy-MM-dd HH:mm");
            End.Text = selectedEvent.End.ToString("yyyy-MM-dd HH:mm");
            UserLimit.Text = selectedEvent.UserLimit.ToString();
            DroneLimit.Text = selectedEvent.DroneLimit.ToString();
            // Each of these flags treats 0 as unavailable or false and any other value as
            // available or true.
            Power.Text = (selectedEvent.Power == 0) ? "Power station unavailable" : "Power station available";
            Transmitter.Text = (selectedEvent.Transmitter == 0) ? "Transmitter unavailable" : "Transmitter available";
            WeldingPlatform.Text = (selectedEvent.WeldingPlatform == 0) ? "Welding Platform unavailable" : "Welding Platform available";
            EventType.Text = (selectedEvent.Official == 0) ? "Unofficial" : "Official";
            Subscription.Text = (selectedEvent.Subscription == 0) ? "Subscription to an association not required" : "Subscription to an association required";
            ClubName.Text = selectedEvent.ClubName;
            Description.Text = selectedEvent.Description;
        }
        #endregion

        public async void SeeContestants(Object sender, EventArgs args)
        {
        }
    }
}
