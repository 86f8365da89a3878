/*
 * Edits two saved settings, map type through a picker and event distance through a slider. The
 * paired dictionaries translate between picker index and MapType (Street 0, Satellite 1, Hybrid
 * 2). Save writes both values to Options, persists them and pops the page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using EventDrones1._4.Model;

namespace EventDrones1._4.Page
{
    public partial class OptionsPage : ContentPage
    {
        Dictionary<MapType, int> type2ind = new Dictionary<MapType, int>();
        Dictionary<int, MapType> ind2type = new Dictionary<int, MapType>();
        public OptionsPage()
        {
            InitializeComponent();
            // Must run before the lookup below and only once, since Dictionary.Add throws on a
            // duplicate key.
            loadOptions();
            // A saved map type outside the three mapped values makes this lookup throw.
            typeMap.SelectedIndex = type2ind[Options.mapType];
            NavigationPage.SetHasNavigationBar(this, false);
            if (Device.OS == TargetPlatform.iOS) { NavigationPage.SetHasNavigationBar(this, true); }
            // Maximum is raised before Minimum is set, because a Slider rejects a Minimum above
            // its current Maximum.
            DistanceSlider.Maximum = 15000;
            DistanceSlider.Minimum = 100;
            DistanceSlider.Value = Options.eventDistance;
            DistanceSlider.ValueChanged += (object sender, ValueChangedEventArgs args) => {
                // The label shows the truncated value, for example 2500.7 becomes "2500Km", and
                // updates only after the slider moves.
                DistanceLabel.Text = ((int)args.NewValue).ToString() + "Km";
            };

        }
        public void loadOptions()
        {
            type2ind.Add(MapType.Street, 0);
            ind2type.Add(0, MapType.Street);
            type2ind.Add(MapType.Satellite, 1);
            ind2type.Add(1, MapType.Satellite);
            type2ind.Add(MapType.Hybrid, 2);
            ind2type.Add(2, MapType.Hybrid);
        }
        async public void Save(object sender, EventArgs e)
        {
            Options.mapType = ind2type[typeMap.SelectedIndex];
            // The cast truncates, matching what the label displayed.
            Options.eventDistance = (int)DistanceSlider.Value;
            Options.SaveOptions();
            await Navigation.PopAsync();
        }
    }
}
