/*
 * Decides on start-up where the user goes. If a saved auth token exists, it logs in with it and
 * fills the static User profile on success. It then swaps itself for the tabbed main page, or for
 * the login page when the token is missing or rejected.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EventDrones1._4.Connections;
using EventDrones1._4.Model;
using System.Threading.Tasks;

namespace EventDrones1._4.Page
{
    public partial class SplashPage : ContentPage
    {
        private LoginConnection myLoginConnection;

        public SplashPage()
        {
            this.InitializeComponent();
            // The alert is not awaited, so the check goes on while it shows.
            DisplayAlert("", "Checking account information...", " ");
            // With no saved token, Login is pushed on top, so the splash page stays below it on
            // the stack.
            if (FileExists())
                LoginUsingAuth();
            else
                Navigation.PushAsync(new Login());
        }

        public async void goToLogin()
        {
            // Inserting the new page below this one and then popping replaces the splash, so Back
            // cannot return to it.
            Navigation.InsertPageBefore(new Login(), this);
            await Navigation.PopAsync();
        }


        public async void LoginUsingAuth()
        {
            bool success = await AuthCheck();
            if (success)
            {
                // These fields are read from the connection that AuthCheck stored, so AuthCheck
                // must run first.
                User.Auth = myLoginConnection.Auth;
                User.Name = myLoginConnection.Name;
                User.Surname = myLoginConnection.Surname;
                User.Email = myLoginConnection.Email;
                User.Address = myLoginConnection.Address;
                User.Phone = myLoginConnection.Phone;

                Navigation.InsertPageBefore(new TabLayout(), this);
                await Navigation.PopAsync();
            }
            else
            {
                Navigation.InsertPageBefore(new Login(), this);
                await Navigation.PopAsync();
            }

        }

        private async Task<bool> AuthCheck()
        {
            // The token is the whole text of Profile.txt.
            string auth = DependencyService.Get<ISaveAndLoad>().LoadText("Profile.txt");
            myLoginConnection = new LoginConnection();
            return await myLoginConnection.Login(auth);
        }

        private bool FileExists()
        {
            return DependencyService.Get<ISaveAndLoad>().FileExists("Profile.txt");
        }

    }
}
