/*
 * Shows upcoming events on a custom map and in a list, and shows a second map of user positions
 * grouped by address. The constructor wires the tab-switch taps and removes the layout pieces
 * meant for other platforms. It then swaps the designed map for an ExtendedEventMap and starts
 * centering, event loading and people loading without waiting for any of them. PopulateViewCell
 * queries events around the device position, or with NaN coordinates when location fails. It
 * replaces lista, rebuilds the pins and rebinds both lists. Refresh reruns it. IsBusy drives the
 * Wheel indicator, and a pin or list selection opens a detail page chosen by the event's Official
 * value.
 */
using EventDrones1._4.Connections;
using EventDrones1._4.Model;
using Plugin.Geolocator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace EventDrones1._4.Page
{
	public partial class EventView : ContentPage
	{
		Geocoder geoCoder;
		/// <summary>
		/// Starts at 1000 but is overwritten from Options.eventDistance at the start of every
		/// PopulateViewCell, before it is sent as the distance limit.
		/// </summary>
		int _maxDistance = 1000;
		private ScheduleEventsConnection myConnection;
		/// <summary>
		/// A new collection replaces this on every load instead of being edited, so both lists'
		/// BindingContext must be reassigned after each load to show it.
		/// </summary>
		private ObservableCollection<Event> lista;
		public ExtendedEventMap map;
		public Map peopleMap;
		public int PageType = 1;
		public EventView()
		{
			geoCoder = new Geocoder();
			InitializeComponent();
			
			NavigationPage.SetHasNavigationBar(this, false);

			//Navigation bar everywhere except Android
			if(Device.OS != TargetPlatform.Android)
				NavigationPage.SetHasNavigationBar(this, true);

            // Each tap switches the parent TabbedPage's selected child by index (0 here, 2 for
            // profile, 3 for modify), so this page must be a direct child of a TabbedPage with at
            // least four children.
            ChangeMapButton.GestureRecognizers.Add(new TapGestureRecognizer(sender =>
			 {
				 var parent = (Parent as TabbedPage);
				 parent.CurrentPage = parent.Children[0];
			 }));

            // Runs the same reload as Refresh; the nulls are fine because Refresh ignores sender
            // and args.
            EventButton.GestureRecognizers.Add(new TapGestureRecognizer(sender => {
                Refresh(null, null);
            }));

            ProfileButton.GestureRecognizers.Add(new TapGestureRecognizer(sender =>
			 {
				 var parent = (Parent as TabbedPage);
				 parent.CurrentPage = parent.Children[2];
			 }));

            ModifyButton.GestureRecognizers.Add(new TapGestureRecognizer(sender =>
			 {
				 var parent = (Parent as TabbedPage);
				 parent.CurrentPage = parent.Children[3];
			 }));
#region Windows hacks
			//Layout hack for windows
			if (Device.OS == TargetPlatform.Windows || Device.OS == TargetPlatform.WinPhone || Device.OS == TargetPlatform.Other) {
				// Only one event list survives per platform: Windows-like targets keep
				// EventListWin and lose the bottom tab bar, while Android and iOS keep EventList.
				// Both lists still receive a BindingContext later.
				this.pagina.Children.Remove(BottomTab);
				this.listsParent.Children.Remove(EventList);
			}

			//Layout hack for mobiles
			if (Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.iOS) {
				this.listsParent.Children.Remove(EventListWin);
			}
#endregion Windows hacks

			//Binding Wheel
			Wheel.BindingContext = this;
			// Because the binding source is the page, the wheel stays visible until
			// PopulateViewCell sets IsBusy back to false.
			Wheel.SetBinding (ActivityIndicator.IsVisibleProperty, "IsBusy");
			this.IsBusy = true;

			//Remove Map before adding ExtendedEventMap
			MapLayout.Children.Remove(EventViewMap);

			//Adding ExtendedEventMap
			map = new ExtendedEventMap{
				IsShowingUser = true,
				HeightRequest = 200,
				WidthRequest = 200,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			map.MapType= Model.Options.mapType;

			// Publishes this instance through the static Options so other code can reach it;
			// constructing another EventView overwrites it.
			Model.Options.eventView = this;

			//Adding List to map, so it can be modified when updating PIs
			map.list = EventList;

			MapLayout.Children.Add (map);
			// CenterMap is async void, so the constructor goes on to load events while location
			// lookup is still pending.
			CenterMap();

			this.IsBusy = true;

			// Not awaited, so lista may still be null when it is bound just below;
			// PopulateViewCell rebinds both lists once its data arrives.
			PopulateViewCell ();
			// Options.peopleMap must already be set before this page is constructed, or this
			// dereference fails.
			peopleMap = Model.Options.peopleMap.map;
			PopulatePeople ();

			EventListWin.BindingContext = lista;
			EventList.BindingContext = lista;

		}

        /// <summary>
        /// Asks PeopleConnection for positions, then groups people sharing an address into one pin
        /// placed at the first member's position and labelled with the count, e.g. three people at
        /// one address give "3 Users" and one gives "1 User". On failure the old pins stay, because
        /// Clear runs only on success.
        /// </summary>
        async Task<bool> PopulatePeople()
        {
            var loggedUser = EventDrones1._4.Model.User.Auth;
            var conn = new PeopleConnection();
            var retrieved = await conn.RetrievePeople(loggedUser);
            var people = conn.peoplePosition;

            if (retrieved == false)
            {
                // Expects ErrorList to hold at least one entry when retrieval fails, since First
                // throws on an empty sequence.
                await DisplayAlert(conn.ErrorList.First().Key, conn.ErrorList.First().Value, "Ok");
            }
            else
            {
                //Groupare per indirizzo
                var pers_byAddress = people.GroupBy(p => p.address).ToList();
                peopleMap.Pins.Clear();
                foreach (var gruppo in pers_byAddress)
                {
                    Pin temp = new Pin();
                    temp.Position = gruppo.First().position;
                    temp.Label = gruppo.Count().ToString() + " User" + (gruppo.Count() > 1 ? "s" : "");
                    peopleMap.Pins.Add(temp);
                }
            }

            return retrieved;
        }


		private async void CenterMap()
		{
            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 2000;

                // Waits at most 5 seconds for a fix with a desired accuracy of 2000 metres, then
                // shows a 1 km radius around it.
                var position = await locator.GetPositionAsync(timeoutMilliseconds: 5000);

                var span = MapSpan.FromCenterAndRadius(new Position(position.Latitude, position.Longitude), Distance.FromKilometers(1));
                map.MoveToRegion(span);
            }
            catch (Exception e)
            {
                // The alert appears only while this page is the selected tab at index 1, so a
                // failure behind another tab is silent.
                if (this.Parent as TabbedPage != null && (this.Parent as TabbedPage).CurrentPage == (this.Parent as TabbedPage).Children[1])
                {
                    await DisplayAlert("Location error.", "Unable to retrieve GPS location.", "Ok");
                }
            }
		}

        /// <summary>
        /// Used to view list event in single view
        /// </summary>
        /// <param name="sender">Listview</param>
        /// <param name="e">Args list</param>
        public async void ViewSingleEvent(Object sender, EventArgs e)
        {
            // Reads the selection from EventListWin, not from sender. An Official value of 1 opens
            // SingleEventView, and any other value opens the non-premium view.
            Event _selectedEvent = (EventDrones1._4.Model.Event)EventListWin.SelectedItem;
            
            if (_selectedEvent.Official == 1)
                await this.Navigation.PushAsync(new SingleEventView(_selectedEvent));
            else
                await this.Navigation.PushAsync(new SingleEventViewNonPremium(_selectedEvent));
        }

        /// <summary>
        /// Used to refresh event list
        /// </summary>
        /// <param name="sender">Active table</param>
        /// <param name="e">Event objects</param>
        public async void Refresh(Object sender, EventArgs e)
        {
            // Shows the wheel before reloading; PopulateViewCell hides it again when done.
            this.IsBusy = true;
            await PopulateViewCell();
        }

        /// <summary>
        /// Used to populate the events list and create pin on map
        /// </summary>
        /// <returns></returns>
		async Task<bool> PopulateViewCell()
		{
			// A fresh connection per load means Events and ErrorsList reflect only this request.
			myConnection = new ScheduleEventsConnection ();

			String _auth = User.Auth;
			var _begin = DateTime.Now;
			// The query window runs from now to five years ahead.
			var _end = _begin.AddYears (5);
			_maxDistance = Options.eventDistance;
			int _ownedOnly = 0;

			bool trovati;

			try 
			{
				var locator = CrossGeolocator.Current;
				locator.DesiredAccuracy = 2000;

				var position = await locator.GetPositionAsync(timeoutMilliseconds: 5000);

				trovati = await myConnection.GetScheduleEvent (_auth, _begin, _end, _maxDistance, _ownedOnly, position.Latitude, position.Longitude);
			}
			catch {
				// Any failure getting a position, such as the 5 second timeout, resends the same
				// query with NaN coordinates.
				trovati = await myConnection.GetScheduleEvent (_auth, _begin, _end, _maxDistance, _ownedOnly, double.NaN, double.NaN);
			}

			if (trovati)
			{
				// Events are sorted by Begin ascending, and each pin label is the event's index in
				// this order, e.g. the earliest event is labelled "0".
				lista = new ObservableCollection<Event> (myConnection.Events.OrderBy (e => e.Begin));

				//Clearing pins
				map.Pins.Clear();

				for (int i = 0; i < lista.Count; i++) 
				{
					Pin temp = new Pin ();

					temp.Position = new Position(lista[i].Latitude, lista[i].Longitude);
					temp.Address = lista[i].Address;
					temp.Label = i.ToString();
					map.Pins.Add (temp);

				}

			} else
			{
				//if there's no internet connection not even this function is async. So i should control if errorlist is set
				//if not set, connection is unavailable
				//It isn't set so i can't use "ErrorList.Any()"
				if (myConnection.ErrorsList == null)
				{
					// The alert appears only when ErrorsList is null; if the server returned
					// errors, the page just shows an empty list and no message.
					await DisplayAlert("Error", "Connection error. Please try again.", "Yes");
				}
				lista = new ObservableCollection<Event> ();
				//Clearing pins
				map.Pins.Clear();
				
				EventList.BindingContext = lista;
			}

			map.addPins (lista);

			this.IsBusy = false;

            //Assign again some objects because using lists
			EventList.BindingContext = lista;
			EventListWin.BindingContext = lista;

			// IsBusy was just set to false, so this returns false after both success and failure.
			return this.IsBusy;
		}

		public void pinClicked(System.Object sender, EventArgs args)
		{
			var pin = sender as Pin;
			// Expects the clicked Pin's BindingContext to be an Event; its Official value picks
			// the detail page as in ViewSingleEvent.
			EventDrones1._4.Model.Event _tempEvent = (EventDrones1._4.Model.Event)pin.BindingContext;

			if (_tempEvent.Official == 1)
				this.Navigation.PushAsync (new SingleEventView (_tempEvent));
			else
				this.Navigation.PushAsync (new SingleEventViewNonPremium (_tempEvent));
		}
	}
}
