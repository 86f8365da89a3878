/*
 * Links map marker taps to ExtendedEventMap. OnElementChanged asks the native MapView for its
 * GoogleMap, and OnMapReady keeps it and subscribes to MarkerClick. Each tap then sends the
 * marker's title to the element's scrollList.
 */
using Android.Gms.Maps;
using Android.Runtime;
using EventDrones1._4;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Maps;
using Xamarin.Forms;
[assembly: ExportRenderer(typeof(ExtendedEventMap), typeof(EventDrones1._4.Droid.ExtendedEventMapRenderer))]

namespace EventDrones1._4.Droid
{
    public class ExtendedEventMapRenderer : MapRenderer, IOnMapReadyCallback
    {
        GoogleMap map;

        public void OnMapReady(GoogleMap googleMap)
        {
            map = googleMap;

            if (map != null)
                map.MarkerClick += googleMap_MarkerClick;
        }

        void googleMap_MarkerClick(object sender, GoogleMap.MarkerClickEventArgs e)
        {
			((ExtendedEventMap)Element).scrollList (e.Marker.Title);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {

            // Unsubscribing before the base call keeps a replaced map from still sending taps to
            // this renderer.
            if (map != null)
                map.MarkerClick -= googleMap_MarkerClick;

            base.OnElementChanged(e);

            if (Control != null)
            {
                ((MapView)Control).GetMapAsync(this);
            }
        }
    }
}
