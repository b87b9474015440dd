// Stand-in for the game's server (its backend and its content host): HTTP on 127.0.0.1 answering the ten routes BackendManager
// calls, with all state in memory, and serving the content files (baked game data, bundles) from a folder.
//
// Backend: POST (or GET) <any prefix>/<route>, form "data=<request JSON>&timestamp=<unix s>&signature=<Base64 HMAC-SHA1>",
// signed as BackendManager signs (the %xx escapes of "data=..&timestamp=.." upper-cased, the secret appended, keyed with the
// secret). A bad signature answers 403. Routes: startSession, checkContent, loadGame, saveGame, claimDailyReward,
// updateClaimedCredits, addPlatform, getUIDs, setScore, getScores. A player route with an unknown uid or a stale session key
// answers needsRefresh.
// Content: GET /content/<relative path> serves <content folder>/<relative path> with an ETag (quoted MD5 of the body).
// <content folder>/manifest.json lists what is offered, read on every startSession/checkContent:
//   {"bakedGameDataInfo":{"path":"bakedGameData.txt","timestamp":2},"bundlesInfo":[{"bundleName":"localization","path":"bundles/localization","timestamp":2}]}
// The game-content version (gvTimestamp) is the highest timestamp in it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class Server
    {
        const string ContentPrefix = "/content/";
        const string ManifestFile = "manifest.json";

        class User
        {
            public string Uid;
            public string SessionKey;
            public string UserData = "";
            public int ChainIndex = -1;
            public DateTime? LastClaimDay;
            public List<JObject> Credits = new List<JObject>();
            public Dictionary<string, int> Scores = new Dictionary<string, int>();
        }

        readonly object _lock = new object();
        readonly Dictionary<string, User> _users = new Dictionary<string, User>();
        readonly Dictionary<string, string> _uidsByPlatformId = new Dictionary<string, string>();
        int _nextCreditId = 1;

        HttpListener _listener;
        string _contentFolder;
        string _secret;

        /// <summary>Base URL, e.g. http://127.0.0.1:8085 (BackendSettings' _serverURL; content is at Url + "/content").</summary>
        public string Url { get; private set; }

        /// <summary>Clients older than this version get needsUpgrade. Null: none.</summary>
        public string MinClientVersion { get; set; }

        /// <summary>The next this many content responses carry a wrong ETag (a corrupted download, as the client sees it).</summary>
        public int BadETagsToSend { get; set; }

        /// <summary>Starts listening on 127.0.0.1:port (0 picks a free port). Users and saves survive Stop and a new Start.</summary>
        public void Start(int port, string contentFolder, string secret)
        {
            if (port == 0) port = FreePort();
            _contentFolder = contentFolder;
            _secret = secret ?? "";
            Url = "http://127.0.0.1:" + port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();

            var listener = _listener;
            new Thread(() => Listen(listener)) { IsBackground = true, Name = "GameServer" }.Start();
        }

        /// <summary>A port on 127.0.0.1 that nothing listens on now.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Stop()
        {
            if (_listener == null) return;
            _listener.Close();
            _listener = null;
        }

        /// <summary>Forgets every session key, so each player's next call answers needsRefresh.</summary>
        public void ExpireSessions()
        {
            lock (_lock)
                foreach (var user in _users.Values) user.SessionKey = null;
        }

        /// <summary>
        /// Queues a credit (gift) for a player: creditItems as the client reads them, e.g. {"coins":100}. Returns its id. It is sent
        /// with every player response until the client reports it claimed.
        /// </summary>
        public int AddCredit(string uid, string message, string creditItemsJson)
        {
            lock (_lock)
            {
                var id = _nextCreditId++;
                GetOrCreateUser(uid).Credits.Add(new JObject { ["id"] = id, ["message"] = message, ["creditItems"] = JObject.Parse(creditItemsJson) });
                return id;
            }
        }

        void Listen(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; } // closed by Stop
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            try
            {
                if (path.StartsWith(ContentPrefix)) ServeContent(context, Uri.UnescapeDataString(path.Substring(ContentPrefix.Length)));
                else HandleRoute(context, path.Substring(path.LastIndexOf('/') + 1));
            }
            catch (Exception e)
            {
                Console.WriteLine("GameServer: " + path + " failed: " + e);
                try { Respond(context, 500, new JObject { ["success"] = false, ["error"] = "SERVER_ERROR" }); } catch (Exception) { }
            }
        }

        #region Backend routes

        void HandleRoute(HttpListenerContext context, string route)
        {
            string body;
            if (context.Request.HttpMethod == "POST")
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            else
                body = context.Request.Url.Query.TrimStart('?');

            var form = body.Split('&').Select(x => x.Split(new[] { '=' }, 2)).Where(x => x.Length == 2)
                .ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1]));

            if (!form.ContainsKey("data") || !IsSignatureValid(body, form))
            {
                Respond(context, 403, new JObject { ["success"] = false, ["error"] = "INVALID_SIGNATURE" });
                return;
            }

            var data = JObject.Parse(form["data"]);
            JObject response;
            lock (_lock)
                response = Answer(route, data);

            if (response == null) Respond(context, 404, new JObject { ["success"] = false, ["error"] = "UNKNOWN_ROUTE" });
            else Respond(context, 200, response);
        }

        /// <summary>Signed part: the body before "&amp;signature=", its %xx escapes upper-cased, then the secret.</summary>
        bool IsSignatureValid(string body, Dictionary<string, string> form)
        {
            var signatureStart = body.IndexOf("&signature=", StringComparison.Ordinal);
            if (signatureStart < 0 || !form.ContainsKey("signature")) return false;

            var signed = Regex.Replace(body.Substring(0, signatureStart), "%[0-9a-fA-F]{2}", m => m.Value.ToUpperInvariant());
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(_secret)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(signed + _secret))) == form["signature"];
        }

        JObject Answer(string route, JObject data)
        {
            switch (route)
            {
                case "startSession": return StartSession(data);
                case "checkContent": return AddContent(new JObject { ["success"] = true, ["needsUpgrade"] = NeedsUpgrade(data) });
                case "loadGame":
                case "saveGame":
                case "claimDailyReward":
                case "updateClaimedCredits":
                case "addPlatform":
                case "getUIDs":
                case "setScore":
                case "getScores":
                    break;
                default:
                    return null;
            }

            // Player routes: the caller is named by uid (platform "") once it has a session.
            var user = FindUser((string)data["platform"], (string)data["platformId"]);
            if (user == null || user.SessionKey == null || user.SessionKey != (string)data["sessionKey"])
                return new JObject { ["success"] = false, ["needsRefresh"] = true };

            var response = new JObject { ["success"] = true };
            switch (route)
            {
                case "loadGame":
                    response["userData"] = user.UserData;
                    break;
                case "saveGame":
                    user.UserData = (string)data["userData"] ?? "";
                    break;
                case "claimDailyReward":
                    ClaimDailyReward(user, (int)data["chainLength"], response);
                    break;
                case "updateClaimedCredits":
                    var claimed = data["claimedCreditIDs"].Values<int>().ToList();
                    user.Credits.RemoveAll(x => claimed.Contains((int)x["id"]));
                    break;
                case "addPlatform":
                    AddPlatform(user, (JObject)data["newPlatform"], (int)data["remapBehaviour"], response);
                    break;
                case "getUIDs":
                    response["uids"] = new JArray(data["platformIDs"].Select(x => new { id = x, user = FindUser((string)x["platform"], (string)x["platformId"]) })
                        .Where(x => x.user != null)
                        .Select(x => new JObject { ["platformID"] = x.id, ["userID"] = x.user.Uid }));
                    break;
                case "setScore":
                    var level = LevelKey(data);
                    int best;
                    user.Scores[level] = user.Scores.TryGetValue(level, out best) ? Math.Max(best, (int)data["score"]) : (int)data["score"];
                    break;
                case "getScores":
                    var key = LevelKey(data);
                    response["scores"] = new JArray(data["uids"].Values<string>().Distinct().Where(x => x != null && _users.ContainsKey(x) && _users[x].Scores.ContainsKey(key))
                        .Select(x => new JObject { ["uid"] = x, ["score"] = _users[x].Scores[key] }));
                    break;
            }

            response["credits"] = new JArray(user.Credits.Select(x => x.DeepClone()));
            response["gvTimestamp"] = ReadManifest()["gvTimestamp"];
            return response;
        }

        JObject StartSession(JObject data)
        {
            var platform = (string)data["platform"] ?? "";
            var platformId = (string)data["platformId"] ?? "";
            var user = FindUser(platform, platformId);
            if (user == null)
            {
                // A uid this server doesn't know (its state was lost) keeps that uid.
                user = GetOrCreateUser(platform == "" ? platformId : Guid.NewGuid().ToString("N"));
                if (platform != "") _uidsByPlatformId[platform + "/" + platformId] = user.Uid;
            }

            user.SessionKey = Guid.NewGuid().ToString("N");
            return AddContent(new JObject
            {
                ["success"] = true,
                ["sessionKey"] = user.SessionKey,
                ["needsUpgrade"] = NeedsUpgrade(data),
                ["uid"] = user.Uid,
                ["rootURL"] = Url,
            });
        }

        /// <summary>One reward a UTC day; the chain goes on the day after a claim and starts again after a missed day.</summary>
        static void ClaimDailyReward(User user, int chainLength, JObject response)
        {
            var today = DateTime.UtcNow.Date;
            var getReward = user.LastClaimDay != today;
            var wasReset = false;
            if (getReward)
            {
                if (user.LastClaimDay == today.AddDays(-1))
                    user.ChainIndex = (user.ChainIndex + 1) % Math.Max(1, chainLength);
                else
                {
                    wasReset = user.LastClaimDay != null;
                    user.ChainIndex = 0;
                }
                user.LastClaimDay = today;
            }

            response["chainIndex"] = user.ChainIndex;
            response["wasReset"] = wasReset;
            response["getReward"] = getReward;
        }

        /// <summary>
        /// Links a platform id (Facebook) to the player. Already linked to another player: Confirm (0) answers needsRemapConfirmation
        /// with that player's save, RemapToLocalUser (1) moves the link to the caller, RemapToAssociatedUser (2) leaves it.
        /// </summary>
        void AddPlatform(User user, JObject newPlatform, int remapBehaviour, JObject response)
        {
            var key = (string)newPlatform["platform"] + "/" + (string)newPlatform["platformId"];
            string otherUid;
            var linkedToOther = _uidsByPlatformId.TryGetValue(key, out otherUid) && otherUid != user.Uid;

            response["needsRemapConfirmation"] = linkedToOther && remapBehaviour == 0;
            response["otherUserData"] = linkedToOther ? _users[otherUid].UserData : "";
            if (!linkedToOther || remapBehaviour == 1)
                _uidsByPlatformId[key] = user.Uid;
        }

        User FindUser(string platform, string platformId)
        {
            string uid;
            if (string.IsNullOrEmpty(platform)) uid = platformId;
            else if (!_uidsByPlatformId.TryGetValue(platform + "/" + platformId, out uid)) return null;

            User user;
            return uid != null && _users.TryGetValue(uid, out user) ? user : null;
        }

        User GetOrCreateUser(string uid)
        {
            User user;
            if (!_users.TryGetValue(uid, out user)) _users[uid] = user = new User { Uid = uid };
            return user;
        }

        bool NeedsUpgrade(JObject data)
        {
            Version client;
            return MinClientVersion != null && Version.TryParse((string)data["clientVersion"], out client) && client < Version.Parse(MinClientVersion);
        }

        static string LevelKey(JObject data)
        {
            return data["campaignName"] + "/" + data["worldIndex"] + "/" + data["levelIndex"];
        }

        #endregion

        #region Content

        /// <summary>The content folder's manifest.json with gvTimestamp added; empty when there is none.</summary>
        JObject ReadManifest()
        {
            var path = _contentFolder == null ? null : Path.Combine(_contentFolder, ManifestFile);
            var manifest = path != null && File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            if (manifest["bakedGameDataInfo"] == null) manifest["bakedGameDataInfo"] = new JObject { ["path"] = "", ["timestamp"] = -1 };
            if (manifest["bundlesInfo"] == null) manifest["bundlesInfo"] = new JArray();

            manifest["gvTimestamp"] = manifest["bundlesInfo"].Select(x => (int)x["timestamp"])
                .Concat(new[] { (int)manifest["bakedGameDataInfo"]["timestamp"] }).Max();
            return manifest;
        }

        JObject AddContent(JObject response)
        {
            var manifest = ReadManifest();
            response["bundlesInfo"] = manifest["bundlesInfo"];
            response["bakedGameDataInfo"] = manifest["bakedGameDataInfo"];
            response["gvTimestamp"] = manifest["gvTimestamp"];
            return response;
        }

        void ServeContent(HttpListenerContext context, string relativePath)
        {
            var path = _contentFolder == null ? null : Path.Combine(_contentFolder, relativePath);
            if (path == null || !File.Exists(path))
            {
                Log(context, 404);
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }

            var bytes = File.ReadAllBytes(path);
            byte[] hash;
            using (var md5 = MD5.Create())
                hash = md5.ComputeHash(bytes);
            lock (_lock)
            {
                if (BadETagsToSend > 0)
                {
                    BadETagsToSend--;
                    hash[0] ^= 0xff;
                }
            }

            context.Response.Headers["ETag"] = "\"" + BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant() + "\"";
            context.Response.ContentType = "application/octet-stream";
            Log(context, 200);
            context.Response.Close(bytes, false);
        }

        #endregion

        void Respond(HttpListenerContext context, int status, JObject body)
        {
            Log(context, status);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.Close(Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None)), false);
        }

        static void Log(HttpListenerContext context, int status)
        {
            Console.WriteLine("GameServer: " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " -> " + status);
        }
    }
}
