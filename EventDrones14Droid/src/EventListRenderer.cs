/*
 * Renders EventListToRender with the native Android list, using CustomEventAdapter for rows and a
 * 2 pixel black divider. Any property change on the element replaces the adapter, so a new
 * BindingContext is read again. A row tap is passed back to the element as the matching Event.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using EventDrones1._4.Model;
using System.Collections.ObjectModel;
using Android.App;
using Android.Graphics.Drawables;
[assembly: ExportRenderer(typeof(EventListToRender), typeof(EventDrones1._4.Droid.EventListRenderer))]


namespace EventDrones1._4.Droid
{
	public class EventListRenderer : ListViewRenderer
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
				// The Forms context is cast to Activity because the adapter inflates rows through
				// its LayoutInflater.
				Control.Adapter = new CustomEventAdapter (Xamarin.Forms.Forms.Context as Activity, e.NewElement as EventListToRender);
				Control.ItemClick += OnItemClick;

			}
		}
		public void scrolling (int position){
			var result = (Android.Views.View)Control.Adapter.GetItem (position);
			result.SetBackgroundColor  (Android.Graphics.Color.Wheat);

		}

		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);
			Control.Adapter = new CustomEventAdapter (Xamarin.Forms.Forms.Context as Activity, Element as EventListToRender);
		}


		/// <summary>
		/// The tapped position is lowered by one before indexing the bound collection, so position
		/// 3 selects the item at index 2.
		/// </summary>
		private void OnItemClick (object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
		{
			((EventListToRender)Element).NotifyItemSelected (((ObservableCollection<Event>)((EventListToRender)Element).BindingContext) [e.Position-1]);

		}
	}
}
