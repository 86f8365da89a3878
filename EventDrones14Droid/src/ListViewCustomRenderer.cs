/*
 * Renders ListViewToRender with the native list, CustomListAdapter rows and a 2 pixel black
 * divider, and rebuilds the adapter on every element property change. A row tap goes back to the
 * element as the Event one position earlier in the bound collection. A scroll listener reacts to
 * the element's pinScrolling flag.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using EventDrones1._4.Model;
using System.Collections.ObjectModel;
using Android.App;
using Android.Graphics.Drawables;
[assembly: ExportRenderer(typeof(ListViewToRender), typeof(EventDrones1._4.Droid.ListViewCustomRenderer))]

namespace EventDrones1._4.Droid
{
	class ListViewCustomRenderer : ListViewRenderer
	{
		private object ev;

		protected override void OnElementChanged (ElementChangedEventArgs<Xamarin.Forms.ListView> e)
		{
			base.OnElementChanged (e);

			if (e.NewElement != null)
			{
				Control.DividerHeight = 2;
				ColorDrawable colorDrawable = new ColorDrawable ();
				colorDrawable.Color = Resources.GetColor (Android.Resource.Color.Black);
				Control.Divider = colorDrawable;
				Control.Adapter = new CustomListAdapter (Xamarin.Forms.Forms.Context as Activity, e.NewElement as ListViewToRender);
				Control.ItemClick += OnItemClick;
				// The flag is cleared after each scroll event, so a request set by the element is
				// acted on at most once.
				Control.Scroll += new System.EventHandler<Android.Widget.AbsListView.ScrollEventArgs> ((sender, args) => {
					var elem = Element as ListViewToRender;

					if(elem.pinScrolling)
						scrolling(elem.position);
					elem.pinScrolling = false;
					});

			}
		}
		public void scrolling(int position){
		}

		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);
			Control.Adapter = new CustomListAdapter (Xamarin.Forms.Forms.Context as Activity, Element as ListViewToRender);
		}


		/// <summary>
		/// As in the event list, tapped position 1 maps to index 0 of the bound collection.
		/// </summary>
		private void OnItemClick (object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
		{
			((ListViewToRender)Element).NotifyItemSelected (((ObservableCollection<Event>)((ListViewToRender)Element).BindingContext) [e.Position - 1]);

		}
	}
}
