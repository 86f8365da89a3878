/*
 * Collects a new event's details from the page controls, along with an optional picked image and
 * rules PDF, and sends them through AddEventConnection. The location is either the typed address,
 * city and nation, or MapLastLocation.lastPosition. ReverseButton's visibility records which one
 * is in use: OpenMap shows it and pushes MapLocation, and ReverseMap hides it again. CreateEvent
 * sets IsBusy, which the Wheel indicator follows, awaits Check, and then either pops the page or
 * shows one alert chosen from the connection's ErrorsList keys.
 */
namespace EventDrones1._4.Page
{
    using System;
    using System.Linq;
    using System.IO;
    using Plugin.FilePicker;
    using System.Threading.Tasks;
    using Plugin.FilePicker.Abstractions;

    using Xamarin.Forms;
    using Xamarin.Forms.Maps;
    using Xamarin.Forms.Xaml;

    using EventDrones1._4;
    using EventDrones1._4.Model;
    using EventDrones1._4.Connections;

    public partial class AddEvent : ContentPage
    {
        /// <summary>
        /// Reassigned on each Check call, but only after the Convert.ToInt32 calls; if they throw,
        /// this keeps its previous value or null, so CreateEvent returns before reading it.
        /// </summary>
        private AddEventConnection myConnection;

        /// <summary>
        /// Stays null unless PickFile accepted a .pdf file, and it is passed to AddEvent either
        /// way.
        /// </summary>
        private FileData pdf;
        private IGalleryImageService picker; // mode 0 image for profile, mode 1 image for event
        /// <summary>
        /// Holds the last subscribed handler so SelectPhoto can detach it before attaching a new
        /// one, keeping one handler on the shared service.
        /// </summary>
        private EventHandler<ImageSourceEventArgs> imageSelected;
        /// <summary>
        /// Cleared at the start of each SelectPhoto; Check sends whatever is here.
        /// </summary>
        private ImageSource image;
        public AddEvent()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            if (Device.OS == TargetPlatform.iOS) //workaround: hamburguer menu not showed on activity result on iOs version
                NavigationPage.SetHasNavigationBar(this, true);

            Email.Text = User.Email;

            UserLimit.Keyboard = Keyboard.Numeric;
            DroneLimit.Keyboard = Keyboard.Numeric;

            // Makes the "IsBusy" binding path below resolve against this page's IsBusy.
            Wheel.BindingContext = this;

            // Keeps End on or after Begin by date only: choosing Begin 10 May while End is 8 May
            // moves End to 10 May. Times aren't compared, so the same day with an earlier end time
            // still goes to the server.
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

            this.picker = DependencyService.Get<IGalleryImageService>();
            ProfileImage.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer((sender) =>
            {
                SelectPhoto();
            }));

            // 24-hour display, e.g. 18:30 rather than 6:30 PM.
            BeginTime.Format = "HH:mm";
            EndTime.Format = "HH:mm";

            //Binding for busy indicator
            Wheel.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy", BindingMode.OneWay);

            DoneButton.Clicked += (e, m) =>
            {
                 OpenMap();
            };

            ReverseButton.Clicked += (e, m) =>
            {
                ReverseMap();
            };

