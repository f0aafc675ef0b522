// Stand-in for the game's HTTP server (not rebuilt): the in-memory state behind the endpoints (accounts, tokens,
// records, ranks, photos, game reports, password-reset requests, purchase orders) and the rules they apply.
// One GameStore per started app (GameServerHost.Start), every public method under one lock.
// Fields the client sends through Root.Encrypt_1 (Base64 of the UTF-8 text) arrive still encoded and are
// decoded here.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer;

static class Code
{
    public const int Ok = 0;
    public const int AskNickname = 1;   // login/register succeeded, the account has no nickname yet
    public const int AskPassword = 2;   // e-mail known, no password sent
    public const int AskRegister = 3;   // e-mail unknown
    public const int Denied = 4;        // wrong password, unknown user, bad token, userid/e-mail mismatch
    public const int BadRequest = 5;    // a field is missing or malformed
    public const int EmailTaken = 6;
    public const int NotPaid = 7;       // iab: the order was not marked paid
    public const int OrderConflict = 8; // iab: the order is registered to another account, or unregister of an order not registered here
}

enum Kind { Email, Device, Facebook }

sealed class Account
{
    public string Id;
    public Kind Kind;
    public string Email, Password, DeviceId, FbId;
    public string Username = "";
    public string ImageUrl;
    public int Point, Gender = 1; // Gender_.MALE, as a new Player()
    public bool Mute, TileVoice;
}

sealed class Record
{
    public int Score, Matches, Wins, SelfDraws, Losses;
    public int[] Fan = new int[32];
    public JsonNode TopScore;
}

sealed class Order
{
    public bool Paid;
    public string UserId;
    public int Points;
}

sealed class GameStore
{
    const string ImageBase = "https://game.example:8080/MJ13/rest/images/";
    const int PointsPerProduct = 100;
    const int InitialOnlineScore = 1000; // HKMahjong.INITIAL_ONLINE_SCORE

    readonly object gate = new();
    readonly Dictionary<string, Account> accounts = new();
    readonly Dictionary<string, string> byEmail = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, string> byDevice = new();
    readonly Dictionary<string, string> byFacebook = new();
    readonly Dictionary<string, string> tokens = new();                       // token -> accountid
    readonly Dictionary<string, Record>[] records = { new(), new() };       // per gameMode: accountid -> record
    readonly Dictionary<string, byte[]> images = new();                       // file name -> PNG
    readonly Dictionary<string, Order> orders = new();
    readonly List<(string UserId, string GameResult, DateTime At)> reports = new();
    readonly List<(string UserId, string Email, DateTime At)> resetRequests = new();

    // login: site 1 e-mail (+ password), site 2 Facebook profile, site 3 device id (+ the device user id as password).
    public JsonObject Login(string site, string email, string password, string fbProfile, string androidId)
    {
        lock (gate)
        {
            string pass = Decode(password);
            if (password != null && pass == null)
                return Result(Code.BadRequest);
            switch (site)
            {
                case "1": return LoginEmail(Decode(email), pass);
                case "2": return LoginFacebook(Decode(fbProfile));
                case "3": return LoginDevice(Decode(androidId), pass);
                default: return Result(Code.BadRequest);
            }
        }
    }

    JsonObject LoginEmail(string email, string password)
    {
        if (string.IsNullOrEmpty(email))
            return Result(Code.BadRequest);
        if (!byEmail.TryGetValue(email, out string id))
            return Result(Code.AskRegister, new JsonObject { ["username"] = email.Split('@')[0] });
        Account a = accounts[id];
        if (password == null)
            return Result(Code.AskPassword, new JsonObject { ["accountid"] = a.Id });
        if (password != a.Password)
            return Result(Code.Denied);
        // The e-mail path of LoginService only takes 0 as success, so no nickname request here.
        return Result(Code.Ok, AccountJson(a, NewToken(a)));
    }

