// Stand-in for the events API server that the app calls; it is not the real server.
// Hosts the API on two loopback ports (HTTP and HTTPS with a self-signed certificate for the
// app's three hosts) and a small forward proxy on a third, so that clients keep the app's own URLs
// and reach the stand-in as through a phone's network proxy.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.DependencyInjection;

namespace EventsServer;

public sealed class StandInServer : IAsyncDisposable
{
    /// <summary>The hosts that the app calls over HTTPS: the certificate names them all.</summary>
    public static readonly string[] CertificateHosts = { "api.example", "events-api.example", "events-server.example" };

    private static readonly byte[] BadRequest =
        Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
    private static readonly byte[] Established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");

    private readonly CancellationTokenSource stopping = new();
    private readonly ConcurrentDictionary<TcpClient, bool> connections = new();
    private WebApplication app;
    private TcpListener listener;
    private Task acceptLoop;

    /// <summary>The proxy's port on 127.0.0.1.</summary>
    public int ProxyPort { get; private set; }
    /// <summary>The internal plain HTTP port of the API on 127.0.0.1.</summary>
    public int HttpPort { get; private set; }
    /// <summary>The internal HTTPS port of the API on 127.0.0.1.</summary>
    public int HttpsPort { get; private set; }
    /// <summary>The self-signed certificate (with its private key) served for the app's hosts.</summary>
    public X509Certificate2 Certificate { get; private set; }
    /// <summary>Where the certificate's public part was written, as PEM.</summary>
    public string CertFile { get; private set; }

    /// <summary>The API requests that crossed the proxy in plain HTTP, where what they carry can be read on the way.</summary>
    public ConcurrentQueue<string> PlainApiRequests { get; } = new();

    public static string DefaultCertFile => Path.Combine(Path.GetTempPath(), "eventdrones-server.crt");

    private StandInServer() { }

    /// <summary>Starts a stand-in with fresh in-memory data seeded from the data files.</summary>
    public static async Task<StandInServer> StartAsync(int proxyPort = 0, string certFile = null)
    {
        var server = new StandInServer();
        try
        {
            await server.StartCoreAsync(proxyPort, certFile ?? DefaultCertFile);
            return server;
        }
        catch
        {
            await server.DisposeAsync();
            throw;
        }
    }

    private async Task StartCoreAsync(int proxyPort, string certFile)
    {
        var dataDirectory = File.Exists(Path.Combine(AppContext.BaseDirectory, "seed.json"))
            ? AppContext.BaseDirectory
            : Path.GetDirectoryName(typeof(StandInServer).Assembly.Location);
        var api = new Api(new Store(dataDirectory));

        // The proxy port is taken first, so that a start that cannot have it leaves no trace.
        listener = new TcpListener(IPAddress.Loopback, proxyPort);
        listener.Start();
        ProxyPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        Certificate = SharedCertificate.Value;

        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions { ContentRootPath = dataDirectory });
        builder.WebHost.UseKestrelCore().ConfigureKestrel(k =>
        {
            k.AddServerHeader = false;
            k.Listen(IPAddress.Loopback, 0);
            // The certificate is handed over at each handshake, so that the TLS stack reads this
            // machine's certificate stores first when a client connects (as on its own server), not
            // at start, before an in-process phone has set its home folder.
            k.Listen(IPAddress.Loopback, 0, l => l.UseHttps(new TlsHandshakeCallbackOptions
            {
                OnConnection = _ => ValueTask.FromResult(new SslServerAuthenticationOptions { ServerCertificate = Certificate }),
            }));
        });
        app = builder.Build();
        app.Run(api.HandleAsync);
        await app.StartAsync();
        foreach (var address in app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses)
        {
            var uri = new Uri(address);
            if (uri.Scheme == "https") HttpsPort = uri.Port; else HttpPort = uri.Port;
        }

