// Stand-in for the events API server that the app calls; it is not the real server.
// The /api/v1/... calls and the /files/... downloads. Every API answer is HTTP 200 with a JSON
// object: {"status":"OK","results":{...}} or {"status":"ERROR","results":{"field":{"code","description"}}}.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;

namespace EventsServer;

/// <summary>An uploaded file part.</summary>
internal sealed class Upload
{
    public byte[] Data;
    public string FileName, ContentType;
}

/// <summary>The fields of one request, read before the store is locked.</summary>
internal sealed class Request
{
    private readonly IFormCollection form;
    public Upload Pdf, Image;

    private Request(IFormCollection form) => this.form = form;

    public string this[string key] => form.TryGetValue(key, out var v) ? v.ToString() : "";

    public static async Task<Request> ReadAsync(HttpRequest http)
    {
        IFormCollection form = FormCollection.Empty;
        if (http.HasFormContentType)
        {
            try { form = await http.ReadFormAsync(http.HttpContext.RequestAborted); }
            catch (InvalidDataException) { }
        }
        var r = new Request(form);
        r.Pdf = await ReadFile(form.Files.GetFile("pdf"));
        r.Image = await ReadFile(form.Files.GetFile("image"));
        return r;
    }

    private static async Task<Upload> ReadFile(IFormFile f)
    {
        if (f == null || f.Length == 0)
            return null;
        using var ms = new MemoryStream();
        await f.CopyToAsync(ms);
        return new Upload { Data = ms.ToArray(), FileName = f.FileName, ContentType = f.ContentType };
    }
}

/// <summary>Collects field errors; a field keeps its first error.</summary>
internal sealed class Errors
{
    private readonly JsonObject results = new();
    public bool Any => results.Count > 0;

    public Errors Add(string field, string code, string description)
    {
        if (!results.ContainsKey(field))
            results[field] = new JsonObject { ["code"] = code, ["description"] = description };
        return this;
    }

    public JsonObject Answer() => new() { ["status"] = "ERROR", ["results"] = results };
}

internal sealed class Api
{
    private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
    private const int ImageLimit = 1024 * 1024, PdfLimit = 5 * 1024 * 1024;
    private static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private static readonly Regex EmailForm = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    private static readonly Regex PrefixForm = new(@"^\+[0-9]+$");
    private readonly Store store;

    public Api(Store store) => this.store = store;

    public async Task HandleAsync(HttpContext ctx)
    {
        var path = ctx.Request.Path.Value ?? "";
        if (path.StartsWith("/files/", StringComparison.Ordinal) && HttpMethods.IsGet(ctx.Request.Method))
        {
            StoredFile file;
            lock (store.Gate)
                store.Files.TryGetValue(path["/files/".Length..], out file);
            if (file == null)
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            ctx.Response.ContentType = file.ContentType;
            ctx.Response.ContentLength = file.Data.Length;
            await ctx.Response.Body.WriteAsync(file.Data, ctx.RequestAborted);
            return;
        }

        var request = await Request.ReadAsync(ctx.Request);
        JsonObject answer;
        lock (store.Gate)
            answer = Dispatch(path, request);
        ctx.Response.StatusCode = 200;
        ctx.Response.ContentType = "application/json; charset=utf-8";
        await ctx.Response.WriteAsync(answer.ToJsonString(Json), ctx.RequestAborted);
    }

    private JsonObject Dispatch(string path, Request r)
    {
        const string admin = "/api/v1/admin/user/";
        switch (path)
        {
            case "/api/v1/user/signup": return Signup(r);
            case "/api/v1/user/login": return Login(r);
            case "/api/v1/event/get": return GetEvents(r);
            case "/api/v1/event/add": return SaveEvent(r, false);
            case "/api/v1/event/edit": return SaveEvent(r, true);
            case "/api/v1/event/token/renew": return RenewToken(r);
            case "/api/v1/event/remove": return RemoveEvent(r);
            case "/api/v1/event/subscribe": return Subscribe(r, true);
            case "/api/v1/event/unsubscribe": return Subscribe(r, false);
            case "/api/v1/event/subscribers": return Subscribers(r);
            case "/api/v1/event/board/read": return BoardRead(r);
            case "/api/v1/event/board/write": return BoardWrite(r);
            case "/api/v1/admin/user/list": return UserList(r);
        }
        if (path.StartsWith(admin, StringComparison.Ordinal))
            return AdminAction(path[admin.Length..], r);
        return Fail("path", "unknown_call", "There is no such API call: " + path);
    }