    JsonObject LoginFacebook(string profile)
    {
        if (string.IsNullOrEmpty(profile))
            return Result(Code.BadRequest);
        JsonObject json = ParseObject(profile);
        string key = Text(json?["id"]) ?? profile;
        if (!byFacebook.TryGetValue(key, out string id))
        {
            Account created = NewAccount(Kind.Facebook);
            created.FbId = key;
            created.Username = Text(json?["name"]) ?? "";
            byFacebook[key] = created.Id;
            id = created.Id;
        }
        return LoggedIn(accounts[id]);
    }

    JsonObject LoginDevice(string deviceId, string deviceUser)
    {
        if (string.IsNullOrEmpty(deviceId))
            return Result(Code.BadRequest);
        if (byDevice.TryGetValue(deviceId, out string id))
        {
            if (deviceUser != null && deviceUser != id)
                return Result(Code.Denied);
        }
        else
        {
            Account created = NewAccount(Kind.Device);
            created.DeviceId = deviceId;
            byDevice[deviceId] = created.Id;
            id = created.Id;
        }
        return LoggedIn(accounts[id]);
    }

    JsonObject LoggedIn(Account a) =>
        Result(a.Username == "" ? Code.AskNickname : Code.Ok, AccountJson(a, NewToken(a)));

    // register: site 1 only (e-mail, password, nickname; devicetype and deviceid are not kept).
    public JsonObject Register(string site, string email, string password, string nickname)
    {
        lock (gate)
        {
            email = Decode(email);
            password = Decode(password);
            if (site != "1" || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                return Result(Code.BadRequest);
            if (byEmail.ContainsKey(email))
                return Result(Code.EmailTaken);
            Account a = NewAccount(Kind.Email);
            a.Email = email;
            a.Password = password;
            a.Username = nickname ?? "";
            byEmail[email] = a.Id;
            return LoggedIn(a);
        }
    }

    public JsonObject ResetPassword(string userId, string email)
    {
        lock (gate)
        {
            userId = Decode(userId);
            email = Decode(email);
            if (userId == null || email == null || !accounts.TryGetValue(userId, out Account a)
                || a.Kind != Kind.Email || !string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase))
                return Result(Code.Denied);
            resetRequests.Add((userId, email, DateTime.UtcNow)); // no mail can be sent: the request is only kept
            return Result(Code.Ok);
        }
    }

    // GET records: the token is the client's encoding of the userid itself.
    public JsonObject GetRecord(string userId, string token, string gameMode)
    {
        lock (gate)
        {
            if (userId == null || Decode(token) != userId || !accounts.ContainsKey(userId))
                return Result(Code.Denied);
            if (!TryMode(gameMode, out int mode))
                return Result(Code.BadRequest);
            return RecordJson(records[mode].GetValueOrDefault(userId) ?? new Record());
        }
    }

    // POST records: the posted totals replace the stored ones; topScore is kept until a new one is sent.
    public JsonObject PostRecord(string userId, string token, string gameMode, string record)
    {
        lock (gate)
        {
            if (userId == null || token == null || tokens.GetValueOrDefault(token) != userId)
                return Result(Code.Denied);
            if (!TryMode(gameMode, out int mode))
                return Result(Code.BadRequest);
            JsonObject json = ParseObject(record);
            if (json == null)
                return Result(Code.BadRequest);
            Record r = records[mode].GetValueOrDefault(userId) ?? new Record();
            r.Score = Int(json["score"]);
            r.Matches = Int(json["matches"]);
            r.Wins = Int(json["wins"]);
            r.SelfDraws = Int(json["selfDraws"]);
            r.Losses = Int(json["losses"]);
            JsonArray fan = json["fan"] as JsonArray;
            for (int i = 0; i < r.Fan.Length; i++)
                r.Fan[i] = fan != null && i < fan.Count ? Int(fan[i]) : 0;
            if (json["topScore"] is JsonObject top)
                r.TopScore = top.DeepClone();
            records[mode][userId] = r;
            return RecordJson(r);
        }
    }

