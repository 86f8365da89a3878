/*
 * Keeps app-wide settings in static properties and stores the map type and event distance as text
 * files through the platform ISaveAndLoad service. LoadOptions reads both files, creating them
 * with defaults when they are absent. SaveOptions writes both values back, then applies the map
 * type to the maps of the eventView and peopleMap pages and refreshes the event list. Both page
 * properties are dereferenced there, so they must be assigned before SaveOptions is called.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using EventDrones1._4.Page;

namespace EventDrones1._4.Model
{
    public class Options
    {
        public static MapType mapType
        {
            get;
            set;
        }

        /// <summary>
        /// Comparer used to order events; nothing here reads or writes it.
        /// </summary>
        public static Comparer<Event> orderEvent
        {
            get;
            set;
        }

        /// <summary>
        /// Event search distance; the default stored on first load is 15000, with no unit given in
        /// this code.
        /// </summary>
        public static int eventDistance
        {
            get;
            set;
        }

        public static EventView eventView
        {
            get;
            set;
        }

        public static PeopleMap peopleMap
        {
            get;
            set;
        }

        public static void LoadOptions()
        {
            ISaveAndLoad saver = DependencyService.Get<ISaveAndLoad>();
            LoadMap(saver);
            LoadDistance(saver);
        }

        public static void SaveOptions()
        {
            ISaveAndLoad saver = DependencyService.Get<ISaveAndLoad>();
            // Stored via enum ToString, which gives the names LoadMap matches, such as "Hybrid".
            saver.SaveText("map.opt", mapType.ToString());
            saver.SaveText("distance.opt", eventDistance.ToString());
            eventView.map.MapType = mapType;
            peopleMap.map.MapType = mapType;
            eventView.Refresh(null, null);
        }

        private static void LoadMap(ISaveAndLoad loader)
        {
            if (loader.FileExists("map.opt"))
            {
                // Text other than the three known names leaves mapType unchanged.
                switch (loader.LoadText("map.opt"))
                {
                    case "Street": mapType = MapType.Street; return;
                    case "Satellite": mapType = MapType.Satellite; return;
                    case "Hybrid": mapType = MapType.Hybrid; return;
                    default: return;
                }
            }
            else
            {
                // Writes the default and calls itself once more; the second call finds the file
                // and sets Street.
                loader.SaveText("map.opt", "Street");
                LoadMap(loader);
            }
        }

        private static void LoadDistance(ISaveAndLoad loader)
        {
            if (loader.FileExists("distance.opt"))
            {
                // Convert.ToInt32 throws FormatException if the stored text is not a whole number.
                eventDistance = Convert.ToInt32(loader.LoadText("distance.opt"));
            }
            else
            {
                loader.SaveText("distance.opt", "15000");
                LoadDistance(loader);
            }
        }
    }
}