    private static JsonObject Ok(JsonObject results = null) =>
        new() { ["status"] = "OK", ["results"] = results ?? new JsonObject() };

    private static JsonObject Fail(string field, string code, string description) =>
        new Errors().Add(field, code, description).Answer();

    private static JsonObject AuthFail() =>
        Fail("auth", "invalid_auth", "The authentication token is not valid or the account is not active");

    /// <summary>The active user the request's auth token belongs to, or null.</summary>
    private User Caller(Request r) =>
        store.Tokens.TryGetValue(r["auth"].Trim(), out var u) && u.Active ? u : null;

    private JsonObject Signup(Request r)
    {
        var e = new Errors();
        string email = r["email"].Trim(), password = r["password"], prefix = r["prefix"].Trim();
        if (!EmailForm.IsMatch(email))
            e.Add("email", "invalid_email", "The email address is not valid");
        else if (store.FindUser(email) != null)
            e.Add("email", "email_taken", "An account with this email address already exists");
        if (password.Length < 6 || !password.All(char.IsAsciiLetterOrDigit))
            e.Add("password", "invalid_password", "The password needs 6 or more characters, letters and digits only");
        if (r["name"].Trim().Length == 0)
            e.Add("name", "empty_name", "The name is required");
        if (r["surname"].Trim().Length == 0)
            e.Add("surname", "empty_surname", "The surname is required");
        var place = store.Gazetteer.Resolve(r["address"]);
        if (place == null)
            e.Add("address", "invalid_address", "The address could not be found");
        if (!PrefixForm.IsMatch(prefix))
            e.Add("prefix", "invalid_prefix", "The prefix must be + followed by digits");
        if (e.Any)
            return e.Answer();

        store.Users.Add(new User
        {
            Uuid = Guid.NewGuid().ToString(), Email = email, Password = password, Name = r["name"].Trim(),
            Surname = r["surname"].Trim(), Address = place.Text, Latitude = place.Latitude,
            Longitude = place.Longitude, Phone = r["phone"].Trim(), Prefix = prefix, Rank = "usr",
        });
        return Ok(new JsonObject
        {
            ["address"] = new JsonObject
            {
                ["formatted_address"] = place.Text, ["latitude"] = place.Latitude, ["longitude"] = place.Longitude,
            },
        });
    }

    private JsonObject Login(Request r)
    {
        string auth = r["auth"].Trim(), email = r["email"].Trim(), password = r["password"];
        User user;
        if (auth.Length > 0 && email.Length == 0 && password.Length == 0)
        {
            if (!store.Tokens.TryGetValue(auth, out user))
                return AuthFail();
        }
        else
        {
            var e = new Errors();
            if (email.Length == 0)
                e.Add("email", "empty_email", "The email address is required");
            if (password.Length == 0)
                e.Add("password", "empty_password", "The password is required");
            if (e.Any)
                return e.Answer();
            user = store.FindUser(email);
            if (user == null || user.Password != password)
                return Fail("credentials", "invalid_credentials", "Wrong email address or password");
        }
        if (!user.Active)
            return Fail("access_denied", user.Banned ? "banned" : "deactivated",
                "This account is " + (user.Banned ? "banned" : "deactivated"));

        return Ok(new JsonObject
        {
            ["user_data"] = new JsonObject
            {
                ["name"] = user.Name, ["surname"] = user.Surname, ["email"] = user.Email,
                ["address"] = user.Address, ["phone"] = user.Phone,
                ["prefix"] = Uri.EscapeDataString(user.Prefix), ["rank"] = user.Rank, ["uuid"] = user.Uuid,
            },
            ["authentication"] = new JsonObject { ["auth"] = store.TokenFor(user) },
        });
    }

