/*
 * Builds the main tabbed screen with four pages: people map, events, profile and event management,
 * in that order. It hides the navigation bar and sets a fixed background colour.
 */
using Xamarin.Forms;

namespace EventDrones1._4.Page
{
    public class TabLayout : TabbedPage
    {
        public TabLayout()
        {
            PeopleMap myPeopleMap = new PeopleMap { Title = "People", Icon = "map.png" };
            EventView myEventView = new EventView { Title = "Events", Icon = "events.png" };
            ProfileManagment myProfile = new ProfileManagment { Title = "Profile", Icon = "profile.png" };
            // Unlike the other three tabs, this one gets no icon.
            ManageEvents myManageEvent = new ManageEvents { Title = "Manage" };
  
            Children.Add(myPeopleMap);
            Children.Add(myEventView);
            Children.Add(myProfile);
            Children.Add(myManageEvent);
            NavigationPage.SetHasNavigationBar(this, false);
            // RGB 255, 231, 186 is a light peach tone.
            this.BackgroundColor = Color.FromRgb(255, 231, 186);
        }
    }
}
