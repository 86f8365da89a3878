// Stand-in for Xam.Plugin.Geolocator: answers with the phone's GPS fix, or fails as a timeout does.
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        Task<Position> GetPositionAsync(int timeoutMilliseconds);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorImplementation();

        class GeolocatorImplementation : IGeolocator
        {
            public double DesiredAccuracy { get; set; }

            /// <summary>
            /// Fails at once instead of waiting out the timeout, and ignores DesiredAccuracy, which
            /// the plugin uses.
            /// </summary>
            public Task<Position> GetPositionAsync(int timeoutMilliseconds)
            {
                var fix = StandInDevice.Gps();
                if (fix == null)
                    return Task.FromException<Position>(new TaskCanceledException("No GPS fix within " + timeoutMilliseconds + " ms"));
                return Task.FromResult(new Position { Latitude = fix.Item1, Longitude = fix.Item2 });
            }
        }
    }
}