    private static bool TryDate(string s, out DateTime d) =>
        DateTime.TryParseExact(s.Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);

    private static int IntOrZero(string s) =>
        int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;

    private JsonObject SaveEvent(Request r, bool edit)
    {
        var caller = Caller(r);
        if (caller == null)
            return AuthFail();
        Event ev = null;
        if (edit && (ev = store.FindEventByToken(r["event_auth"].Trim())) == null)
            return Fail("event_auth", "invalid_event_auth", "The event token is not valid");

        var e = new Errors();
        bool beginOk = TryDate(r["begin"], out var begin), endOk = TryDate(r["end"], out var end);
        if (!beginOk)
            e.Add("begin", "invalid_begin", "The begin date is not valid (" + DateFormat + ")");
        else if (begin.Date < DateTime.Today.AddDays(1))
            e.Add("begin", "begin_too_soon", "The event must begin tomorrow or later");
        if (!endOk)
            e.Add("end", "invalid_end", "The end date is not valid (" + DateFormat + ")");
        if (beginOk && endOk && end <= begin)
            e.Add("begin_end", "end_before_begin", "The event must end after it begins");
        if (!int.TryParse(r["user_limit"].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var userLimit))
            e.Add("user_limit", "invalid_user_limit", "The user limit must be a whole number, 0 or more");
        if (!int.TryParse(r["drone_limit"].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var droneLimit))
            e.Add("drone_limit", "invalid_drone_limit", "The drone limit must be a whole number, 0 or more");
        var place = store.Gazetteer.Resolve(r["address"]);
        if (place == null)
            e.Add("address", "invalid_address", "The address could not be found");
        if (r.Image != null && r.Image.Data.Length > ImageLimit)
            e.Add("image", "image_too_big", "The image is larger than 1 MB");
        if (r.Pdf != null && r.Pdf.Data.Length > PdfLimit)
            e.Add("pdf", "pdf_too_big", "The pdf is larger than 5 MB");
        if (e.Any)
            return e.Answer();

        if (!edit)
        {
            ev = new Event { Id = store.NextEventId(), Token = Store.NewToken(), CreatorUuid = caller.Uuid, Email = caller.Email };
            store.Events[ev.Id] = ev;
        }
        ev.Begin = begin;
        ev.End = end;
        ev.Address = place.Text;
        ev.Latitude = place.Latitude;
        ev.Longitude = place.Longitude;
        ev.UserLimit = userLimit;
        ev.DroneLimit = droneLimit;
        ev.Power = IntOrZero(r["power"]);
        ev.Transmitter = IntOrZero(r["transmitter"]);
        ev.WeldingPlatform = IntOrZero(r["welding_platform"]);
        ev.Official = IntOrZero(r["official"]);
        ev.Subscription = IntOrZero(r["subscription"]);
        ev.ClubName = r["club_name"];
        ev.Description = r["description"];
        if (r["email"].Trim().Length > 0)
            ev.Email = r["email"].Trim();
        if (r.Pdf != null)
        {
            store.RemoveFile(ev.PdfName);
            ev.PdfName = store.AddFile(r.Pdf, "pdf");
        }
        if (r.Image != null)
        {
            store.RemoveFile(ev.ImageName);
            ev.ImageName = store.AddFile(r.Image, "image");
        }
        return Ok(new JsonObject { ["event_id"] = ev.Id });
    }

    private JsonObject RenewToken(Request r)
    {
        var caller = Caller(r);
        if (caller == null)
            return AuthFail();
        var ev = store.FindEvent(r["event_id"]);
        if (ev == null)
            return Fail("event_id", "unknown_event", "There is no such event");
        if (ev.CreatorUuid != caller.Uuid && !caller.IsAdmin)
            return Fail("auth", "not_owner", "Only the event's creator or an administrator may manage it");
        ev.Token = Store.NewToken();
        return Ok(new JsonObject { ["event_auth"] = new JsonObject { ["auth"] = ev.Token } });
    }

