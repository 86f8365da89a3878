using EventDrones1._4;
using EventDrones1._4.Connections;
using EventDrones1._4.Model;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static EventDrones1._4.Connections.AdminConnections;

namespace EventDrones1._4.Page
{
    /// <summary>
    /// An acviton to alter a user lited in the userbaes. My be used to admins to ban, downgrade, upgrade
    /// activate or make admini
    /// </summary>
    public partial class AdminForm : ContentPage
    {
        /// <summary>
        /// Dictionary of possible modes
        /// </summary>
        Dictionary<AdminMode, string> adminDictionary;
        /// <summary>
        /// Instance to AdminConnections
        /// </summary>
        AdminConnections connection;
        /// <summary>
        /// Current mode
        /// </summary>
        AdminMode mode;

        /// <summary>
        /// Constructs an instance AdminForm given the selected mode
        /// </summary>
        /// <param name="mode">the mode selected by the admin</param>
        public AdminForm(AdminMode mode)
        {
            adminDictionary = new Dictionary<AdminMode, string>()
            {
                { AdminMode.ACTIVATE, "Activate/Unban User"},
                { AdminMode.BAN, "Ban User"},
                { AdminMode.DEACTIVATE, "Deactivate User"},
                { AdminMode.DOWNGRADE_USER, "Downgrade to normal User"},
                { AdminMode.MAKE_ADMIN, "Upgrade to Admin"},
                { AdminMode.UPGRADE_PREMIUM, "Upgrade to premium User"}
            };

            connection = new AdminConnections();
            InitializeComponent();
            BoardBar.isBoard = true;
            BoardBar.Text = adminDictionary[mode];
            this.mode = mode;

        }

        /// <summary>
        /// Reacts if the admin clicks on the Apply button.
        /// Check if the two emails are equals and if the connection
        /// works correctly.
        /// </summary>
        public async void PerformApply(Object sender, EventArgs args) {
            //Chiamate ai metodi di Connection
            string email1 = EmailEntry.Text == null ? "" : EmailEntry.Text;
            string email2 = RepeatEmailEntry.Text == null ? "" : RepeatEmailEntry.Text;


            if (!email1.Equals(email2))
            {
                await DisplayAlert("Email error", "The two emails do not match", "Ok");
                return;
            }


            bool result = await connection.AdminFunction(User.Auth, email1, mode);
            if (!result)
            {
                if (connection.MailError)
                {
                    await DisplayAlert("Field Error","Wrong Email", "Ok");
                    return;
                }
                await DisplayAlert("Error", "Connection error. Please try again.", "Ok");
                return;
            }

                await Navigation.PopModalAsync();
            

         }
	}
}
