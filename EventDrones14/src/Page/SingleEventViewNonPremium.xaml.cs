/*
 * Shows one event to a user: a pinned map, address, start and end times and club name. The user
 * can join or leave the event and share it, and on Android open it in a navigation app. Each join
 * or leave call goes to EventSubscriptionConnection with the stored User.Auth token and updates
 * the button pair and the event's ImSubscribed flag. Every one of these calls ends by reloading
 * the participant count. While that count loads, a wheel is shown in its place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using EventDrones1._4.Connections;

namespace EventDrones1._4.Page
{
    public partial class SingleEventViewNonPremium : ContentPage
    {
        private Model.Event selectedEvent;

       
        public SingleEventViewNonPremium(Model.Event selectedEvent)
        {
            this.selectedEvent = selectedEvent;
            InitializeComponent();

            // The navigation bar is hidden by default and shown again only on iOS.
            NavigationPage.SetHasNavigationBar(this, false);
            if(Device.OS == TargetPlatform.iOS)
                NavigationPage.SetHasNavigationBar(this, true);

            // On Windows, Windows Phone and other targets the map section is taken out of the
            // layout; the map is still filled in later.
            if (Device.OS == TargetPlatform.Windows || Device.OS == TargetPlatform.WinPhone || Device.OS == TargetPlatform.Other)
            {
                Root.Children.Remove(MapLayout);
            }

            // OnPlatform picks the logo path in iOS, Android, Windows order.
            this.FindByName<Image>("Logo").Source = Device.OnPlatform(ImageSource.FromFile("Images/logo1.png"), ImageSource.FromFile("logo.png"), ImageSource.FromFile("Images/logo1.png"));
            this.opNav.Clicked += (e, m) => OpenNavigator();
            this.ShareButton.Clicked += (e, m) => ShareEvent();
            this.EventViewMap.MapType = Model.Options.mapType;
            this.PopulateField();
            // Only one of Participate and RemPart is visible at a time. A successful call swaps
            // them, while a failure shows the first error message and leaves them as they were.
            ParticipateButton.Clicked += async (sender, args) =>
            {
                EventSubscriptionConnection myConnection = new EventSubscriptionConnection();
                var success = await myConnection.Subscribe(Model.User.Auth, selectedEvent.EventId);
                if (success)
                {
                    await DisplayAlert("Participation successfull!", "You are now registered as a participant to the event!", "OK");
                    ParticipateButton.IsVisible = false;
                    RemPartButton.IsVisible = true;
                    selectedEvent.ImSubscribed = true;
                }
                else
                {
                    await DisplayAlert("Participation error!", myConnection.ErrorList.First().Value, "OK");
                }
                // Reloads the count whether or not the call succeeded, so the number shown stays
                // current.
                LoadContestants();
            };
            RemPartButton.Clicked += async (sender, args) =>
            {
                EventSubscriptionConnection myConnection = new EventSubscriptionConnection();
                var success = await myConnection.UnSubscribe(Model.User.Auth, selectedEvent.EventId);
                if (success)
                {
                    await DisplayAlert("Participation removal successfull!", "You are no more registered as a participant to the event!", "OK");
                    RemPartButton.IsVisible = false;
                    ParticipateButton.IsVisible = true;
                    selectedEvent.ImSubscribed = false;
                }
                else
                {
                    await DisplayAlert("Participation removal error!", myConnection.ErrorList.First().Value, "OK");
                }
                LoadContestants();
            };
            // Sets the first visible button from the subscription state that came with the event.
            if (selectedEvent.ImSubscribed)
                ParticipateButton.IsVisible = false;
            else
            {
                RemPartButton.IsVisible = false;
            }
            // Shows the loading wheel in place of the count until LoadContestants finishes.
            Wheel.IsVisible = true;
            CurrentUsers.IsVisible = false;
            SeeButton.IsVisible = false;
            LoadContestants();

        }

        /// <summary>
        /// Async void, so callers do not wait. If the request fails, the old text stays but the
        /// wheel is still swapped back for the label.
        /// </summary>
        public async void LoadContestants()
        {
            EventSubscriptionConnection subsConn = new EventSubscriptionConnection();
            var success = await subsConn.GetSubscribers(Model.User.Auth, selectedEvent.EventId);
            if (success)
            {
                CurrentUsers.Text = subsConn.totalSubscribers;
            }
            Wheel.IsVisible = false;
            CurrentUsers.IsVisible = true;
        }


        public async void OpenBoard(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new EventBoard(selectedEvent));
        }

        public async void SeeContestants(object sender, System.EventArgs args)
        {

        }

        

        public async void ShareEvent()
        {
            string title = "Share Event";
            // An empty club name is replaced by "Drone", giving for example "Drone event held in:
            // <address>".
            string message = "Event shared from the JaltaNia app for Android.\n" + (selectedEvent.ClubName.Equals("") ? "Drone" : selectedEvent.ClubName) + " event held in: " + selectedEvent.Address;
            await Plugin.Share.CrossShare.Current.ShareLink("http://goo.gl/CRbB3t", message, title);
        }

        public void OpenNavigator()
        {
            // Only Android opens anything; iOS and every other platform return without acting.
            switch (Device.OS)
			{
                case TargetPlatform.iOS: return;
                case TargetPlatform.Android:
                    {
                        // A "." decimal separator keeps coordinates like 45.5 from becoming "45,5"
                        // under locales that use commas.
                        System.Globalization.NumberFormatInfo nf = new System.Globalization.NumberFormatInfo();
                        nf.NumberDecimalSeparator = ".";
                        // The geo URI queries the coordinates as "lat lon" around a 0,0 center.
                        Device.OpenUri(new System.Uri("geo:0,0?q=" + selectedEvent.Latitude.ToString(nf) + " " + selectedEvent.Longitude.ToString(nf)));
                        return;
                    }
                default: return;
			}
        }

        private async void PopulateField()
        {
            Pin EventPin = new Pin();
            EventPin.Position = new Position(selectedEvent.Latitude, selectedEvent.Longitude);
            EventPin.Address = selectedEvent.Address;
            EventPin.Label = selectedEvent.ClubName;

            this.EventViewMap.Pins.Add(EventPin);
            // Centres the map on the pin with a 1 km radius.
            this.EventViewMap.MoveToRegion(MapSpan.FromCenterAndRadius(EventPin.Position, Distance.FromKilometers(1)));
            
            this.Address.Text = selectedEvent.Address;
            // Times use a fixed 24-hour format, e.g. "2020-03-07 14:05".
            this.Begin.Text = selectedEvent.Begin.ToString("yyyy-MM-dd HH:mm");
            this.End.Text = selectedEvent.End.ToString("yyyy-MM-dd HH:mm");
            this.ClubName.Text = selectedEvent.ClubName;
        }
       
    }
}
