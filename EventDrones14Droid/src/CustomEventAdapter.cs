/*
 * Supplies Android list rows for the events in the view's BindingContext, filling each row with
 * club name, address and begin date. If the BindingContext is not an ObservableCollection<Event>,
 * the collection is null and Count reports zero rows.
 */
using Android.Widget;
using Android.App;
using Android.Views;
using System.Collections.ObjectModel;
using EventDrones1._4.Model;
using EventDrones1._4;

namespace EventDrones1._4.Droid
{
	public class CustomEventAdapter :BaseAdapter
	{
		readonly Activity context;

		public override int Count{ 
			get {
				if (eventi != null)
					return eventi.Count;
				return 0;
			}
		}

		ObservableCollection<Event> eventi = new ObservableCollection<Event> ();
		public CustomEventAdapter(Activity context, EventListToRender view) : base ()
		{
			this.context = context;
			eventi = view.BindingContext as ObservableCollection<Event>;
		}

		public override long GetItemId (int position) 
		{ 
			return position;
		}

		/// <summary>
		/// Reuses a recycled row when one is given and inflates event_row only otherwise; the begin
		/// date is shown without a time.
		/// </summary>
		public override View GetView (int position, View convertView, ViewGroup parent)
		{ 
			Event item = eventi [position];

			View view = convertView;
			if (view == null) {
				view = context.LayoutInflater.Inflate (Resource.Layout.event_row, null);
			}

			view.FindViewById<TextView> (Resource.Id.club_name).Text = item.ClubName;
			view.FindViewById<TextView> (Resource.Id.address).Text = item.Address;
			view.FindViewById<TextView> (Resource.Id.begin).Text = item.Begin.ToString ("yyyy-MM-dd");

			return view;
		}
		public Event GetEvent(int position) 
		{ 
			return eventi [position];
		}

		/// <summary>
		/// Always returns null, so callers use GetEvent to get a row's event.
		/// </summary>
		public override Java.Lang.Object GetItem (int position)
		{ 
			return null;
		}
	}
}
