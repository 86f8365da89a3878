/*
 * ListView that opens a management page for a selected Event, using the non-premium page when
 * User.Rank is "usr".
 */
using Xamarin.Forms;
using System;
using EventDrones1._4.Model;
using EventDrones1._4.Page;

namespace EventDrones1._4
{
	public class EventListToRender: ListView{
		public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
		public async void ManageSingleEvent(object sender, EventArgs e){
				
			if (User.Rank == "usr") {
				await Navigation.PushAsync (new SingleEventManageNonPremium ((Event)sender));
			}else{
				await Navigation.PushAsync (new SingleEventManage ((Event)sender));
			}
		}

		/// <summary>
		/// Navigates only while some handler is subscribed to ItemSelected; the item must be an
		/// Event.
		/// </summary>
		public void NotifyItemSelected(object item){
			if (ItemSelected != null) {
				ManageSingleEvent (item, null);
			}
		}
	}
}
