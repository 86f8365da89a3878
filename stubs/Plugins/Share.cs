// Stand-in for Xam.Plugin.Share: prints what the phone's share sheet would send.
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public interface IShare
    {
        Task<bool> ShareLink(string url, string message = null, string title = null);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static IShare Current { get; } = new ShareImplementation();

        class ShareImplementation : IShare
        {
            public Task<bool> ShareLink(string url, string message = null, string title = null)
            {
                // Prints the link instead of opening the device's share sheet.
                StandInDevice.Print("[share] " + title + ": " + message + " " + url);
                return Task.FromResult(true);
            }
        }
    }
}