    private JsonObject RemoveEvent(Request r)
    {
        if (Caller(r) == null)
            return AuthFail();
        var ev = store.FindEventByToken(r["event_auth"].Trim());
        if (ev == null)
            return Fail("event_auth", "invalid_event_auth", "The event token is not valid");
        store.Events.Remove(ev.Id);
        store.RemoveFile(ev.PdfName);
        store.RemoveFile(ev.ImageName);
        return Ok();
    }

    private JsonObject GetEvents(Request r)
    {
        var caller = Caller(r);
        if (caller == null)
            return AuthFail();
        var e = new Errors();
        if (!TryDate(r["begin"], out var begin))
            e.Add("begin", "invalid_begin", "The begin date is not valid (" + DateFormat + ")");
        if (!TryDate(r["end"], out var end))
            e.Add("end", "invalid_end", "The end date is not valid (" + DateFormat + ")");
        double maxDistance = double.PositiveInfinity;
        if (r["max_distance"].Trim().Length > 0 && !Gazetteer.TryNumber(r["max_distance"], out maxDistance))
            e.Add("max_distance", "invalid_max_distance", "The maximum distance is not a number");
        if (e.Any)
            return e.Answer();

        // "NaN,NaN" (no position on the phone) or anything unparsable: no distance filter.
        var c = r["coordinate"].Split(',');
        double cLat = 0, cLon = 0;
        bool near = c.Length == 2 && Gazetteer.TryNumber(c[0], out cLat) && Gazetteer.TryNumber(c[1], out cLon);
        bool ownedOnly = r["owned_only"].Trim() == "1";

        var list = new JsonArray();
        foreach (var ev in store.Events.Values.OrderBy(x => x.Begin).ThenBy(x => x.Id))
        {
            if (ev.Begin > end || ev.End < begin)
                continue;
            if (ownedOnly && ev.CreatorUuid != caller.Uuid)
                continue;
            if (near && Store.Haversine(cLat, cLon, ev.Latitude, ev.Longitude) > maxDistance)
                continue;
            var fromHome = Store.Haversine(caller.Latitude, caller.Longitude, ev.Latitude, ev.Longitude);
            list.Add(new JsonObject
            {
                ["event_id"] = ev.Id,
                ["begin"] = ev.Begin.ToString(DateFormat, CultureInfo.InvariantCulture),
                ["end"] = ev.End.ToString(DateFormat, CultureInfo.InvariantCulture),
                ["address"] = ev.Address,
                ["latitude"] = ev.Latitude,
                ["longitude"] = ev.Longitude,
                ["official"] = ev.Official,
                ["club_name"] = ev.ClubName,
                ["user_limit"] = ev.UserLimit,
                ["drone_limit"] = ev.DroneLimit,
                ["subscription"] = ev.Subscription,
                ["transmitter"] = ev.Transmitter,
                ["power"] = ev.Power,
                ["welding_platform"] = ev.WeldingPlatform,
                ["distance_from_home"] = fromHome.ToString("0.0", CultureInfo.InvariantCulture),
                ["description"] = ev.Description,
                ["email"] = ev.Email,
                ["pdf"] = Store.FileUrl(ev.PdfName),
                ["image"] = Store.FileUrl(ev.ImageName),
                ["subscribed_to_event"] = ev.Subscribers.Contains(caller.Uuid),
            });
        }
        return Ok(new JsonObject { ["events"] = list });
    }

    /// <summary>The caller and the event named by event_id, or an error answer.</summary>
    private JsonObject CallerAndEvent(Request r, out User caller, out Event ev)
    {
        ev = null;
        caller = Caller(r);
        if (caller == null)
            return AuthFail();
        ev = store.FindEvent(r["event_id"]);
        return ev == null ? Fail("event_id", "unknown_event", "There is no such event") : null;
    }

