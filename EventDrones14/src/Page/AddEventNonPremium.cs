/*
 * Creates an event through AddEventConnection from a reduced form. Dates, times, location and club
 * name come from the page, and email comes from User.Email. Limits and option indexes are fixed at
 * 0, the description is empty, and no PDF or image is sent. ReverseButton's visibility again
 * chooses between the map position and the typed address. CreateEvent clears IsBusy after Check
 * returns and then pops the page or shows one alert from ErrorsList.
 */
namespace EventDrones1._4.Page
{
    using System;
    using System.Linq;
    using Plugin.FilePicker;
    using System.Threading.Tasks;
    using Plugin.FilePicker.Abstractions;

    using Xamarin.Forms;
    using Xamarin.Forms.Maps;
    using Xamarin.Forms.Xaml;

    using EventDrones1._4;
    using EventDrones1._4.Model;
    using EventDrones1._4.Connections;

    public partial class AddEventNonPremium : ContentPage
    {
        /// <summary>
        /// Reassigned on every Check call, and CreateEvent reads its ErrorsList once Check has
        /// returned false.
        /// </summary>
        private AddEventConnection myConnection;

        public AddEventNonPremium()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            if (Device.OS == TargetPlatform.iOS) //workaround: hamburguer menu not showed on activity result on iOs version
                NavigationPage.SetHasNavigationBar(this, true);

            // Moves the other date so End never falls before Begin, comparing dates only and not
            // the chosen times.
            Begin.DateSelected += (sender, args) =>
            {
                if (args.NewDate.CompareTo(End.Date) > 0)
                    End.Date = args.NewDate;

            };
            End.DateSelected += (sender, args) =>
            {
                if (args.NewDate.CompareTo(Begin.Date) < 0)
                    Begin.Date = args.NewDate;
            };

            BeginTime.Format = "HH:mm";
            EndTime.Format = "HH:mm";

            // Binds Wheel's visibility to this page's IsBusy.
            Wheel.BindingContext = this;
            Wheel.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy", BindingMode.OneWay);

            DoneButton.Clicked += (e, m) =>
            {
                 OpenMap();
            };

            ReverseButton.Clicked += (e, m) =>
            {
                ReverseMap();
            };
        }

        public async void ReverseMap()
        {
            AddressStack.IsVisible = true;
            ReverseButton.IsVisible = false;

            DoneButton.Text = "Select location from map";
        }

        public async void OpenMap()
        {
            // ReverseButton's visibility is the flag Check uses to choose the map position over
            // the typed address.
            AddressStack.IsVisible = false; 
            ReverseButton.IsVisible = true;

            DoneButton.Text = "Change location";
            await this.Navigation.PushAsync(new MapLocation());

        }

        public async void CreateEvent(object sender, EventArgs e)
        {
            this.IsBusy = true;

            // No text is parsed into numbers here, so Check has no FormatException to catch.
            bool myResult = await Check();

            // Cleared on both success and failure, before any navigation or alert.
            this.IsBusy = false;

            if (myResult)
            {
                await this.Navigation.PopAsync();
            }
            else
            {
                // Only the first key found in this order is shown. Image and pdf keys aren't
                // checked because nothing is uploaded, so any such key would fall through to the
                // generic alert.
                if(myConnection.ErrorsList == null)
                    await DisplayAlert("Error", "Connection error. Please try again.", "Yes");
                else if (myConnection.ErrorsList.ContainsKey("begin_end"))
                {
                    await DisplayAlert("Field error", myConnection.ErrorsList["begin_end"] + "\n Invalid period.\n Event ends before it begins." , "Yes");
                }
                else if (myConnection.ErrorsList.ContainsKey("begin"))
                {
                    await DisplayAlert("Field error", myConnection.ErrorsList["begin"] + "\nInvalid start date.\nEvent must start at least tomorrow", "Yes");
                }
                else if (myConnection.ErrorsList.ContainsKey("end"))
                {
                    await DisplayAlert("Field error", myConnection.ErrorsList["end"] + "\nInvalid end date.", "Yes");
                }
                else if (myConnection.ErrorsList.ContainsKey("user_limit"))
                {
                    await DisplayAlert("Field error", myConnection.ErrorsList["user_limit"] + "\nInvalid user limit", "Yes");
                }
                else if (myConnection.ErrorsList.ContainsKey("drone_limit"))
                {
                    await DisplayAlert("Field error", myConnection.ErrorsList["drone_limit"] + "\nInvalid drone limit", "Yes");
                }
                else if (myConnection.ErrorsList.ContainsKey("auth"))
                {
                    await DisplayAlert("Field error", myConnection.ErrorsList["auth"] + "\nInvalid auth code.", "Yes");
                }
                else 
                {
                    await DisplayAlert("Error", "An unknown issue occurred.\nPlease check the fields and your connection and try again.", "Yes");
                }
            }
        }

        private async Task<bool> Check() 
        {
            string _email = User.Email;

            DateTime _begin = new DateTime(Begin.Date.Year, Begin.Date.Month, Begin.Date.Day, BeginTime.Time.Hours, BeginTime.Time.Minutes, BeginTime.Time.Seconds);

            DateTime _end = new DateTime(End.Date.Year, End.Date.Month, End.Date.Day, EndTime.Time.Hours, EndTime.Time.Minutes, EndTime.Time.Seconds);

            string _address = Address.Text;
            string _city = City.Text;
            string _nation = Nation.Text;

            // Every numeric option is sent as 0 from this form.
            int _userLimit = 0;
            int _droneLimit = 0;
            int _power = 0;
            int _transmitter = 0;
            int _weldingPlatform = 0;
            int _official = 0;
            int _subscription = 0;
            // A null club name is sent as "".
            string _clubName = ClubName.Text == null? "" : ClubName.Text;
            string _description = "";

            this.myConnection = new AddEventConnection();

            if (ReverseButton.IsVisible)
            {
                // Commas from culture formatting become dots, so the map position is sent as
                // "45.12,9.18".
                return await myConnection.AddEvent(User.Auth, _email, _begin, _end, MapLastLocation.lastPosition.Latitude.ToString().Replace(",", ".") + "," + MapLastLocation.lastPosition.Longitude.ToString().Replace(",","."),
                                 _userLimit, _droneLimit, _power, _transmitter, _weldingPlatform, _official,
                                 _subscription, _clubName, _description, null, null);
            }

            // The address parts are joined with commas, and a null part becomes empty, for example
            // "Via Roma,,Italy".
            return  await myConnection.AddEvent(User.Auth, _email, _begin, _end, _address + "," + _city + "," + _nation,
                                 _userLimit, _droneLimit, _power, _transmitter, _weldingPlatform, _official,
                                 _subscription, _clubName, _description, null, null);
        }
    }
}
