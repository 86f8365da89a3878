/*
 * Shows a Xamarin.Forms profile tab. It fills labels from static User fields and loads a saved
 * profile picture through the ISaveAndLoad dependency service. It also wires tap gestures that
 * switch the parent TabbedPage between its first four children. Tapping the profile image runs
 * SelectPhoto, which subscribes to the IGalleryImageService event and shows the picked image. The
 * User rank decides which admin controls stay visible. The click handlers push the options, event
 * or AdminForm pages, or reset navigation to Login on logout.
 */
using System;
using EventDrones1._4.Connections;
using EventDrones1._4.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EventDrones1._4.Page
{
    public partial class ProfileManagment : ContentPage
    {
        private IGalleryImageService picker;
        /// <summary>
        /// Keeps the last handler SelectPhoto subscribed so the next call can detach it first;
        /// otherwise every tap would add another handler to the picker.
        /// </summary>
        private EventHandler<ImageSourceEventArgs> imageSelected;
        ImageSource image;
        private ISaveAndLoad pictureHandler; 

        AdminConnections connection = new AdminConnections();
        public ProfileManagment()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            if (Device.OS == TargetPlatform.iOS)
            {
                NavigationPage.SetHasNavigationBar(this, true);
            }
            Name.Text = Model.User.Name;
            Surname.Text = Model.User.Surname;
            Email.Text = User.Email;
            Address.Text = User.Address;

            // Any failure here, including a missing service implementation, is swallowed, so the
            // page still opens without a picture.
            try
            {
                pictureHandler = DependencyService.Get<ISaveAndLoad>();
                if(pictureHandler.FileExists(User.Email + ".txt"))
                {
                    pictureHandler.DeleteFile(User.Email + ".txt");
                }
                // The UUID-named text file holds an image path, which LoadImage turns into the
                // image source.
                if (pictureHandler.FileExists(User.UUID + ".txt")) 
                {  
                    string imagePath = pictureHandler.LoadText(User.UUID + ".txt");
                    ProfileImage.Source = pictureHandler.LoadImage(imagePath);
                }
            }
            catch (Exception)
            {

            }

            // Each tab button selects the TabbedPage child at index 0 to 3. The cast gives null
            // when Parent is not a TabbedPage, and the handler then throws.
            ChangeMapButton.GestureRecognizers.Add(new TapGestureRecognizer(sender =>
            {
                var parent = this.Parent as TabbedPage;
                parent.CurrentPage = parent.Children[0];
            }));
            EventButton.GestureRecognizers.Add(new TapGestureRecognizer(sender =>
            {
                var parent = this.Parent as TabbedPage;
                parent.CurrentPage = parent.Children[1];
            })); 
            ProfileButton.GestureRecognizers.Add(new TapGestureRecognizer(sender =>
            {
                var parent = this.Parent as TabbedPage;
                parent.CurrentPage = parent.Children[2];
            })); 
            ModifyButton.GestureRecognizers.Add(new TapGestureRecognizer(sender =>
            {
                var parent = this.Parent as TabbedPage;
                parent.CurrentPage = parent.Children[3];
            }));

            // The custom bottom tab bar is removed from the pagina layout on Windows, WinPhone and
            // Other platforms.
            if (Device.OS==TargetPlatform.Windows || Device.OS==TargetPlatform.WinPhone || Device.OS==TargetPlatform.Other)
            {
                pagina.Children.Remove(BottomTab);
            } 

            picker = DependencyService.Get<IGalleryImageService>();

            ProfileImage.GestureRecognizers.Add(new TapGestureRecognizer(sender =>
            {
                SelectPhoto();
            }));

            var rank = User.Rank;

            // Only rank "r0" keeps AdminButton, while both "adm" and "r0" keep AdminStack. For
            // example, "adm" hides the button but shows the stack, and "usr" hides both.
            if(rank != "r0")
            {
                AdminButton.IsVisible = false;
            }


            if (rank != "adm" && rank != "r0")
            {
                AdminStack.IsVisible = false;
            }
        }

        public async void TakePhoto()
        {
            
        }

        public async void SelectPhoto()
        { 
            image = null;
            try
            {
                picker.ImageSelected -= imageSelected;
                // Accepts only images whose ClassId equals "0", the same value passed to
                // SelectImage below.
                picker.ImageSelected += imageSelected = (o, imageSourceEventArgs) =>
                {
                    if (imageSourceEventArgs.ImageSource.ClassId.Equals("0"))
                    {
                        ProfileImage.Source = imageSourceEventArgs.ImageSource;
                    }
                };
                picker.SelectImage(0);

            }
            catch (Exception)
            {
            }
        }

        public async void PerformOptions(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new OptionsPage());
        }

        public async void PerformLogout(object sender, EventArgs e)
        {
            var pictureProfile = DependencyService.Get<ISaveAndLoad>();
            // Login is inserted just below the parent TabLayout, and PopToRootAsync then pops
            // every page above the root. If the TabLayout was the root, Login becomes the only
            // page left. The cast throws if Parent is not a TabLayout.
            pictureProfile.DeleteFile("Profile.txt");
            Navigation.InsertPageBefore(new Login(), (TabLayout)Parent);
            Navigation.PopToRootAsync();

        }

        public async void AddEvent(object sender, EventArgs e)
        {
            // Rank "usr" gets the non-premium form, and every other rank gets AddEvent.
            if(User.Rank == "usr")
            {
                await Navigation.PushAsync(new AddEventNonPremium());
            }
            else
            {
                await Navigation.PushAsync(new AddEvent());
            }
        }

        public async void ManageEvents(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ManageEvents());
        }

        public async void Admin(object sender, EventArgs e)
        {
            // Each admin handler opens the same AdminForm modally and differs only in the
            // AdminMode value it passes.
            await Navigation.PushModalAsync(new AdminForm(AdminConnections.AdminMode.MAKE_ADMIN));
        }

        public async void Upgrade(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new AdminForm(AdminConnections.AdminMode.UPGRADE_PREMIUM));
        }

        public async void Downgrade(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new AdminForm(AdminConnections.AdminMode.DOWNGRADE_USER));
        }

        public async void Ban(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new AdminForm(AdminConnections.AdminMode.BAN));
        }

        public async void Activate(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new AdminForm(AdminConnections.AdminMode.ACTIVATE));
        }

        public async void Deactivate(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new AdminForm(AdminConnections.AdminMode.DEACTIVATE));
        }


    }
}
