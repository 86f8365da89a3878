// Stand-in for the events API server that the app calls; it is not the real server.
// The in-memory data: users, tokens, events, their boards and uploaded files, the gazetteer.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;

namespace EventsServer;

internal sealed class User
{
    public string Uuid, Name, Surname, Email, Password, Address, Phone, Prefix, Rank, Token;
    public double Latitude, Longitude;
    public bool Banned, Deactivated;
    public bool Active => !Banned && !Deactivated;
    public bool IsAdmin => Rank == "adm" || Rank == "r0";
}

internal sealed class BoardMessage
{
    public int Id, EventId;
    public string Title, Description, Uuid;
}

internal sealed class Event
{
    public int Id;
    public string Token, CreatorUuid, Address, ClubName, Description, Email, PdfName, ImageName;
    public DateTime Begin, End;
    public double Latitude, Longitude;
    public int Official, UserLimit, DroneLimit, Subscription, Transmitter, Power, WeldingPlatform;
    public readonly List<string> Subscribers = new();
    public readonly List<BoardMessage> Board = new();
}

internal sealed class StoredFile
{
    public byte[] Data;
    public string ContentType;
}

/// <summary>A resolved address: its stored text and coordinates.</summary>
internal sealed class Place
{
    public string Text;
    public double Latitude, Longitude;
}

internal sealed class Gazetteer
{
    private readonly Dictionary<string, Place> entries = new(StringComparer.OrdinalIgnoreCase);

    public static Gazetteer Load(string path)
    {
        var g = new Gazetteer();
        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#') || line.StartsWith("street,", StringComparison.OrdinalIgnoreCase))
                continue;
            var p = line.Split(',');
            if (p.Length != 5)
                throw new InvalidDataException("Bad gazetteer line: " + line);
            var key = Key(p[0], p[1], p[2]);
            g.entries[key] = new Place
            {
                Text = string.Join(",", p[0].Trim(), p[1].Trim(), p[2].Trim()),
                Latitude = double.Parse(p[3], CultureInfo.InvariantCulture),
                Longitude = double.Parse(p[4], CultureInfo.InvariantCulture),
            };
        }
        return g;
    }

    private static string Key(string street, string city, string nation) =>
        string.Join(",", street.Trim(), city.Trim(), nation.Trim());

    /// <summary>"lat,lon" or a gazetteer "street,city,nation"; null when neither.</summary>
    public Place Resolve(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        var p = text.Split(',');
        if (p.Length == 2 && TryNumber(p[0], out var lat) && TryNumber(p[1], out var lon)
            && lat >= -90 && lat <= 90 && lon >= -180 && lon <= 180)
            return new Place { Text = text.Trim(), Latitude = lat, Longitude = lon };
        if (p.Length == 3 && entries.TryGetValue(Key(p[0], p[1], p[2]), out var place))
            return place;
        return null;
    }

    public static bool TryNumber(string s, out double value) =>
        double.TryParse(s.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture, out value) && double.IsFinite(value);
}

internal sealed class Store
{
    public const string FilesBaseUrl = "http://events-api.example/files/";

    public readonly object Gate = new();
    public readonly Gazetteer Gazetteer;
    public readonly List<User> Users = new();
    public readonly Dictionary<string, User> Tokens = new(StringComparer.Ordinal);
    public readonly SortedDictionary<int, Event> Events = new();
    public readonly Dictionary<string, StoredFile> Files = new(StringComparer.Ordinal);
    private int nextEventId = 1, nextMessageId = 1;

    private sealed class SeedUser
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Prefix { get; set; }
        public string Rank { get; set; }
    }

    public Store(string dataDirectory)
    {
        Gazetteer = Gazetteer.Load(Path.Combine(dataDirectory, "gazetteer.csv"));
        var seeds = JsonSerializer.Deserialize<List<SeedUser>>(
            File.ReadAllText(Path.Combine(dataDirectory, "seed.json")),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip });
        foreach (var s in seeds)
        {
            var place = Gazetteer.Resolve(s.Address)
                ?? throw new InvalidDataException("Seed address not in the gazetteer: " + s.Address);
            Users.Add(new User
            {
                Uuid = Guid.NewGuid().ToString(), Email = s.Email, Password = s.Password, Name = s.Name,
                Surname = s.Surname, Address = place.Text, Latitude = place.Latitude, Longitude = place.Longitude,
                Phone = s.Phone ?? "", Prefix = s.Prefix ?? "", Rank = s.Rank ?? "usr",
            });
        }
    }

    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();

    public User FindUser(string email) =>
        Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

    public User FindUserByUuid(string uuid) => Users.FirstOrDefault(u => u.Uuid == uuid);

    public string TokenFor(User u)
    {
        if (u.Token == null)
        {
            u.Token = NewToken();
            Tokens[u.Token] = u;
        }
        return u.Token;
    }

    public int NextEventId() => nextEventId++;
    public int NextMessageId() => nextMessageId++;

    public Event FindEvent(string id) =>
        int.TryParse(id?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var n)
        && Events.TryGetValue(n, out var e) ? e : null;

    public Event FindEventByToken(string token) =>
        string.IsNullOrEmpty(token) ? null : Events.Values.FirstOrDefault(e => e.Token == token);

    /// <summary>Stores an upload and returns the name it is served under.</summary>
    public string AddFile(Upload up, string kind)
    {
        var ext = Path.GetExtension(up.FileName ?? "").TrimStart('.').ToLowerInvariant();
        if (ext.Length == 0 || ext.Length > 5 || !ext.All(char.IsAsciiLetterOrDigit))
            ext = kind == "pdf" ? "pdf" : "jpg";
        var name = NewToken()[..24] + "." + ext;
        var type = string.IsNullOrWhiteSpace(up.ContentType)
            ? (kind == "pdf" ? "application/pdf" : "image/jpeg") : up.ContentType;
        Files[name] = new StoredFile { Data = up.Data, ContentType = type };
        return name;
    }

    public void RemoveFile(string name)
    {
        if (name != null)
            Files.Remove(name);
    }

    public static string FileUrl(string name) => name == null ? "" : FilesBaseUrl + name;

    /// <summary>Great-circle distance in km.</summary>
    public static double Haversine(double lat1, double lon1, double lat2, double lon2)
    {
        const double R = 6371.0;
        double rad(double d) => d * Math.PI / 180.0;
        var dLat = rad(lat2 - lat1);
        var dLon = rad(lon2 - lon1);
        var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
              + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        return 2 * R * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }
}
