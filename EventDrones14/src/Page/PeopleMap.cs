/*
 * Builds a page without a navigation bar whose whole content is a map showing the user's position
 * in the map type from Options. The page registers itself as Options.peopleMap when it is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using EventDrones1._4.Model;

namespace EventDrones1._4.Page
{
    public class PeopleMap : ContentPage
    {
        public Map map;

        public PeopleMap()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            map = new Map
            {
                IsShowingUser = true,
                MapType = Options.mapType,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Content = map;
            Options.peopleMap = this;
        }
    }
}
