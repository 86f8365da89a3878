/*
 * Registration form page that checks the user's input, marks each field red or green, sends the
 * data through RegistrationConnection and reports the result. PerformRegistration first runs three
 * checks that stop the attempt: prefix present, emails equal, passwords equal. It then awaits
 * Check, which colours the remaining fields without stopping on bad ones, copies the values into
 * User and returns the connection's answer. On failure, PerformRegistration reads the ErrorsList
 * of the connection stored by Check. The page's IsBusy flag drives the Wheel's visibility
 * throughout.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static EventDrones1._4.Connections.RegistrationConnection;
using EventDrones1._4.Connections;
using EventDrones1._4.Model;

namespace EventDrones1._4.Page
{
	public partial class Registration : ContentPage
	{
        /// <summary>
        /// Replaced by a new instance on every Check call, so the ErrorsList read in
        /// PerformRegistration always belongs to the latest attempt.
        /// </summary>
        private RegistrationConnection myRegistrationConnection;

		public Registration ()
		{
			InitializeComponent ();
            // The bar is hidden first and turned back on only for iOS, so every other platform
            // shows the page without it.
            NavigationPage.SetHasNavigationBar(this, false);
            if(Device.OS == TargetPlatform.iOS)
            {
                NavigationPage.SetHasNavigationBar(this, true);
            }
            // OnPlatform takes iOS, Android and WinPhone values in that order, so only Android
            // loads logo.png.
            this.FindByName<Image>("Logo").Source = Device.OnPlatform<ImageSource>(ImageSource.FromFile("Images/logo1.png"), ImageSource.FromFile("logo.png"), ImageSource.FromFile("Images/logo1.png"));
            Wheel.BindingContext = this;
            // One-way binding to the page's own IsBusy: setting IsBusy anywhere in the page shows
            // or hides the Wheel.
            Wheel.SetBinding(IsVisibleProperty, "IsBusy", BindingMode.OneWay);
            Prefix.isPrefix = true;
        }
        /// <summary>
        /// Each early return resets IsBusy so the Wheel hides again; on success IsBusy is left set
        /// and the page is popped instead.
        /// </summary>
        public async void PerformRegistration(object sender, EventArgs e)
        {
            this.IsBusy = true;
            // Only null is rejected, so an empty prefix passes; Check later prepends "+", turning
            // "39" into "+39".
            if (Prefix.Text == null)
            {
                Prefix.BackgroundColor = Color.Red;
                await this.DisplayAlert("Phone number error.", "Please enter you Country prefix.", "Ok");
                this.IsBusy = false;
                return;
            }
            else
            {
                Prefix.BackgroundColor = Color.Green;
            }
            // Exact comparison, made before Check strips spaces from the email.
            if (RepeatEmail.Text != Email.Text)
            {
                RepeatEmail.BackgroundColor = Color.Red;
                await this.DisplayAlert("Email error", "Emails do not match", "Ok");
                this.IsBusy = false;
                return;
            }
            else
            {
                RepeatEmail.BackgroundColor = Color.Green;
            }
            // Spaces are removed and null counts as empty, so "ab c" matches "abc" and a null
            // field matches an empty one.
            if ((RepeatPassword.Text ?? "").Replace(" ","") != (Password.Text ?? "").Replace(" ",""))
            {
                RepeatPassword.BackgroundColor = Color.Red;
                await this.DisplayAlert("Password error", "Passwords do not match", "Ok");
                this.IsBusy = false;
                return;
            }
            else
            {
                RepeatPassword.BackgroundColor = Color.Green;
            }
            // Check never returns false by itself; false comes only from the connection's
            // Registration result.
            bool registered = await Check();
            if(!registered)
            {
                this.IsBusy = false;
            }
            if(registered)
            {
                await DisplayAlert("Registration Succeded", "Please check your inbox to verify your email address.", "Yes");
                await Navigation.PopAsync();
            }
            else
            {
                // A null ErrorsList is treated as a connection failure. Otherwise only the first
                // key found in the order email, password, name, surname, address, prefix is shown,
                // so errors for both name and prefix display just the name message.
                if (myRegistrationConnection.ErrorsList == null)
                {
                    await DisplayAlert("Error", "Connection error. Please try again.", "Yes");
                }
                else
                {
                    if (myRegistrationConnection.ErrorsList.ContainsKey("email"))
                    {
                        await DisplayAlert("Registration error", myRegistrationConnection.ErrorsList["email"] + "\nInvalid email address", "Yes");
                    }
                    else
                    {
                        if (myRegistrationConnection.ErrorsList.ContainsKey("password"))
                        {
                            await DisplayAlert("Registration error", myRegistrationConnection.ErrorsList["password"] + "\nPassword must be min 6 characters and alphanumeric.", "Yes");
                        }
                        else
                        {
                            if (myRegistrationConnection.ErrorsList.ContainsKey("name"))
                            {
                                await DisplayAlert("Registration error", myRegistrationConnection.ErrorsList["name"] + "\nInvalid name", "Yes");
                            }
                            else
                            {
                                if (myRegistrationConnection.ErrorsList.ContainsKey("surname"))
                                {
                                    await DisplayAlert("Registration error", myRegistrationConnection.ErrorsList["surname"] + "\nInvalid surname", "Yes");
                                }
                                else
                                {
                                    if (myRegistrationConnection.ErrorsList.ContainsKey("address"))
                                    {
                                        await DisplayAlert("Registration error", myRegistrationConnection.ErrorsList["address"] + "\nInvalid address", "Yes");
                                    }
                                    else
                                    {
                                        if (myRegistrationConnection.ErrorsList.ContainsKey("prefix"))
                                        {
                                            await DisplayAlert("Registration error", myRegistrationConnection.ErrorsList["prefix"] + "\nInvalid prefix", "Yes");
                                        }
                                        else
                                        {

                                            await DisplayAlert("Registration error", "An unknown issue occurred.\nPlease check your internet connection and the fields and try again.", "Yes");
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads every field and colours it, but an invalid field does not stop the request. The
        /// data is always sent, and the server's answer decides the result.
        /// </summary>
        private async Task<bool> Check()
        {
            string email = Email.Text;

            string password = Password.Text;

            string name = Name.Text;

            string surname = Surname.Text;

            string phone = Phone.Text;

            string address = Address.Text;

            string city = City.Text;

            string nation = Nation.Text;

            // Prefix is non-null here because PerformRegistration returned earlier otherwise.
            string prefix = "+" + Prefix.Text;

            if (email == null)
            {
                Email.BackgroundColor = Color.Red;
            }
            else
            {
                email = email.Replace(" ", "");
                // Accepts dot-separated local parts of the listed characters, "@", then one or
                // more labels each followed by a dot and a final label, none starting or ending
                // with a hyphen; IgnoreCase admits capitals. Only the colour depends on the match.
                if (Regex.IsMatch(email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                {
                    Email.BackgroundColor = Color.Green;
                }
                else
                {
                    Email.BackgroundColor = Color.Red;
                }
            }
            if(password == null)
            {
                Password.BackgroundColor = Color.Red;
            }
            else
            {
                // Only the length is tested here, so "abcdef" turns green.
                if(password.Length <6)
                {
                    Password.BackgroundColor = Color.Red;
                }
                else
                {
                    Password.BackgroundColor = Color.Green;
                }
            }
            // Compares the raw strings, so a pair that matched after space removal in
            // PerformRegistration can still turn red here.
            if(RepeatPassword.Text != password)
            {
                RepeatPassword.BackgroundColor = Color.Red;
            }
            else
            {
                RepeatPassword.BackgroundColor = Color.Green;
            }
            if(name == null)
            {
                Name.BackgroundColor = Color.Red;
            }
            else
            {
                Name.BackgroundColor = Color.Green;
            }
            if(surname == null)
            {
                Surname.BackgroundColor = Color.Red;
            }
            else
            {
                Surname.BackgroundColor = Color.Green;
            }
            if(city == null)
            {
                City.BackgroundColor = Color.Red;
            }
            else
            {
                City.BackgroundColor = Color.Green;
            }
            if (nation == null)
            {
                Nation.BackgroundColor = Color.Red;
            }
            else
            {
                Nation.BackgroundColor = Color.Green;
            }
            if(phone == null)
            {
                Phone.BackgroundColor = Color.Red;
            }
            else if(phone.Length<5 || phone.Length > 20)
            {
                Phone.BackgroundColor = Color.Red;
            }
            else
            {
                Phone.BackgroundColor = Color.Green;
            }
            // The values are stored whatever colours were set above.
            User.Name = name;
            User.Surname = surname;
            User.Email = email;
            User.Password = password;
            // A null part concatenates as empty, so a null address with "Rome" and "Italy" gives
            // ",Rome,Italy".
            User.Address = address + "," + city + "," + nation;
            User.Phone = phone;

            myRegistrationConnection = new RegistrationConnection();
            // Sends the combined address and the "+"-prefixed code; the password goes as typed,
            // spaces included.
            return await myRegistrationConnection.Registration(email, password, name, surname, User.Address, phone, prefix);
        }
    }
}
