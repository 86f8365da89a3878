// Stand-in seam for the three plugins (file picker, geolocator, share): on a phone each plugin talks
// to the device; here the phone stand-in fills these in when it starts.
using System;

namespace Plugin
{
    public static class StandInDevice
    {
        /// <summary>Asks the person at the screen a question and returns the line typed (null at the end of input).</summary>
        public static Func<string, string> Ask = question => null;

        /// <summary>Prints a line on the phone's screen.</summary>
        public static Action<string> Print = Console.WriteLine;

        /// <summary>The phone's GPS fix, or null when it has none.</summary>
        public static Func<Tuple<double, double>> Gps = () => null;
    }
}
