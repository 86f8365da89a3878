// Stand-in for the events API server that the app calls; it is not the real server.
// Usage: EventsServer [--proxy-port N] [--cert FILE]   (N = 0 picks any free port)
using System.Globalization;
using System.Runtime.InteropServices;

namespace EventsServer;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        int proxyPort = 8877;
        string certFile = null;
        for (int i = 0; i < args.Length; i++)
        {
            bool hasValue = i + 1 < args.Length;
            if (args[i] == "--proxy-port" && hasValue
                && int.TryParse(args[++i], NumberStyles.None, CultureInfo.InvariantCulture, out proxyPort) && proxyPort <= 65535)
                continue;
            if (args[i] == "--cert" && hasValue)
            {
                certFile = args[++i];
                continue;
            }
            Console.Error.WriteLine("usage: EventsServer [--proxy-port N] [--cert FILE]");
            return 2;
        }

        StandInServer server;
        try
        {
            server = await StandInServer.StartAsync(proxyPort, certFile);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("events server stand-in could not start: " + e.Message);
            return 1;
        }

        var stop = new TaskCompletionSource();
        using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.TrySetResult(); });
        using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.TrySetResult(); });
        Console.WriteLine($"events server stand-in: proxy 127.0.0.1:{server.ProxyPort}, certificate {server.CertFile}");
        await stop.Task;
        await server.DisposeAsync();
        return 0;
    }
}
