/*
 * Edits or deletes an existing event through a reduced form that fills and sends back only the
 * address, begin and end date and time, and club name. Remove and update follow the same two steps
 * as the full page: fetch an event token with the user's auth, then send the request. Each then
 * either pops the page or shows one alert picked from the connection's error list. Every other
 * update value is sent as zero, empty or null. IsBusy drives the bound Wheel spinner during each
 * request.
 */
using EventDrones1._4.Connections;
using EventDrones1._4.Model;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EventDrones1._4.Page
{
    public partial class SingleEventManageNonPremium : ContentPage
    {
        /// <summary>
        /// Source of the EventId for the token request and of the values shown in the form.
        /// </summary>
        private Event selectedEvent;
        /// <summary>
        /// A field so UpdateEvent can inspect the ErrorsList left by Check.
        /// </summary>
        private UpdateEventConnection updateEventConnection;
        /// <summary>
        /// A field so RemoveEvent can inspect the ErrorsList left by RemoveCheck.
        /// </summary>
        private RemoveEventConnection  removeEventConnection;
        
        public SingleEventManageNonPremium(Event selectedEvent)
        {
            this.selectedEvent = selectedEvent;
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The navigation bar stays hidden except on iOS.
            if (Device.OS == TargetPlatform.iOS) NavigationPage.SetHasNavigationBar(this, true);
            BeginTime.Format = "HH:mm";
            EndTime.Format = "HH:mm";
            
            Wheel.BindingContext = this;
            // The one-way binding to the page's IsBusy makes the IsBusy assignments around each
            // request show or hide the spinner.
            Wheel.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy", BindingMode.OneWay);
            IsBusy = true;
            PopulateField();
            IsBusy = false;

        }

        public async void RemoveEvent(object sender, EventArgs e)
        {
            IsBusy = true;
            bool test = await RemoveCheck();
            IsBusy = false;
            if (test)
                await Navigation.PopAsync();
            else
            {
                // A null connection or error list reads as a connection error; "auth" is checked
                // before "event_auth", and only the first match is shown.
                if (removeEventConnection == null || removeEventConnection.ErrorsList == null)
                    await DisplayAlert("Error", "Connection error. Please try again.", "Yes");
                else if (removeEventConnection.ErrorsList.ContainsKey("auth"))
                    await DisplayAlert("Error", removeEventConnection.ErrorsList["auth"], "Yes");
                else if (removeEventConnection.ErrorsList.ContainsKey("event_auth"))
                    await DisplayAlert("Error", removeEventConnection.ErrorsList["event_auth"], "Yes");
                
            }
        }

        public async void UpdateEvent(object sender, EventArgs e)
        {
            IsBusy = true;
            // No FormatException handling is needed because Check parses no text into numbers
            // here.
            bool test = await Check();
            IsBusy = false;
            if (test)
                await Navigation.PopAsync();
            else
            {
                // Keys are checked in a fixed order, first match shown; there are no image or pdf
                // keys because this form sends neither.
                if (updateEventConnection == null || updateEventConnection.ErrorsList == null)
                    await DisplayAlert("Error", "Connection error. Please try again.", "Yes");
                else if (updateEventConnection.ErrorsList.ContainsKey("begin_end"))
                    await DisplayAlert("Field error", updateEventConnection.ErrorsList["begin_end"], "Yes");
                else if (updateEventConnection.ErrorsList.ContainsKey("begin"))
                    await DisplayAlert("Field error", updateEventConnection.ErrorsList["begin"], "Yes");
                else if (updateEventConnection.ErrorsList.ContainsKey("end"))
                    await DisplayAlert("Field error", updateEventConnection.ErrorsList["end"], "Yes");
                else if (updateEventConnection.ErrorsList.ContainsKey("user_limit"))
                    await DisplayAlert("Field error", updateEventConnection.ErrorsList["user_limit"], "Yes");
                else if (updateEventConnection.ErrorsList.ContainsKey("drone_limit"))
                    await DisplayAlert("Field error", updateEventConnection.ErrorsList["drone_limit"], "Yes");
                else if (updateEventConnection.ErrorsList.ContainsKey("auth"))
                    await DisplayAlert("Field error", updateEventConnection.ErrorsList["auth"], "Yes");
                else if (updateEventConnection.ErrorsList.ContainsKey("event_auth"))
                    await DisplayAlert("Field error", updateEventConnection.ErrorsList["event_auth"], "Yes");
                else
                    await DisplayAlert("Connection error", "Error while updating the event", "Yes");
            }
        }

        private async Task<bool> RemoveCheck()
        {
            EventTokenConnection myConnection = new EventTokenConnection();
            // The event token is required before removal; the remove connection is created only
            // after it is obtained.
            bool test = await myConnection.RetrieveEventToken(User.Auth, selectedEvent.EventId);
            if (test)
            {
                removeEventConnection = new RemoveEventConnection();
                return await removeEventConnection.RemoveEvent(User.Auth, myConnection.EventAuth);
            }
            return false;
        }

        private async Task<bool> Check()
        {
            EventTokenConnection myConnection = new EventTokenConnection();
            bool test = await myConnection.RetrieveEventToken(User.Auth, selectedEvent.EventId);
            if (test)
            {
                updateEventConnection = new UpdateEventConnection();
                // Joins the date picker's day with the time picker's time, e.g. a chosen day and
                // 09:30 give that day at 09:30:00.
                DateTime begin = new DateTime(Begin.Date.Year, Begin.Date.Month, Begin.Date.Day, BeginTime.Time.Hours, BeginTime.Time.Minutes,
                    BeginTime.Time.Seconds);
                DateTime end = new DateTime(End.Date.Year, End.Date.Month, End.Date.Day, EndTime.Time.Hours, EndTime.Time.Minutes,
                    EndTime.Time.Seconds);
                string address = Address.Text;
                // The limits and picker choices this form does not show are all sent as 0.
                int userLimit = 0;
                int droneLimit =0;
                int power = 0;
                int transmitter = 0;
                int weldingPlatform =0;
                int eventType = 0;
                int subscription = 0;
                string club = ClubName.Text;
                // The description is sent as an empty string, and the third argument, the PDF and
                // the image are passed as null.
                string description = "";
                return await
                    updateEventConnection.UpdateEvent(User.Auth, myConnection.EventAuth, null, begin, end, address, userLimit, droneLimit,
                        power, transmitter, weldingPlatform, eventType, subscription, club, description,null,null);
            }
            return false;
        }


        private void PopulateField()
        {
            // Only the fields this form edits are filled; the date pickers take the full DateTime
            // and the time pickers just its time of day.
            Address.Text = selectedEvent.Address;
            Begin.Date = selectedEvent.Begin;
            End.Date = selectedEvent.End;
            BeginTime.Time = selectedEvent.Begin.TimeOfDay;
            BeginTime.Format = "HH:mm";
            EndTime.Time = selectedEvent.End.TimeOfDay;
            EndTime.Format = "HH:mm";
            ClubName.Text = selectedEvent.ClubName;
        }

    }
}
