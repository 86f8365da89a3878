/*
 * Shows the message board of one event, with a map pin at the event's location, buttons to join or
 * leave it, and a list of messages that refreshes itself. The constructor wires all handlers and
 * starts the first load through the list's own refresh mechanism: BeginRefresh raises Refreshing,
 * which runs LoadMessages on the shared BoardConnection and then ends the refresh.
 * BackgroundRefreshing starts that same refresh every 8 seconds while keepRefreshing is true. The
 * page clears this flag on Disappearing and sets it again on Appearing. The event's ImSubscribed
 * flag decides, through CheckPart, whether the editor and send button or the participate button
 * are shown.
 */
using EventDrones1._4.Connections;
using EventDrones1._4.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace EventDrones1._4.Page
{
    public partial class EventBoard:ContentPage
    {
        /// <summary>
        /// Instance to BoardConnections
        /// </summary>
		BoardConnection connection = new BoardConnection();
        /// <summary>
        /// Instance to the event selected by the user
        /// </summary>
        Event selectedEvent;
        Task t;
        /// <summary>
        /// Use for syncing itself with the thread
        /// </summary>
        bool keepRefreshing = true;

        /// <summary>
        /// Constructs an instance of board given an event
        /// </summary>
        /// <param name="selectedEvent">the gien event</param>
		public EventBoard( Event selectedEvent)
        {
            InitializeComponent();
            BoardBar.isBoard = true;
            BoardBar.Text = selectedEvent.ClubName;
            this.selectedEvent = selectedEvent;
            NavigationPage.SetHasNavigationBar(this, false);
            MessageEditor.TextChanged += EditorTextChanged;

            // The map type comes from the static Options setting. The view is then centred on the
            // event's pin with a 2 km radius.
            EventViewMap.MapType = Options.mapType;
            Pin pin = new Pin();
            pin.Position = new Position(selectedEvent.Latitude, selectedEvent.Longitude);
            pin.Address = selectedEvent.Address;
            pin.Label = selectedEvent.ClubName;
            EventViewMap.Pins.Add(pin);
            EventViewMap.MoveToRegion(MapSpan.FromCenterAndRadius(pin.Position, Distance.FromKilometers(2)));
            // Sets the first visibility of the editor and buttons from ImSubscribed before any
            // handler can change it.
            CheckPart();
            // The handler is attached before BeginRefresh below. Without it, that first refresh
            // would load no messages and would never be ended.
            BoardMessages.Refreshing += Refreshing;
            // Clears the selection straight away, so a tapped message does not stay highlighted.
            BoardMessages.ItemSelected += (sender, args) => { ((ListView)sender).SelectedItem = null; };


            BoardMessages.BeginRefresh();

            // Stops the 8-second loop once its current delay ends. Appearing turns it on again and
            // starts a new loop.
            Disappearing += (sender, args) => { keepRefreshing = false; };
            Appearing += (sender, args) => { keepRefreshing = true; BackgroundRefreshing(); };

            //Participate Button
            ParticipateButton.Clicked += async (sender, args) =>
            {
                EventSubscriptionConnection connection = new EventSubscriptionConnection();
                if (await connection.Subscribe(User.Auth, selectedEvent.EventId))
                {
                    await DisplayAlert("Participation successfull!", "You are now registered as a participant to the event!", "OK");
                    ParticipateButton.IsVisible = false;
                    RemPartButton.IsVisible = true;
                    // Updates the shared event object, so that CheckPart below and the Info pages
                    // see the new participation state.
                    selectedEvent.ImSubscribed = true;
                }
                else
                {
                    // Shows the message of the first entry in the connection's error list.
                    await DisplayAlert("Participation error!", connection.ErrorList.First().Value, "OK");
                }
                // Brings the editor and the buttons back in line with ImSubscribed. This also
                // resets the editor text.
                CheckPart();
            };
            //Remove participate Button
            RemPartButton.Clicked += async (sender, args) =>
            {
                EventSubscriptionConnection connection = new EventSubscriptionConnection();
                if (await connection.UnSubscribe(User.Auth, selectedEvent.EventId))
                {
                    await DisplayAlert("Participation removal successfull!", "You are no more registered as a participant to the event!", "OK");
                    RemPartButton.IsVisible = false;
                    ParticipateButton.IsVisible = true;
                    selectedEvent.ImSubscribed = false;
                }
                else
                {
                    await DisplayAlert("Participation removal error!", connection.ErrorList.First().Value, "OK");
                }
                CheckPart();
            };


            //Opens the maps app to show you the path towards the event
            opNav.Clicked += (e, m) =>
            {
                OpenNavigator();
            };

            //Shares the event link towards other apps
            ShareButton.Clicked += (e, m) =>
            {
                ShareEvent();
            };

            InfoButton.Clicked += Info;
            BackgroundRefreshing();
        }

        /// <summary>
        /// Determines which part of the board must be visuale to the user
        /// </summary>
        public void CheckPart()
        {
            // A user who does not take part gets a disabled editor that shows a hint instead of a
            // message, and only the participate button. A user who takes part gets an empty,
            // enabled editor, the send button and the leave button.
            if (!selectedEvent.ImSubscribed)
            {
                MessageEditor.IsEnabled = false;
                MessageEditor.Text = "You must participate\nto the event to write\ninto the board!";
                MessageEditor.IsVisible = false;
                MessageEditor.IsVisible = true;
                SendButton.IsVisible = false;
                RemPartButton.IsVisible = false;
                ParticipateButton.IsVisible = true;
            }
            else
            {
                MessageEditor.IsEnabled = true;
                MessageEditor.Text = "";
                MessageEditor.IsVisible = false;
                MessageEditor.IsVisible = true;
                SendButton.IsVisible = true;
                RemPartButton.IsVisible = true;
                ParticipateButton.IsVisible = false;
            }
        }


        /// <summary>
        /// Redirects the user to the SingleEvent page
        /// </summary>
        public async void Info(Object sender, EventArgs args)
        {
            // An Official value of 0 opens the non-premium detail page. Any other value opens the
            // full one.
            if (selectedEvent.Official == 0)
            {
                await this.Navigation.PushAsync(new SingleEventViewNonPremium(selectedEvent));
            }
            else
            {
                await this.Navigation.PushAsync(new SingleEventView(selectedEvent));
            }
        }

        /// <summary>
        /// Updated the messageslit in background with the new messages
        /// </summary>
        public async void BackgroundRefreshing()
        {
            while (keepRefreshing)
            {
                // The delay comes before the check, so a refresh starts 8 seconds after the loop
                // begins. A refresh is skipped if one is already running.
                await Task.Delay(8000);
                if (!BoardMessages.IsRefreshing)
                {
                    BoardMessages.BeginRefresh();
                }
            }
        }


        /// <summary>
        /// Shre the link of the event in a webpage
        /// </summary>
        public async void ShareEvent()
        {
            string title = "Share Event";
            string message = "Event shared from the GetFPV app for Android.\n" +
                             (selectedEvent.ClubName.Equals("") ? "Drone" : selectedEvent.ClubName) + " event held in: " + selectedEvent.Address;
            // Hands a fixed link, the message and the title to the platform's share sheet.
            await Plugin.Share.CrossShare.Current.ShareLink("http://goo.gl/CRbB3t", message, title);
        }


        /// <summary>
        /// Opens the navigator to show you the route 
        /// </summary>
        public async void OpenNavigator()
        {
            // Only Android opens anything. The iOS and Windows cases do nothing.
            switch (Device.OS)
            {
                case TargetPlatform.Android:
                    // The decimal separator is set to "." so the coordinates always use a dot. For
                    // example, latitude 45.5 and longitude 9.2 give "geo:0,0?q=45.5 9.2".
                    System.Globalization.NumberFormatInfo numberFormatInfo = new System.Globalization.NumberFormatInfo();
                    numberFormatInfo.NumberDecimalSeparator = ".";
                    Device.OpenUri(new Uri("geo:0,0?q=" + selectedEvent.Latitude.ToString(numberFormatInfo) + " " +
                    selectedEvent.Longitude.ToString(numberFormatInfo)));
                    break;
                case TargetPlatform.iOS:
                    break;
                case TargetPlatform.Windows:
                    break;
            }
        }

        /// <summary>
        /// Reacts when the text into the editor is changed
        /// </summary>
        public async void EditorTextChanged(Object sender, TextChangedEventArgs args)
        {
            // Cuts the text down to its first 500 characters, so 512 characters become 500.
            // Setting Text raises this handler again, but the length is then 500 and nothing more
            // is cut.
            if (args.NewTextValue.Length > 500)
            {
                MessageEditor.Text = args.NewTextValue.Remove(500);
            }
        }

        /// <summary>
        /// Reacts when the button sent is clicked
        /// </summary>
        public async void SendMessage(Object sender, EventArgs args)
        {
            // On failure, the first error's key is used as the alert title and its value as the
            // message. The typed text is kept. It is cleared only after a successful send.
            if (!await connection.SendMessage(User.Auth, selectedEvent.EventId, MessageEditor.Text))
            {
                await DisplayAlert(connection.ErrorList.First().Key, connection.ErrorList.First().Value, "Ok");
            }
            else
                MessageEditor.Text = "";
        }


        /// <summary>
        /// Updated the messagesList and the lbel, if the messages are not yet read
        /// </summary>
        public async Task<bool> LoadMessages()
        {

            // On failure, the alert is shown and false is returned. The list keeps its old items.
            if (!await connection.LoadMessages(User.Auth, selectedEvent.EventId))
            {
                await DisplayAlert(connection.ErrorList.First().Key, connection.ErrorList.First().Value, "Ok");
                return false;
            }


            // Binds the list to the connection's messagesList.
            BoardMessages.ItemsSource = connection.messagesList;
            if (connection.newMessages)
            {
                // If the connection reports new messages, the list scrolls to the last item, at
                // index Count - 1.
                BoardMessages.ScrollTo(connection.messagesList[connection.messagesList.Count - 1], ScrollToPosition.End, true);
            }
            return true;
        }

        /// <summary>
        /// Refreshes the messagesList 
        /// </summary>
        public async void Refreshing(Object sender, EventArgs args)
        {
            // EndRefresh runs after the load whether it worked or not, so the refresh indicator
            // always stops and BackgroundRefreshing can start the next refresh.
            await LoadMessages();
            ((ListView)sender).EndRefresh();
        }
	}
}