            PdfButton.Clicked += (e, m) =>
            {
                PickFile();
            };
        }

        public async void SelectPhoto()
        {
            image = null;
            try
            {
                // Removing first stops repeated taps from stacking handlers; on the first call
                // imageSelected is null and the removal does nothing.
                picker.ImageSelected -= imageSelected;
                picker.ImageSelected += imageSelected = (o, imageSourceEventArgs) =>
                {
                    // Only an image whose ClassId is "1" updates the preview, but every selected
                    // image is kept for upload.
                    if(imageSourceEventArgs.ImageSource.ClassId.Equals("1"))
                        ProfileImage.Source = imageSourceEventArgs.ImageSource;

                    image = imageSourceEventArgs.ImageSource;
                };

            picker.SelectImage(1);
            }
            catch (Exception)
            {
               
            }
        }

        public async void PickFile()
        {
            pdf = await CrossFilePicker.Current.PickFile();

            // A null pick leaves pdf null and the button label unchanged.
            if (pdf == null)
                return;

            // The extension check ignores case, so "Rules.PDF" is accepted, while "rules.docx"
            // clears pdf, restores the label and alerts.
            if(!Path.GetExtension(pdf.FileName).Equals(".pdf", StringComparison.OrdinalIgnoreCase)){
                pdf = null;
                PdfButton.Text = "Rules pdf";  
                await DisplayAlert("Not a pdf", "File selected not a pdf.\nPlease select a pdf", "Ok");
            }else
                PdfButton.Text = pdf.FileName;
        }

        public async void ReverseMap()
        {
            AddressStack.IsVisible = true;
            ReverseButton.IsVisible = false;

            DoneButton.Text = "Select location from map";
        }

        public async void OpenMap()
        {
            // ReverseButton becoming visible is what makes Check use the map position instead of
            // the typed address.
            AddressStack.IsVisible = false; 
            ReverseButton.IsVisible = true;

            DoneButton.Text = "Change location";
            await this.Navigation.PushAsync(new MapLocation());

        }

        public async void CreateEvent(object sender, EventArgs e)
        {
            this.IsBusy = true;

            bool myResult;
            try
            {
                // Check throws FormatException when a limit field holds non-numeric text such as
                // "" or "ten", so that alert appears before any request is built.
                myResult = await Check();
            }
            catch (FormatException)
            {
                this.IsBusy = false;
                await DisplayAlert("Field error", "Invalid user or drone limit.\nPlease type a number.", "Yes");
                return;
            }

            // On success IsBusy stays set because the page is popped next.
            if (!myResult)
                this.IsBusy = false;

            if (myResult)
            {
                await this.Navigation.PopAsync();
            }
            else
            {
                // A null ErrorsList is reported as a connection error. Otherwise only the first
                // matching key in this order is shown, so errors on both "begin" and "user_limit"
                // show only the start-date alert.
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
                else if (myConnection.ErrorsList.ContainsKey("image"))
                {
                    await DisplayAlert("Field error", myConnection.ErrorsList["image"] + "\nImage too big, max 1MB", "Yes");
                }else if (myConnection.ErrorsList.ContainsKey("pdf"))
                {
                    await DisplayAlert("Field error", myConnection.ErrorsList["pdf"] + "\nPdf too big", "Yes");
                }
                else 
                {
                    await DisplayAlert("Error", "An unknown issue occurred.\nPlease check the fields and your connection and try again.", "Yes");
                }
            }
        }

        private async Task<bool> Check() 
        {
            string _email = Email.Text.Replace(" ", "");

            // Joins the date picker's day with the time picker's hours, minutes and seconds; the
            // end value below is built the same way.
            DateTime _begin = new DateTime(Begin.Date.Year, Begin.Date.Month, Begin.Date.Day, BeginTime.Time.Hours, BeginTime.Time.Minutes, BeginTime.Time.Seconds);

            DateTime _end = new DateTime(End.Date.Year, End.Date.Month, End.Date.Day, EndTime.Time.Hours, EndTime.Time.Minutes, EndTime.Time.Seconds);

            string _address = Address.Text;
            string _city = City.Text;
            string _nation = Nation.Text;

            // Convert.ToInt32 returns 0 for null text and throws FormatException for "" or any
            // non-numeric text.
            int _userLimit = Convert.ToInt32(UserLimit.Text);
            int _droneLimit = Convert.ToInt32(DroneLimit.Text);
            // SelectedIndex is -1 when nothing is picked, and that value is sent as it is.
            int _power = Power.SelectedIndex;
            int _transmitter = Transmitter.SelectedIndex;
            int _weldingPlatform = WeldingPlatform.SelectedIndex;
            int _official = EventType.SelectedIndex;
            int _subscription = Subscription.SelectedIndex;
            string _clubName = ClubName.Text;
            string _description = Description.Text;

            this.myConnection = new AddEventConnection();

            if (ReverseButton.IsVisible)
            {
                // Culture formatting may use a comma decimal separator, so 45,12 becomes 45.12
                // before joining, giving "45.12,9.18".
                return await myConnection.AddEvent(User.Auth, _email, _begin, _end, MapLastLocation.lastPosition.Latitude.ToString().Replace(",", ".") + "," + MapLastLocation.lastPosition.Longitude.ToString().Replace(",","."),
                                 _userLimit, _droneLimit, _power, _transmitter, _weldingPlatform, _official,
                                 _subscription, _clubName, _description, pdf, image);
            }

            // A null part becomes empty in the concatenation, so a missing city gives "Via
            // Roma,,Italy".
            return  await myConnection.AddEvent(User.Auth, _email, _begin, _end, _address + "," + _city + "," + _nation,
                                 _userLimit, _droneLimit, _power, _transmitter, _weldingPlatform, _official,
                                 _subscription, _clubName, _description, pdf, image);
        }
    }
}
