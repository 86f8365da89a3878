/*
 * ListView that opens an EventBoard for a selected Event, but only while a handler is subscribed
 * to ItemSelected.
 */
using Xamarin.Forms;
using System;
using EventDrones1._4.Model;
using EventDrones1._4.Page;

namespace EventDrones1._4
{
	public class ListViewToRender: ListView{
		public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

		/// <summary>
		/// pinScrolling and position are set by ExtendedEventMap.scrollList, which stores the
		/// chosen index here.
		/// </summary>
		public bool pinScrolling;

		public int position;

		public async void ViewSingleEvent(object sender, EventArgs e){
			Event chosenEvent = (Event)sender;
			await Navigation.PushAsync (new EventBoard (chosenEvent));
		}

		public void NotifyItemSelected(object item){
			if (ItemSelected != null) {
				ViewSingleEvent (item, null);
			}
		}

	}
}
