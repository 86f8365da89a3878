/*
 * Login page. Check sends the space-stripped email and the password through a new LoginConnection.
 * On success, PerformLogin copies the profile into the static User and saves the auth token to
 * Profile.txt, then makes TabLayout the page beneath this one and pops to root. On failure it
 * shows the message for the first matching error key.
 */
using EventDrones1._4.Connections;
using EventDrones1._4.Page;
using System;
using Xamarin.Forms;

namespace EventDrones1._4.Page
{
	public partial class Login : ContentPage
	{
		/// <summary>
		/// Check recreates this each time, and PerformLogin reads its results afterwards, so Check
		/// must complete before those reads.
		/// </summary>
		LoginConnection myLoginConnection;

		public Login ()
		{
			InitializeComponent ();

			NavigationPage.SetHasNavigationBar(this, false);
            // OnPlatform takes iOS, Android, WinPhone values in that order, so only Android uses
            // "logo.png".
            Logo.Source = Device.OnPlatform(ImageSource.FromFile("Images/logo1.png"), ImageSource.FromFile("logo.png"), ImageSource.FromFile("Images/logo1.png"));

			//Binding wheel
			Wheel.BindingContext = this;
			Wheel.SetBinding (ActivityIndicator.IsVisibleProperty, "IsBusy");
			this.IsBusy = false;
		}
		public async void PerformRegistration(Object sender, EventArgs e)
		{
			await this.Navigation.PushAsync (new Registration ());
		}
		public async void PerformLogin(Object sender, EventArgs e)
		{
			this.IsBusy = true;
			// IsBusy is cleared only on failure; on success the page leaves the stack with the
			// wheel still set.
			bool access = await Check ();
			if (!access) {
				this.IsBusy = false;
			}
			if (access) {

				//Caricare le impostazioni dell'utente nell'oggetto utente nella variabile static
				EventDrones1._4.Model.User.Auth = myLoginConnection.Auth;
				EventDrones1._4.Model.User.Name = myLoginConnection.Name;
				EventDrones1._4.Model.User.Surname = myLoginConnection.Surname;
				EventDrones1._4.Model.User.Email = myLoginConnection.Email;
				EventDrones1._4.Model.User.Address = myLoginConnection.Address;
				EventDrones1._4.Model.User.Phone = myLoginConnection.Phone;
				EventDrones1._4.Model.User.Rank = myLoginConnection.Rank;
                EventDrones1._4.Model.User.UUID = myLoginConnection.Uuid;

				//Scrive su file il cookie per login diretta al prossimo avvio dell'app
				DependencyService.Get<Model.ISaveAndLoad> ().SaveText ("Profile.txt", Model.User.Auth);

				//Va alla pagina TabLayout
				this.Navigation.InsertPageBefore (new TabLayout (), this);

				//Removing login page from stack
				await this.Navigation.PopToRootAsync ();

			} else {

				// A null ErrorsList means no server reply. Otherwise keys are checked in priority
				// order access_denied, credentials, email, password, and only the first found is
				// shown; any other key gives no alert.
				if (myLoginConnection.ErrorsList == null) {
					await DisplayAlert ("Error", "Connection error. Please try again.", "Yes");
				} else {
					if (myLoginConnection.ErrorsList.ContainsKey ("access_denied")) {
						await DisplayAlert ("Login error", myLoginConnection.ErrorsList ["access_denied"], "Yes");
					}
					else if (myLoginConnection.ErrorsList.ContainsKey ("credentials")) {
						await DisplayAlert ("Login error", myLoginConnection.ErrorsList ["credentials"], "Yes");
					}
					else if (myLoginConnection.ErrorsList.ContainsKey ("email")) {
						await DisplayAlert ("Login error", myLoginConnection.ErrorsList ["email"], "Yes");
					}
					else if (myLoginConnection.ErrorsList.ContainsKey ("password")) {
						await DisplayAlert ("Login error", myLoginConnection.ErrorsList ["password"], "Yes");
					}
				}
			}
		}

		private async System.Threading.Tasks.Task<bool> Check()
		{
			String email = null;
			try
			{
				email = Email.Text.Replace (" ", "");
			}
			catch(Exception)
			{
				email = Email.Text;
			}
			String password = Password.Text;

			myLoginConnection = new LoginConnection ();

			return await myLoginConnection.Login (email, password);
		}

	}
}