        CertFile = Path.GetFullPath(certFile);
        Directory.CreateDirectory(Path.GetDirectoryName(CertFile));
        await File.WriteAllTextAsync(CertFile, Certificate.ExportCertificatePem() + "\n");
        acceptLoop = AcceptLoopAsync();
    }

    /// <summary>One certificate for the process's life, as a server keeps its own: a phone that trusts it once goes on trusting it.</summary>
    private static readonly Lazy<X509Certificate2> SharedCertificate = new(CreateCertificate);

    private static X509Certificate2 CreateCertificate()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=" + CertificateHosts[0], rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        foreach (var host in CertificateHosts)
            san.AddDnsName(host);
        request.CertificateExtensions.Add(san.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
            new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        var now = DateTimeOffset.UtcNow;
        using var made = request.CreateSelfSigned(now.AddDays(-1), now.AddYears(2));
        // Re-import through PFX so that the key is usable by the TLS stack everywhere.
        return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable);
    }

    private async Task AcceptLoopAsync()
    {
        while (!stopping.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(stopping.Token); }
            catch { break; }
            _ = Task.Run(() => ServeProxyClientAsync(client));
        }
    }

    /// <summary>
    /// Reads the request head; CONNECT host:443 is tunnelled to the HTTPS port, an absolute-form
    /// request (http://host/...) is passed with the rest of the stream to the HTTP port.
    /// </summary>
    private async Task ServeProxyClientAsync(TcpClient client)
    {
        TcpClient upstream = null;
        connections[client] = true;
        try
        {
            client.NoDelay = true;
            var down = client.GetStream();
            var buffer = new byte[64 * 1024];
            int count = 0, headEnd;
            while ((headEnd = buffer.AsSpan(0, count).IndexOf("\r\n\r\n"u8)) < 0)
            {
                if (count == buffer.Length)
                {
                    await down.WriteAsync(BadRequest, stopping.Token);
                    return;
                }
                int read = await down.ReadAsync(buffer.AsMemory(count), stopping.Token);
                if (read == 0)
                    return;
                count += read;
            }
            headEnd += 4;
            var firstLine = Encoding.ASCII.GetString(buffer, 0, buffer.AsSpan(0, count).IndexOf("\r\n"u8));
            var parts = firstLine.Split(' ');
            bool tunnel = parts.Length == 3 && parts[0] == "CONNECT" && parts[1].EndsWith(":443", StringComparison.Ordinal);
            bool plain = parts.Length == 3 && parts[1].StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                && parts[2].StartsWith("HTTP/1.", StringComparison.Ordinal);
            if (plain && new Uri(parts[1]).AbsolutePath.StartsWith("/api/", StringComparison.Ordinal))
                PlainApiRequests.Enqueue(parts[1]);
            if (!tunnel && !plain)
            {
                await down.WriteAsync(BadRequest, stopping.Token);
                return;
            }

            upstream = new TcpClient { NoDelay = true };
            connections[upstream] = true;
            await upstream.ConnectAsync(IPAddress.Loopback, tunnel ? HttpsPort : HttpPort, stopping.Token);
            var up = upstream.GetStream();
            if (tunnel)
            {
                await down.WriteAsync(Established, stopping.Token);
                await up.WriteAsync(buffer.AsMemory(headEnd, count - headEnd), stopping.Token);
            }
            else
            {
                await up.WriteAsync(buffer.AsMemory(0, count), stopping.Token);
            }
            await Task.WhenAll(PumpAsync(down, up, upstream.Client), PumpAsync(up, down, client.Client));
        }
        catch
        {
            // A broken connection ends only itself.
        }
        finally
        {
            Close(upstream);
            Close(client);
        }
    }

    private async Task PumpAsync(NetworkStream from, NetworkStream to, Socket toSocket)
    {
        try { await from.CopyToAsync(to, stopping.Token); }
        catch { }
        try { toSocket.Shutdown(SocketShutdown.Send); }
        catch { }
    }

    private void Close(TcpClient c)
    {
        if (c == null)
            return;
        connections.TryRemove(c, out _);
        c.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        stopping.Cancel();
        listener?.Stop();
        foreach (var c in connections.Keys)
            Close(c);
        if (acceptLoop != null)
            await acceptLoop;
        if (app != null)
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }
        stopping.Dispose();
    }
}