    private JsonObject Subscribe(Request r, bool subscribe)
    {
        var fail = CallerAndEvent(r, out var caller, out var ev);
        if (fail != null)
            return fail;
        bool already = ev.Subscribers.Contains(caller.Uuid);
        if (subscribe)
        {
            if (already)
                return Fail("event_id", "already_subscribed", "You already take part in this event");
            if (ev.UserLimit > 0 && ev.Subscribers.Count >= ev.UserLimit)
                return Fail("event_id", "event_full", "This event has reached its user limit");
            ev.Subscribers.Add(caller.Uuid);
        }
        else
        {
            if (!already)
                return Fail("event_id", "not_subscribed", "You do not take part in this event");
            ev.Subscribers.Remove(caller.Uuid);
        }
        return Ok();
    }

    private JsonObject Subscribers(Request r)
    {
        var fail = CallerAndEvent(r, out _, out var ev);
        if (fail != null)
            return fail;
        var users = new JsonArray();
        foreach (var u in ev.Subscribers.Select(store.FindUserByUuid).Where(u => u != null))
            users.Add(new JsonObject { ["name"] = u.Name, ["surname"] = u.Surname });
        return Ok(new JsonObject { ["subscribers"] = new JsonObject { ["total"] = users.Count, ["users"] = users } });
    }

    private JsonObject BoardRead(Request r)
    {
        var fail = CallerAndEvent(r, out _, out var ev);
        if (fail != null)
            return fail;
        var board = new JsonArray();
        foreach (var m in ev.Board)
        {
            var author = store.FindUserByUuid(m.Uuid);
            board.Add(new JsonObject
            {
                ["msg_id"] = m.Id, ["event_id"] = m.EventId, ["title"] = m.Title, ["description"] = m.Description,
                ["visible"] = 1, ["name"] = author?.Name ?? "", ["surname"] = author?.Surname ?? "",
            });
        }
        return Ok(new JsonObject { ["event_board_read"] = new JsonObject { ["board"] = board } });
    }

    private JsonObject BoardWrite(Request r)
    {
        var fail = CallerAndEvent(r, out var caller, out var ev);
        if (fail != null)
            return fail;
        if (!ev.Subscribers.Contains(caller.Uuid))
            return Fail("event_id", "not_participant", "Only the event's participants may write on its board");
        if (r["description"].Trim().Length == 0)
            return Fail("description", "empty_message", "The message is empty");
        ev.Board.Add(new BoardMessage
        {
            Id = store.NextMessageId(), EventId = ev.Id, Title = r["title"], Description = r["description"], Uuid = caller.Uuid,
        });
        return Ok();
    }

    private JsonObject AdminAction(string action, Request r)
    {
        var caller = Caller(r);
        if (caller == null)
            return AuthFail();
        Action<User> apply = action switch
        {
            "admin" => u => u.Rank = "adm",
            "premium" => u => u.Rank = "pre",
            "normal" => u => u.Rank = "usr",
            "ban" => u => u.Banned = true,
            "deactivate" => u => u.Deactivated = true,
            "activate" => u => u.Banned = u.Deactivated = false,
            _ => null,
        };
        if (apply == null)
            return Fail("path", "unknown_call", "There is no such admin call: " + action);
        if (!caller.IsAdmin || (action == "admin" && caller.Rank != "r0"))
            return Fail("rank", "not_allowed", "Your rank does not allow this");
        var target = store.FindUser(r["email"]);
        if (target == null)
            return Fail("email", "unknown_email", "There is no account with this email address");
        if (target.Rank == "r0")
            return Fail("email", "protected_account", "The root account cannot be changed");
        apply(target);
        return Ok();
    }

    private JsonObject UserList(Request r)
    {
        if (Caller(r) == null)
            return AuthFail();
        var list = new JsonArray();
        foreach (var u in store.Users.Where(u => u.Active))
            list.Add(new JsonObject { ["address"] = u.Address, ["latitude"] = u.Latitude, ["longitude"] = u.Longitude });
        return Ok(new JsonObject { ["user_list"] = list });
    }
}
