/*
 * Map that reorders the events bound to a companion ListViewToRender so a chosen one comes first,
 * rebuilds one pin per event and scrolls the list to it. The list field must be set, with an
 * ObservableCollection<Event> as its BindingContext, before scrollList runs.
 */
using System;
using Xamarin.Forms.Maps;
using EventDrones1._4.Model;
using System.Collections.ObjectModel;

namespace EventDrones1._4
{
	public class ExtendedEventMap: Map
	{
		public ObservableCollection<Event> eventi;
		public Xamarin.Forms.StackLayout onTouchLayout;
		public ExtendedEventMap trucco;
		public ListViewToRender list;
		public event EventHandler<TapEventArgs> tap;

		public ExtendedEventMap () : base() {
			
		}

		public ExtendedEventMap (MapSpan region) : base(region) {
			
		}

		public void addPins(ObservableCollection<Event> events){
			eventi = events;
		}

		/// <summary>
		/// position must parse as an integer inside the list's range, so an empty list or an
		/// out-of-range index throws. Example: [A,B,C,D] with "2" becomes [C,B,A,D] with C marked
		/// scrolled, and the pins are labelled "0" to "3" in that new order.
		/// </summary>
		public void scrollList(String position){
			int pos = Int32.Parse (position);
			list.pinScrolling = true;
			list.position = pos;
			// These are fresh copies, so IsScrolled is set on a copy and not on the objects the
			// list held before.
			ObservableCollection<Event> copia = new ObservableCollection<Event> ();
			foreach (Event ev in list.BindingContext as ObservableCollection<Event>) {
				copia.Add (new Event (ev.EventId,ev.Begin,ev.End,ev.Address,ev.Latitude,ev.Longitude,ev.Official,ev.ClubName,ev.UserLimit,ev.DroneLimit,ev.Subscription,ev.Transmitter,ev.Power,ev.WeldingPlatform,ev.DistanceFromHome, ev.Description, ev.Email, ev.Pdf, ev.imageUri,ev.ImSubscribed));
			}
			Event chosenEvent = copia [pos];
			chosenEvent.IsScrolled = true;
			Event firstEv = copia [0];
			copia [0] = chosenEvent;
			copia [pos] = firstEv;
			this.Pins.Clear ();
			for (int i = 0; i < copia.Count; i++) {
				Pin temp = new Pin ();
				temp.Position = new Position (copia [i].Latitude, copia [i].Longitude);
				temp.Address = copia [i].Address;
				temp.Label = i.ToString ();
				this.Pins.Add (temp);
			}
			list.BindingContext = copia;
			chosenEvent = (list.BindingContext as ObservableCollection<Event>) [0];
			list.ScrollTo (chosenEvent, Xamarin.Forms.ScrollToPosition.MakeVisible, true);
		}

	}
}
