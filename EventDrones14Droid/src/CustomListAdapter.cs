/*
 * Builds event rows for ListViewToRender from its bound ObservableCollection<Event>, using a
 * highlighted layout for events whose IsScrolled is set. Each built view is kept by position in
 * views. GetItem uses that list to reset every kept row to white and return the one asked for.
 */
using Android.Widget;
using Android.App;
using Android.Views;
using System.Collections.ObjectModel;
using EventDrones1._4.Model;
using EventDrones1._4;
using System;
using Android.Graphics;

namespace EventDrones1._4.Droid
{
	public class CustomListAdapter :BaseAdapter
	{
		readonly Activity context;
		public ObservableCollection<Android.Views.View> views = new ObservableCollection<Android.Views.View> ();

		public override int Count{ 
			get {
				if (eventi != null)
					return eventi.Count;
				return 0;
			}
		}

		ObservableCollection<Event> eventi = new ObservableCollection<Event> ();
		public CustomListAdapter(Activity context, ListViewToRender view) : base ()
		{
			this.context = context;
			eventi = view.BindingContext as ObservableCollection<Event>;
		}

		public override long GetItemId (int position) 
		{ 
			return position;
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{ 
			Event item = eventi [position];

			View view = convertView;


			// A fresh row is inflated on every call instead of reusing convertView, so the layout
			// always matches the event's current IsScrolled value.
			if (item.IsScrolled == false) {
				
				view = context.LayoutInflater.Inflate (Resource.Layout.event_row, null);
			} else {
				view = context.LayoutInflater.Inflate (Resource.Layout.event_row_selected, null);

			}

			view.FindViewById<TextView> (Resource.Id.club_name).Text = item.ClubName;
			view.FindViewById<TextView> (Resource.Id.address).Text = item.Address;
			view.FindViewById<TextView> (Resource.Id.begin).Text = item.Begin.ToString ("yyyy-MM-dd HH:mm");

			// Pads views with nulls until the position is a valid index: at position 5 with 2
			// entries, four nulls are added and then index 5 is set.
			while (views.Count <= position)
				views.Add (null);
			views [position] = view;

			return view;

		}
		public Event GetEvent(int position) 
		{ 
			return eventi [position];
		}

		public override Java.Lang.Object GetItem (int position)
		{ 
			foreach (View view in this.views) {
				if (view != null)
					view.SetBackgroundColor (Color.White);
			}

			return views [position];
		}
	}
}
