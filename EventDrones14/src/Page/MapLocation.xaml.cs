/*
 * Shows a map centred on the device position so a location can be picked, then hands that location
 * back when Done is pressed. The map is built only after a location attempt ends, either centred
 * on a one-kilometre span around the position or without a start span if locating throws. mapDone
 * copies the map's lastPosition into MapLastLocation and pops the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using EventDrones1._4.Model;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;

namespace EventDrones1._4.Page
{
    public partial class MapLocation : ContentPage
    {
        ExtendedMap map;
        MapSpan userLocation;
        public MapLocation()
        {
            InitializeComponent();
            //Hide the Navigation bar by default
            NavigationPage.SetHasNavigationBar(this, false);
            //If the device is iOs, show the Navigation bar
            if (Device.OS == TargetPlatform.iOS) { NavigationPage.SetHasNavigationBar(this, true); }

            IsBusy = true;
            Wheel.BindingContext = this;
            Wheel.SetBinding(ActivityIndicator.IsVisibleProperty,
                                     "IsBusy",
                                     BindingMode.OneWay);
            getUserLocation();
            DoneButton.Clicked += delegate(object e, EventArgs m)
            {
                mapDone();
            };
        }
        async public void getUserLocation()
        {

            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 200;
                // Asks for 200 accuracy with a 10000 timeout; any failure, such as a timeout or
                // refused permission, goes to the catch below.
                Plugin.Geolocator.Abstractions.Position pos = (await locator.GetPositionAsync(10000));
                userLocation = MapSpan.FromCenterAndRadius(new Xamarin.Forms.Maps.Position(pos.Latitude, pos.Longitude), Distance.FromKilometers(1));
                map = new ExtendedMap(userLocation)
                {
                    IsShowingUser = true,
                    HeightRequest = 300,
                    WidthRequest = 600,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
            }
            catch (Exception)
            {
                map = new ExtendedMap
                {
                    IsShowingUser = true,
                    HeightRequest = 300,
                    WidthRequest = 600,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
            }
            // The saved map type from Options is applied in both branches before the map is shown.
            map.MapType = Options.mapType;
            MapStack.Children.Add(map);
            IsBusy = false;
        }
        async public void mapDone()
        {
            // Done pressed before the map exists does nothing, so no location is written while
            // loading.
            if (map == null)
                return;
            MapLastLocation.lastPosition = map.lastPosition;   
            await Navigation.PopAsync();
        }
    }
}
