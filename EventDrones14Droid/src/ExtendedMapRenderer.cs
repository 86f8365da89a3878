/*
 * Passes taps on the map surface of an ExtendedMap to its OnTap as a Forms Position; the GoogleMap
 * arrives through OnMapReady after OnElementChanged requests it.
 */
using Android.Gms.Maps;
using Android.Runtime;
using EventDrones1._4;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Maps;
using Xamarin.Forms;
[assembly: ExportRenderer(typeof(ExtendedMap), typeof(EventDrones1._4.Droid.ExtendedMapRenderer))]

namespace EventDrones1._4.Droid
{
	public class ExtendedMapRenderer : MapRenderer, IOnMapReadyCallback
	{
		GoogleMap map;

		public void OnMapReady(GoogleMap googleMap)
		{
			map = googleMap;

			if (map != null)
				map.MapClick += googleMap_MapClick;
		}

		void googleMap_MapClick(object sender, GoogleMap.MapClickEventArgs e)
		{
			((ExtendedMap)Element).OnTap (new Position (e.Point.Latitude, e.Point.Longitude));
		}

		protected override void OnElementChanged(ElementChangedEventArgs<View> e)
		{

			// Removes the tap handler from the previous map before a new one is requested, so taps
			// are not reported twice.
			if (map != null)
				map.MapClick -= googleMap_MapClick;

			base.OnElementChanged (e);

			if (Control != null)
			{
				((MapView)Control).GetMapAsync(this);
			}
		}
	}
}