    public JsonArray RankPage(int mode, string page, string window)
    {
        lock (gate)
        {
            var ranking = Ranking(mode);
            var answer = new JsonArray();
            if (!int.TryParse(page ?? "0", out int p) || !int.TryParse(window ?? "10", out int w) || p < 0 || w <= 0)
                return answer;
            for (int i = p * w; i < ranking.Count && i < (p + 1) * w; i++)
                answer.Add(RankJson(i + 1, ranking[i], records[mode][ranking[i]]));
            return answer;
        }
    }

    public JsonObject MyRank(int mode, string userId)
    {
        lock (gate)
        {
            var ranking = Ranking(mode);
            int index = ranking.IndexOf(userId);
            JsonObject answer = index < 0
                ? RankJson(-1, userId, new Record())
                : RankJson(index + 1, userId, records[mode][userId]);
            answer["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            answer["count"] = ranking.Count;
            return answer;
        }
    }

    // Ranked users: those with a stored record in the mode, by score descending (ties by userid).
    List<string> Ranking(int mode) => records[mode]
        .OrderByDescending(e => e.Value.Score).ThenBy(e => e.Key, StringComparer.Ordinal)
        .Select(e => e.Key).ToList();

    JsonObject RankJson(int rank, string userId, Record r)
    {
        Account a = userId == null ? null : accounts.GetValueOrDefault(userId);
        var entry = new JsonObject { ["rank"] = rank, ["userid"] = userId };
        if (a != null)
            entry["nickname"] = a.Username;
        if (a?.ImageUrl != null)
            entry["userimage"] = a.ImageUrl;
        entry["score"] = r.Score;
        entry["matches"] = r.Matches;
        entry["wins"] = r.Wins;
        entry["selfDraws"] = r.SelfDraws;
        entry["losses"] = r.Losses;
        entry["scoringForce"] = Ratio(r.Score, r.Matches);
        entry["winForce"] = Ratio(r.Wins, r.Matches);
        entry["selfdrawForce"] = Ratio(r.SelfDraws, r.Matches);
        return entry;
    }

    public JsonObject UpdatePoint(string userId, string password, string change)
    {
        lock (gate)
        {
            Account a = Authorized(userId, password);
            if (a == null)
                return Result(Code.Denied);
            if (!int.TryParse(change, out int c))
                return Result(Code.BadRequest);
            a.Point += c;
            return Result(Code.Ok);
        }
    }

    public JsonObject UpdateMute(string userId, string password, string mute)
    {
        lock (gate)
        {
            Account a = Authorized(userId, password);
            if (a == null)
                return Result(Code.Denied);
            if (mute != "0" && mute != "1")
                return Result(Code.BadRequest);
            a.Mute = mute == "1";
            return Result(Code.Ok);
        }
    }

    public JsonObject UpdateTileVoice(string userId, string password, string tileVoice)
    {
        lock (gate)
        {
            Account a = Authorized(userId, password);
            if (a == null)
                return Result(Code.Denied);
            if (tileVoice != "0" && tileVoice != "1")
                return Result(Code.BadRequest);
            a.TileVoice = tileVoice == "1";
            return Result(Code.Ok);
        }
    }

    // gender: 0 female, 1 male, 2 unknown (Gender_).
    public JsonObject UpdateGender(string userId, string password, string gender)
    {
        lock (gate)
        {
            Account a = Authorized(userId, password);
            if (a == null)
                return Result(Code.Denied);
            if (!int.TryParse(gender, out int g) || g < 0 || g > 2)
                return Result(Code.BadRequest);
            a.Gender = g;
            return Result(Code.Ok);
        }
    }

    public JsonObject EditNickname(string userId, string password, string nickname)
    {
        lock (gate)
        {
            Account a = Authorized(userId, password);
            if (a == null)
                return Result(Code.Denied);
            if (string.IsNullOrEmpty(nickname))
                return Result(Code.BadRequest);
            a.Username = nickname;
            return Result(Code.Ok, new JsonObject { ["username"] = a.Username });
        }
    }

    // The photo is kept as sent and served back at the URL set as the account's userimage.
    public JsonObject UploadImage(string userId, string password, byte[] png)
    {
        lock (gate)
        {
            Account a = Authorized(userId, password);
            if (a == null)
                return Result(Code.Denied);
            if (png == null || png.Length == 0)
                return Result(Code.BadRequest);
            string name = "u" + a.Id + ".png";
            images[name] = png;
            a.ImageUrl = ImageBase + name;
            return Result(Code.Ok);
        }
    }

    public byte[] Image(string name)
    {
        lock (gate)
            return name == null ? null : images.GetValueOrDefault(name);
    }

    // gameReport (Room.GameResultJSON): only the master's table reports a hand, with every seat's score for it,
    // so the hand counts once for the online record of each player in it that has an account here (AI seats
    // have none), as Room counts it on the table: the hand's score, a match, a win (and a self-draw when result
    // is 2) for the winner, a loss for the loser. A first online record starts from the game's initial online
    // score. The answer is the reporter's online record.
    public JsonObject GameReport(string userId, string token, string gameResult)
    {
        lock (gate)
        {
            if (userId == null || token == null || tokens.GetValueOrDefault(token) != userId)
                return Result(Code.Denied);
            JsonObject json = ParseObject(gameResult);
            if (json?["players"] is not JsonArray players)
                return Result(Code.BadRequest);
            reports.Add((userId, gameResult, DateTime.UtcNow));
            foreach (JsonNode player in players)
            {
                string id = Text(player?["player"]);
                if (id == null || !accounts.ContainsKey(id))
                    continue;
                Record r = OnlineRecord(id);
                r.Score += Int(player["score"]);
                r.Matches++;
                if (Text(json["winner"]) == id)
                {
                    r.Wins++;
                    if (Int(json["result"]) == 2)
                        r.SelfDraws++;
                }
                if (Text(json["loser"]) == id)
                    r.Losses++;
                records[1][id] = r;
            }
            return RecordJson(OnlineRecord(userId));
        }
    }

    Record OnlineRecord(string userId) =>
        records[1].GetValueOrDefault(userId) ?? new Record { Score = InitialOnlineScore };

    // iab: a purchase counts only once the order was marked paid (MarkOrderPaid, a test's own call).
    // Points for a product: the number its name ends with (e.g. "points500" -> 500), else PointsPerProduct.
    // An order is registered to one account; registering it again there changes nothing; unregister=1 takes
    // the points back off.
    public JsonObject Iab(string userId, string password, string unregister, string product, string orderId)
    {
        lock (gate)
        {
            Account a = Authorized(userId, password);
            if (a == null)
                return Result(Code.Denied);
            if (string.IsNullOrEmpty(orderId) || (unregister != "0" && unregister != "1")
                || (unregister == "0" && string.IsNullOrEmpty(product)))
                return Result(Code.BadRequest);
            Order order = orders.GetValueOrDefault(orderId);
            if (unregister == "1")
            {
                if (order?.UserId != a.Id)
                    return Result(Code.OrderConflict);
                a.Point -= order.Points;
                order.UserId = null;
                order.Points = 0;
            }
            else
            {
                if (order == null || !order.Paid)
                    return Result(Code.NotPaid);
                if (order.UserId != null && order.UserId != a.Id)
                    return Result(Code.OrderConflict);
                if (order.UserId == null)
                {
                    order.UserId = a.Id;
                    order.Points = ProductPoints(product);
                    a.Point += order.Points;
                }
            }
            return Result(Code.Ok, new JsonObject { ["point"] = a.Point });
        }
    }

    public void MarkOrderPaid(string orderId)
    {
        lock (gate)
        {
            if (!orders.TryGetValue(orderId, out Order order))
                orders[orderId] = order = new Order();
            order.Paid = true;
        }
    }

    static int ProductPoints(string product)
    {
        int start = product.Length;
        while (start > 0 && char.IsAsciiDigit(product[start - 1]))
            start--;
        return start < product.Length && int.TryParse(product[start..], out int n) ? n : PointsPerProduct;
    }

    // The "password" of the update services (Account.GetEncryptedPassword): the e-mail account's password,
    // or the accountid itself for device and Facebook accounts.
    Account Authorized(string userId, string password)
    {
        if (userId == null || !accounts.TryGetValue(userId, out Account a))
            return null;
        string pass = Decode(password);
        return pass != null && pass == (a.Kind == Kind.Email ? a.Password : a.Id) ? a : null;
    }

    Account NewAccount(Kind kind)
    {
        string id;
        do id = RandomNumberGenerator.GetInt32(100000000, 1000000000).ToString();
        while (accounts.ContainsKey(id));
        var a = new Account { Id = id, Kind = kind };
        accounts[id] = a;
        return a;
    }

    // Every login and register hands out a new token; earlier ones stay valid (other devices).
    string NewToken(Account a)
    {
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        tokens[token] = a.Id;
        return token;
    }

    // matches: the stored scoring record's (LoginService int.Parse's it); premium/mute/tileVoice as true/false
    // (AsBool), isPremium as 0/1 (AsInt): no request of the callers makes an account premium, so both say no;
    // userimage only once a photo was uploaded; fbid for Facebook accounts.
    JsonObject AccountJson(Account a, string token)
    {
        var json = new JsonObject
        {
            ["accountid"] = a.Id,
            ["token"] = token,
            ["username"] = a.Username,
            ["matches"] = records[0].GetValueOrDefault(a.Id)?.Matches ?? 0,
            ["point"] = a.Point,
            ["premium"] = false,
            ["isPremium"] = 0,
            ["gender"] = a.Gender,
            ["mute"] = a.Mute,
            ["tileVoice"] = a.TileVoice,
        };
        if (a.ImageUrl != null)
            json["userimage"] = a.ImageUrl;
        if (a.FbId != null)
            json["fbid"] = a.FbId;
        return json;
    }

    // The shape of Record.ToJSONNode (without its code), next to the resultCode.
    static JsonObject RecordJson(Record r)
    {
        var json = Result(Code.Ok);
        json["score"] = r.Score;
        json["matches"] = r.Matches;
        json["wins"] = r.Wins;
        json["selfDraws"] = r.SelfDraws;
        json["losses"] = r.Losses;
        json["fan"] = new JsonArray(r.Fan.Select(n => (JsonNode)n).ToArray());
        if (r.TopScore != null)
            json["topScore"] = r.TopScore.DeepClone();
        return json;
    }

    static JsonObject Result(int code, JsonObject account = null)
    {
        var json = new JsonObject { ["resultCode"] = code };
        if (account != null)
            json["account"] = account;
        return json;
    }

    static bool TryMode(string text, out int mode) => int.TryParse(text, out mode) && (mode == 0 || mode == 1);

    static double Ratio(int part, int matches) => matches == 0 ? 0 : Math.Round((double)part / matches, 2);

    // Root.Encrypt_1 undone: Base64 of UTF-8; null when absent or not Base64.
    static string Decode(string encoded)
    {
        if (encoded == null)
            return null;
        try { return Encoding.UTF8.GetString(Convert.FromBase64String(encoded)); }
        catch (FormatException) { return null; }
    }

    // A JSON object sent as text; null when absent, malformed or not an object.
    static JsonObject ParseObject(string text)
    {
        try { return JsonNode.Parse(text ?? "") as JsonObject; }
        catch (System.Text.Json.JsonException) { return null; }
    }

    // A JSON value as text (strings as they are, numbers as written).
    static string Text(JsonNode node) =>
        node is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : null;

    // The client's JSON writer may send numbers as numbers or as strings.
    static int Int(JsonNode node) => int.TryParse(Text(node), out int n) ? n : 0;
}
