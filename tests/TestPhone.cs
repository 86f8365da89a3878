using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Android;
using EventsServer;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EventDrones14.Tests
{
    /// <summary>A fresh server stand-in and a phone with an empty personal folder, driven as a person would.</summary>
    public sealed class TestPhone : IDisposable
    {
        public const string RootEmail = "root@events.example", RootPassword = "RootPass2024";

        readonly StandInServer server;
        readonly PhoneSettings settings;
        Phone phone;
        bool serverDown;

        public TestPhone(string gps = null, string locale = "it-IT")
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "eventdrones-test-" + Guid.NewGuid().ToString("N"))).FullName;
            server = StandInServer.StartAsync(0, Path.Combine(folder, "server.crt")).GetAwaiter().GetResult();
            settings = new PhoneSettings
            {
                DataFolder = Path.Combine(folder, "phone"),
                Proxy = "127.0.0.1:" + server.ProxyPort,
                CertificateFile = server.CertFile,
                Locale = locale,
                Gps = gps == null ? null : Tuple.Create(double.Parse(gps.Split(',')[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(gps.Split(',')[1], System.Globalization.CultureInfo.InvariantCulture)),
            };
        }

        /// <summary>A folder for the test's own files (pictures, pdfs to pick).</summary>
        public string Folder => Path.GetDirectoryName(settings.DataFolder);

        /// <summary>The app's personal folder.</summary>
        public string Files => Path.Combine(settings.DataFolder, "Documents");

        /// <summary>Starts the app from the launcher, as after switching the phone on; the personal folder stays.</summary>
        public string Boot()
        {
            phone = new Phone(typeof(EventDrones1._4.Droid.MainActivity).Assembly, settings);
            return phone.Boot();
        }

        public string Do(params string[] lines) => phone.Do(lines);

        /// <summary>Boots and logs in through the Login page.</summary>
        public string LogIn(string email, string password)
        {
            Boot();
            Do("type Email " + email, "type Password " + password);
            return Do("tap LoginButton");
        }

        /// <summary>The server stand-in's API on its own port, past the phone's network.</summary>
        string ApiUrl => "http://127.0.0.1:" + server.HttpPort + "/api/v1/";

        /// <summary>Setup straight through the server stand-in's API, as another phone would.</summary>
        public JObject Api(string url, params string[] fields)
        {
            using (var client = new HttpClient(new HttpClientHandler { UseProxy = false }))
            {
                var form = new FormUrlEncodedContent(fields.Select(f => f.Split(new[] { '=' }, 2)).Select(f => new KeyValuePair<string, string>(f[0], f[1])));
                return JObject.Parse(client.PostAsync(ApiUrl + url, form).Result.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>Adds an event as the app does (multipart): begins in so many days; fields override the defaults, "pdf" and "image" name file parts. Returns its id.</summary>
        public string AddEvent(string auth, string club, string address, int inDays, params string[] fields)
        {
            string day = DateTime.Today.AddDays(inDays).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            var all = new Dictionary<string, string> { ["auth"] = auth, ["club_name"] = club, ["address"] = address, ["begin"] = day + " 10:00:00", ["end"] = day + " 18:00:00", ["user_limit"] = "0", ["drone_limit"] = "4", ["description"] = "Meet of " + club };
            foreach (string[] f in fields.Select(f => f.Split(new[] { '=' }, 2))) all[f[0]] = f[1];
            using (var client = new HttpClient(new HttpClientHandler { UseProxy = false }))
            using (var form = new MultipartFormDataContent())
            {
                foreach (var f in all)
                    if (f.Key == "pdf" || f.Key == "image") form.Add(new ByteArrayContent(new byte[] { 37, 80, 68, 70 }), f.Key, f.Value);
                    else form.Add(new StringContent(f.Value), f.Key);
                return (string)JObject.Parse(client.PostAsync(ApiUrl + "event/add", form).Result.Content.ReadAsStringAsync().Result)["results"]["event_id"];
            }
        }

        /// <summary>Signs a user up through the API and returns the auth token of its first log-in.</summary>
        public string User(string email, string rank = "usr", string address = "Via Roma 1,Milano,Italia", string name = "Anna")
        {
            Api("user/signup", "email=" + email, "password=Passw0rd1", "name=" + name, "surname=Rossi", "address=" + address, "phone=3331234567", "prefix=+39");
            if (rank != "usr")
                Api("admin/user/" + (rank == "pre" ? "premium" : "admin"), "auth=" + Token(RootEmail, RootPassword), "email=" + email);
            return Token(email, "Passw0rd1");
        }

        public string Token(string email, string password) =>
            (string)Api("user/login", "email=" + email, "password=" + password)["results"]["authentication"]["auth"];

        /// <summary>The server stand-in goes away: the phone's requests fail to connect.</summary>
        public void ServerDown()
        {
            if (!serverDown) server.DisposeAsync().AsTask().Wait();
            serverDown = true;
        }

        public void Dispose()
        {
            string[] plain = server.PlainApiRequests.ToArray();
            ServerDown();
            try { Directory.Delete(Path.GetDirectoryName(settings.DataFolder), true); } catch (IOException) { }
            Assert.True(plain.Length == 0, "sent over plain HTTP: " + string.Join(", ", plain));
        }
    }
}
