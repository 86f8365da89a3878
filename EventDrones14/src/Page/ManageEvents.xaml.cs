/*
 * Shows the current user's own scheduled events and offers navigation to add, manage and switch
 * tabs. The constructor keeps one of two list views depending on the platform, wires tap images to
 * tabs of the parent TabbedPage and starts an asynchronous fetch. PopulateViewCell asks
 * ScheduleEventsConnection for events and rebinds both lists to a fresh collection whatever the
 * outcome. The activity indicator follows the page's IsBusy, set true before each fetch and false
 * after it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EventDrones1._4.Connections;
using EventDrones1._4.Model;

namespace EventDrones1._4.Page
{
    public partial class ManageEvents : ContentPage
    {
        ScheduleEventsConnection myConnection;
        ObservableCollection<Event> lista;
        public ManageEvents()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The bar is hidden first and re-shown only on iOS, so every other platform ends with
            // no navigation bar.
            if (Device.OS == TargetPlatform.iOS) { NavigationPage.SetHasNavigationBar(this, true); }
            if (Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.iOS)
            {
                // Phones keep EventList and desktop-type platforms keep EventListWin, so only one
                // list remains in listsParent.
                listsParent.Children.Remove(EventListWin);
            }
            if (Device.OS == TargetPlatform.Other ||
                Device.OS == TargetPlatform.Windows ||
                Device.OS == TargetPlatform.WinPhone)
                {
                    listsParent.Children.Remove(EventList);
                }
            // Each tap image selects a fixed tab index (0 to 3), so the page must sit directly
            // inside a TabbedPage with at least four children.
            ChangeMapButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(sender =>
                {
                    var tabs = this.Parent as TabbedPage;
                    tabs.CurrentPage = tabs.Children[0];
                })
            });
            EventButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(sender =>
                {
                    var tabs = this.Parent as TabbedPage;
                    tabs.CurrentPage = tabs.Children[1];
                })
            });
            ProfileButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(sender =>
                {
                    var tabs = this.Parent as TabbedPage;
                    tabs.CurrentPage = tabs.Children[2];
                })
            });
            ModifyButton.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(sender =>
                {
                    var tabs = this.Parent as TabbedPage;
                    tabs.CurrentPage = tabs.Children[3];
                })
            });
            // The indicator binds to this page, not to the event list, so its visibility tracks
            // the page's own IsBusy.
            Wheel.BindingContext = this;
            Wheel.SetBinding(ActivityIndicator.IsVisibleProperty,
                                     "IsBusy",
                                     BindingMode.OneWay);
            IsBusy = true;
            PopulateViewCell();
            // PopulateViewCell is not awaited, so these bindings run before the fetch finishes;
            // PopulateViewCell rebinds both lists when it completes.
            EventList.BindingContext = lista;
            EventListWin.BindingContext = lista;
            RefreshButton.Clicked +=delegate(object e, EventArgs m)
            {
                Refresh();
            };
        }
        async public void AddEvent(object sender, EventArgs e)
        {
            // Users whose Rank is exactly "usr" get the non-premium page; any other rank gets the
            // full one.
            if (User.Rank == "usr")
            {
                await Navigation.PushAsync(new AddEventNonPremium());
            }
            else
            {
                await Navigation.PushAsync(new AddEvent());
            }
        }
        public async void Refresh()
        {
           IsBusy = true;
           PopulateViewCell();
        }
        /// <summary>
        /// Requests only owned events (ownedOnly = 1) from now until five years later within a
        /// distance of 100000, replacing lista with a new collection rather than editing it.
        /// </summary>
        async private void PopulateViewCell()
        {
            myConnection = new ScheduleEventsConnection();
            string auth = Model.User.Auth;
            DateTime minDate = DateTime.Now;
            DateTime maxDate = minDate.AddYears(5);
            int maxDistance = 100000;
            int ownedOnly = 1;
            Boolean result = await myConnection.GetScheduleEvent(auth, minDate, maxDate, maxDistance, ownedOnly, Double.NaN, Double.NaN);
            if (result == true)
            {
                lista = new ObservableCollection<Event>(myConnection.Events);
                EventList.BindingContext = lista;
            }
            else if (myConnection.ErrorsList != null)
            {
                lista = new ObservableCollection<Event>();
                EventList.BindingContext = lista;
            }
            else
            {
                await DisplayAlert("Error", "Connection error. Please try again.", "Yes");
                lista = new ObservableCollection<Event>();
                EventList.BindingContext = lista;
            }
            // Set after all three branches, so the desktop list always gets the same collection as
            // EventList.
            EventListWin.BindingContext = lista;
            IsBusy = false;
            OnPropertyChanged("IsBusy");
        }
        async public void ManageSingleEvent(object sender, EventArgs e)
        {
            if (User.Rank == "usr")
            {
                // The selection is read from EventListWin and cast to Event before being handed to
                // the manage page.
                await Navigation.PushAsync(new SingleEventManageNonPremium((Event) this.EventListWin.SelectedItem));
            }
            else
            {
                await Navigation.PushAsync(new SingleEventManage((Event)this.EventListWin.SelectedItem));
            }
        }
    }
}
