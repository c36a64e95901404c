// Stand-in for the game's backend (profile, data files, every ProfileManager.Request*), not this project's: an
// HttpListener on the address of data/ServerSettings.json. It keeps each player's profile as JSON in stateDir (a new
// player on the first login, from data/Backend.json), serves the data files of data/ and answers each command with a
// reply computed from the request and the stored profile. One log line per request.
//
//   GET  /data/<file>  a data file of data/ (the name in any case); 404 when there is none
//   GET  /dlc          the DLC file {Url, Version}
//   GET  /dlc/<v>/<platform>/manifest.json, /dlc/<v>/<platform>/<bundle>: the asset bundles (data/AssetBundles.json)
//   GET  /tips/<image> a loading tip's image (data/LoadingTips.JSON, whose images are served under this address)
//   POST /cmd          {"UID", "Nonce", "Cmd", "Msg": {Strs, Ints, IDs}} ->
//                      {"Nonce", "ServerTime", "Profile"?, "NewCards"?, "Rewards"?, <other lines>?, "Response"?,
//                       "Error"?: {"Type": GracefulFail|SocialError|LinkError, "Key", "Text"?}}
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Player
{
    public sealed partial class Backend : IDisposable
    {
        private readonly string dataDir;
        private readonly string stateDir;
        private readonly object gate = new object();
        private readonly Random random = new Random();

        // the last successful reply per player, given again when the same nonce comes again (a retried request)
        private readonly Dictionary<string, KeyValuePair<long, string>> lastReplies = new Dictionary<string, KeyValuePair<long, string>>();

        private HttpListener listener;
        private Thread thread;
        private JsonObject starting;
        private Dictionary<string, JsonObject> catalogue;

        public Backend(string dataDir, string stateDir)
        {
            this.dataDir = dataDir;
            this.stateDir = stateDir;
        }

        /// <summary>The backend's address, e.g. http://127.0.0.1:47810/ (set by Start).</summary>
        public string Url { get; private set; }

        public void Start()
        {
            JsonObject settings = ReadJson(Path.Combine(dataDir, "ServerSettings.json")).AsObject();
            string host = (string)settings["BackendHost"];
            int port = (int)settings["BackendPort"];
            Url = "http://" + host + ":" + port + "/";

            Directory.CreateDirectory(stateDir);
            starting = ReadJson(Path.Combine(dataDir, "Backend.json")).AsObject();

            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "Backend" };
            thread.Start();
            Console.WriteLine("backend started on " + Url + " (players in " + stateDir + ")");
        }

        public void Stop()
        {
            if (listener == null)
            {
                return;
            }
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    HttpListener current = listener;
                    if (current == null || !current.IsListening)
                    {
                        return;
                    }
                    context = current.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Log(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " -> 500 " + e.Message);
                    TryAnswer(context.Response, 500, "text/plain", e.Message);
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimStart('/');

            if (request.HttpMethod == "GET" && path.StartsWith("data/", StringComparison.Ordinal))
            {
                string name = Uri.UnescapeDataString(path.Substring("data/".Length));
                string file = FindDataFile(name);
                if (file == null)
                {
                    Log("GET data " + name + " -> 404");
                    Answer(context.Response, 404, "text/plain", "no data file " + name);
                    return;
                }
                string text = File.ReadAllText(file);
                if (string.Equals(name, "LoadingTips.JSON", StringComparison.OrdinalIgnoreCase))
                {
                    // each tip's image is served here, under tips/
                    JsonArray tips = JsonNode.Parse(text).AsArray();
                    foreach (JsonNode tip in tips)
                    {
                        tip["imageUrl"] = Url + "tips/" + (string)tip["imageUrl"];
                    }
                    text = tips.ToJsonString();
                }
                Log("GET data " + name + " -> 200 (" + text.Length + " bytes)");
                Answer(context.Response, 200, "application/json", text);
                return;
            }

            if (request.HttpMethod == "GET" && path.StartsWith("dlc/", StringComparison.Ordinal))
            {
                // the DLC content under the DLC url (<version>/<platform>/...): manifest.json is data/AssetBundles.json;
                // a bundle it lists answers its name (the stand-in AssetBundle gives blank placeholders for its assets)
                string rest = Uri.UnescapeDataString(path.Substring("dlc/".Length));
                string leaf = rest.Substring(rest.LastIndexOf('/') + 1);
                string manifest = FindDataFile("AssetBundles.json");
                if (manifest != null && leaf == "manifest.json")
                {
                    Log("GET dlc " + rest + " -> 200");
                    Answer(context.Response, 200, "application/json", File.ReadAllText(manifest));
                    return;
                }
                if (manifest != null && ReadJson(manifest)["assetBundles"] is JsonArray bundles
                    && bundles.Any(bundle => bundle is JsonObject obj && (string)obj["assetBundle"] == leaf))
                {
                    Log("GET dlc " + rest + " -> 200");
                    Answer(context.Response, 200, "application/octet-stream", leaf);
                    return;
                }
                Log("GET dlc " + rest + " -> 404");
                Answer(context.Response, 404, "text/plain", "no DLC content " + rest);
                return;
            }

            if (request.HttpMethod == "GET" && path.StartsWith("tips/", StringComparison.Ordinal))
            {
                // a loading tip's image that data/LoadingTips.JSON names answers its name (the stand-in texture stays blank)
                string image = Uri.UnescapeDataString(path.Substring("tips/".Length));
                string tipsFile = FindDataFile("LoadingTips.JSON");
                if (tipsFile != null && JsonNode.Parse(File.ReadAllText(tipsFile)).AsArray().Any(tip => (string)tip["imageUrl"] == image))
                {
                    Log("GET tips " + image + " -> 200");
                    Answer(context.Response, 200, "application/octet-stream", image);
                    return;
                }
                Log("GET tips " + image + " -> 404");
                Answer(context.Response, 404, "text/plain", "no tip image " + image);
                return;
            }

            if (request.HttpMethod == "GET" && path == "dlc")
            {
                var dlc = new JsonObject { ["Url"] = Url + "dlc/", ["Version"] = 1 };
                Log("GET dlc -> 200");
                Answer(context.Response, 200, "application/json", dlc.ToJsonString());
                return;
            }

            if (request.HttpMethod == "POST" && path == "cmd")
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                string reply;
                string outcome;
                lock (gate)
                {
                    reply = Command(body, out outcome);
                }
                Log(outcome);
                Answer(context.Response, 200, "application/json", reply);
                return;
            }

            Log(request.HttpMethod + " " + path + " -> 404");
            Answer(context.Response, 404, "text/plain", "nothing at " + path);
        }

        //==================================================================================
        // Commands
        //==================================================================================
        private string Command(string body, out string outcome)
        {
            JsonObject envelope = JsonNode.Parse(body).AsObject();
            string uid = (string)envelope["UID"] ?? string.Empty;
            long nonce = envelope["Nonce"] == null ? 0 : (long)envelope["Nonce"];
            string cmd = (string)envelope["Cmd"] ?? string.Empty;
            var msg = new Message(envelope["Msg"] as JsonObject);
            string who = uid.Length == 0 ? "(new)" : uid;

            var reply = new JsonObject();
            Account player = null;

            if (cmd == "login")
            {
                if (TooOld(msg.Str(0)))
                {
                    reply["Nonce"] = 0;
                    reply["ServerTime"] = Now();
                    reply["Error"] = Error("LinkError", "updateRequired", msg.Str(0));
                    outcome = "POST cmd login " + who + " -> LinkError updateRequired (client " + msg.Str(0) + ")";
                    return reply.ToJsonString();
                }
                // the player of the uid the client keeps, else the one this device was last linked with, else a new one
                string device = msg.Str(1);
                player = Load(uid) ?? Load(DeviceOwner(device));
                bool isNew = player == null;
                if (isNew)
                {
                    player = NewPlayer();
                }
                player.Profile["LoginCount"] = (int)player.Profile["LoginCount"] + 1;
                // the code a friend types, as the invite screen reads it (players stored before it had 8 characters)
                player.Profile["AdminID"] = player.Uid.ToUpperInvariant();
                Rank(player);
                Save(player);
                LinkDevice(device, player.Uid);
                reply["UID"] = player.Uid;
                reply["Nonce"] = player.Nonce;
                reply["ServerTime"] = Now();
                reply["Profile"] = player.Profile.DeepClone();
                reply["Response"] = Response(TermsDue(player) ? new[] { isNew ? "new" : "returning", "terms" } : new[] { isNew ? "new" : "returning" });
                outcome = "POST cmd login " + who + " -> " + (isNew ? "new player " : "returning player ") + player.Uid;
                return reply.ToJsonString();
            }

            player = Load(uid);
            reply["Nonce"] = player == null ? 0 : player.Nonce;
            reply["ServerTime"] = Now();
            if (player == null)
            {
                reply["Error"] = Error("LinkError", "unknownPlayer", uid);
                outcome = "POST cmd " + cmd + " " + who + " -> LinkError unknownPlayer";
                return reply.ToJsonString();
            }

            KeyValuePair<long, string> last;
            if (nonce == player.Nonce && lastReplies.TryGetValue(player.Uid, out last) && last.Key == nonce)
            {
                outcome = "POST cmd " + cmd + " " + who + " nonce " + nonce + " -> the same reply again";
                return last.Value;
            }
            if (nonce <= player.Nonce)
            {
                reply["Error"] = Error("GracefulFail", "staleNonce", nonce + "<=" + player.Nonce);
                outcome = "POST cmd " + cmd + " " + who + " nonce " + nonce + " -> GracefulFail staleNonce";
                return reply.ToJsonString();
            }

            var result = new Result(reply);
            try
            {
                Run(cmd, msg, player, result);
            }
            catch (Refusal refusal)
            {
                result.Error = refusal;
            }

            if (result.Error != null)
            {
                // a refused command changes nothing and does not use its nonce
                reply = new JsonObject
                {
                    ["Nonce"] = player.Nonce,
                    ["ServerTime"] = Now(),
                    ["Error"] = Error(result.Error.Type, result.Error.Key, result.Error.Text),
                    ["Profile"] = Load(player.Uid).Profile.DeepClone()
                };
                outcome = "POST cmd " + cmd + " " + who + " nonce " + nonce + " -> " + result.Error.Type + " " + result.Error.Key
                          + (string.IsNullOrEmpty(result.Error.Text) ? "" : "=" + result.Error.Text);
                return reply.ToJsonString();
            }

            player.Nonce = nonce;
            player.State["LastActive"] = NowSeconds();
            Save(player);
            reply["Profile"] = player.Profile.DeepClone();
            if (!reply.ContainsKey("Response"))
            {
                reply["Response"] = Response();
            }
            string text = reply.ToJsonString();
            lastReplies[player.Uid] = new KeyValuePair<long, string>(nonce, text);
            outcome = "POST cmd " + cmd + " " + who + " nonce " + nonce + " -> ok" + (result.Summary.Length > 0 ? " (" + result.Summary + ")" : "");
            return text;
        }

        private static JsonObject Error(string type, string key, string text)
        {
            var error = new JsonObject { ["Type"] = type, ["Key"] = key };
            if (!string.IsNullOrEmpty(text))
            {
                error["Text"] = text;
            }
            return error;
        }

        private static JsonObject Response(params string[] strs)
        {
            return new JsonObject
            {
                ["Strs"] = new JsonArray(strs.Select(s => (JsonNode)JsonValue.Create(s)).ToArray()),
                ["Ints"] = new JsonArray(),
                ["IDs"] = new JsonArray()
            };
        }

        private static double Now()
        {
            return Math.Round(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0, 3);
        }

        private static long NowSeconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        //==================================================================================
        // Players
        //==================================================================================
        private sealed class Account
        {
            public string Uid;
            public long Nonce;
            public long NextIID;
            public JsonObject Profile;
            public JsonObject State;   // the stored file: Nonce, NextIID, Profile, Quests...
        }

        private Account Load(string uid)
        {
            if (string.IsNullOrEmpty(uid) || uid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return null;
            }
            string file = Path.Combine(stateDir, uid + ".json");
            if (!File.Exists(file))
            {
                return null;
            }
            JsonObject state = JsonNode.Parse(File.ReadAllText(file)).AsObject();
            return new Account
            {
                Uid = uid,
                Nonce = (long)state["Nonce"],
                NextIID = (long)state["NextIID"],
                Profile = state["Profile"].AsObject(),
                State = state
            };
        }

        private void Save(Account player)
        {
            player.State["Nonce"] = player.Nonce;
            player.State["NextIID"] = player.NextIID;
            player.State["Profile"] = player.Profile;
            string file = Path.Combine(stateDir, player.Uid + ".json");
            string temp = file + ".tmp";
            File.WriteAllText(temp, player.State.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, file, true);
        }

        // devices.json: which player each device last played
        private JsonObject Devices()
        {
            string file = Path.Combine(stateDir, "devices.json");
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : new JsonObject();
        }

        private string DeviceOwner(string device)
        {
            return string.IsNullOrEmpty(device) ? null : (string)Devices()[device];
        }

        private void LinkDevice(string device, string uid)
        {
            if (string.IsNullOrEmpty(device))
            {
                return;
            }
            JsonObject devices = Devices();
            devices[device] = uid;
            File.WriteAllText(Path.Combine(stateDir, "devices.json"), devices.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        private IEnumerable<Account> AllAccounts()
        {
            return Directory.GetFiles(stateDir, "p*.json").Select(f => Load(Path.GetFileNameWithoutExtension(f))).Where(a => a != null).ToList();
        }

        private Account NewPlayer()
        {
            string uid = "p" + Guid.NewGuid().ToString("N").Substring(0, 12);
            JsonObject start = starting["NewPlayer"].AsObject();
            string name = (string)start["Name"] + random.Next(1000, 10000);
            long now = NowSeconds();

            var profile = new JsonObject
            {
                ["UID"] = uid,
                ["AnalID"] = "a" + uid.Substring(1),
                ["AdminID"] = uid.ToUpperInvariant(),
                ["InviteID"] = uid.Substring(5, 8).ToUpperInvariant(),
                ["Name"] = Uri.EscapeDataString(name),
                ["AvatarName"] = (string)start["AvatarName"],
                ["FirstLogin"] = now,
                ["LoginCount"] = 0,
                ["TutorialStage"] = (int)start["TutorialStage"],
                ["PlayerRank"] = (int)start["PlayerRank"],
                ["Random"] = Math.Round(random.NextDouble(), 4),
                ["PushNotifs"] = 0,
                ["LeagueRank"] = 0,
                ["LeaguesUnlocked"] = false,
                ["LastNaturalBMReset"] = now,
                ["ConsumedOffers"] = new JsonArray(),
                ["Stats"] = new JsonObject(),
                ["Cards"] = new JsonObject()
            };

            var player = new Account { Uid = uid, Nonce = 0, NextIID = 1, Profile = profile, State = new JsonObject() };
            foreach (JsonNode card in start["Cards"].AsArray())
            {
                Give(player, (string)card, null);
            }
            player.State["Quests"] = new JsonArray();
            return player;
        }

        //==================================================================================
        // Cards: each is {IID, FID, Value, ...} in Profile.Cards.<cardType>
        //==================================================================================
        private JsonArray CardList(Account player, string cardType)
        {
            JsonObject groups = player.Profile["Cards"].AsObject();
            if (!groups.ContainsKey(cardType))
            {
                groups[cardType] = new JsonArray();
            }
            return groups[cardType].AsArray();
        }

        private IEnumerable<JsonObject> AllCards(Account player)
        {
            return player.Profile["Cards"].AsObject().SelectMany(g => g.Value.AsArray().Select(c => c.AsObject())).ToList();
        }

        private JsonObject FindCard(Account player, string iid)
        {
            return AllCards(player).FirstOrDefault(c => (string)c["IID"] == iid);
        }

        private JsonObject FindByFriendlyID(Account player, string fid)
        {
            return CardList(player, CardType(fid)).Select(c => c.AsObject()).FirstOrDefault(c => (string)c["FID"] == fid);
        }

        private void RemoveCard(Account player, JsonObject card)
        {
            foreach (var group in player.Profile["Cards"].AsObject())
            {
                JsonArray list = group.Value.AsArray();
                if (list.Contains(card))
                {
                    list.Remove(card);
                    return;
                }
            }
        }

        private long Amount(Account player, string fid)
        {
            JsonObject card = FindByFriendlyID(player, fid);
            return card == null ? 0 : (long)card["Value"];
        }

        // "friendlyID" or "friendlyID:amount": counted goods (commodities, trophies) add to their one card; a chest
        // to unlock is one card each; other cards add to the held card of that friendly id or come as a new one.
        private void Give(Account player, string friendlyID, Result result, bool holdChest = false)
        {
            string[] parts = friendlyID.Split(':');
            string fid = parts[0];
            long amount = parts.Length > 1 ? long.Parse(parts[1]) : 1;
            string cardType = CardType(fid);

            if (cardType == "chest")
            {
                // a chest of its opened kind (bought, a quest's, a season's) opens at once, its cards the reward, unless held
                bool opens = !holdChest && string.IsNullOrEmpty((string)Definition(fid)?["levelUpID"]);
                for (long i = 0; i < amount; i++)
                {
                    if (opens)
                    {
                        OpenChest(player, fid, result);
                        continue;
                    }
                    JsonObject chest = NewCard(player, fid, 1);
                    CardList(player, cardType).Add(chest);
                    result?.NewCard(chest);
                }
                if (!opens)
                {
                    result?.Reward(fid + (amount > 1 ? ":" + amount : ""));
                }
                return;
            }

            // a troop, hero or tower card counts its copies (VS) on the held card of any of its levels
            bool copies = cardType == "creep" || cardType == "hero" || cardType == "tower";
            JsonObject held = copies ? CardList(player, cardType).Select(c => c.AsObject()).FirstOrDefault(c => BaseName((string)c["FID"]) == BaseName(fid))
                : FindByFriendlyID(player, fid);
            if (held != null)
            {
                string count = copies ? "VS" : "Value";
                held[count] = Long(held[count]) + amount;
            }
            else
            {
                held = NewCard(player, fid, cardType == "commodity" || cardType == "trophy" ? amount : Math.Max(1, amount));
                if (copies)
                {
                    held["VS"] = amount;
                }
                if (cardType == "offer")
                {
                    // an offer is on, unbought (Value 0), until its catalogue duration (minutes) has passed: TimeStamps[0]
                    held["Value"] = 0;
                    held["TimeStamps"] = new JsonArray(NowSeconds() + 60 * long.Parse((string)Definition(fid)["offerDuration"]));
                }
                CardList(player, cardType).Add(held);
                result?.NewCard(held);
            }
            result?.Reward(parts.Length > 1 ? fid + ":" + amount : fid);
        }

        // "creepWyvern_1" -> "creepWyvern": a card whatever its level
        private static string BaseName(string fid)
        {
            int level = fid.LastIndexOf('_');
            return level < 0 ? fid : fid.Substring(0, level);
        }

        // Takes "friendlyID:amount" from the held goods, or refuses when there is not enough.
        private void Take(Account player, string cost)
        {
            string[] parts = cost.Split(':');
            long amount = parts.Length > 1 ? long.Parse(parts[1]) : 1;
            JsonObject held = FindByFriendlyID(player, parts[0]);
            long have = held == null ? 0 : Long(held["Value"]);
            if (have < amount)
            {
                throw new Refusal("GracefulFail", "notEnough", parts[0]);
            }
            held["Value"] = have - amount;
        }

        private JsonObject NewCard(Account player, string fid, long value)
        {
            var card = new JsonObject { ["IID"] = "c" + player.NextIID, ["FID"] = fid, ["Value"] = value };
            player.NextIID++;
            return card;
        }

        //==================================================================================
        // The card catalogue (AllTheCards2 of data/), for the kind of a card and its definition
        //==================================================================================
        private static readonly string[] KnownTypes =
        {
            "arenaReward", "commodity", "chest", "creep", "deck", "hero", "misc", "offer", "player", "tower", "trophy"
        };

        private Dictionary<string, JsonObject> Catalogue()
        {
            if (catalogue != null)
            {
                return catalogue;
            }
            catalogue = new Dictionary<string, JsonObject>(StringComparer.Ordinal);
            string file = FindDataFile("AllTheCards2.JSON");
            if (file != null)
            {
                foreach (var kind in ReadJson(file).AsObject())
                {
                    if (kind.Value is JsonArray defs)
                    {
                        foreach (JsonNode def in defs)
                        {
                            if (def is JsonObject obj && obj["friendlyID"] != null)
                            {
                                catalogue[(string)obj["friendlyID"]] = obj;
                            }
                        }
                    }
                }
            }
            return catalogue;
        }

        private JsonObject Definition(string fid)
        {
            JsonObject def;
            return Catalogue().TryGetValue(fid, out def) ? def : null;
        }

        private string CardType(string fid)
        {
            JsonObject def = Definition(fid);
            if (def != null && def["cardType"] != null)
            {
                return (string)def["cardType"];
            }
            foreach (string type in KnownTypes)
            {
                if (fid.StartsWith(type, StringComparison.Ordinal))
                {
                    return type;
                }
            }
            return "misc";
        }

        private static string[] Strings(JsonNode node)
        {
            return node is JsonArray array ? array.Select(n => (string)n).ToArray() : new string[0];
        }

        private static int Int(JsonNode node, int otherwise = 0)
        {
            return node == null ? otherwise : (int)Long(node);
        }

        // a number held as any type (an int set in this run, a long read from a file)
        private static long Long(JsonNode node)
        {
            return node == null ? 0 : (long)double.Parse(node.ToJsonString(), System.Globalization.CultureInfo.InvariantCulture);
        }

        //==================================================================================
        // Data files
        //==================================================================================
        private string FindDataFile(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Contains("..") || name.IndexOfAny(new[] { '/', '\\' }) >= 0)
            {
                return null;
            }
            string exact = Path.Combine(dataDir, name);
            if (File.Exists(exact))
            {
                return exact;
            }
            return Directory.GetFiles(dataDir).FirstOrDefault(f => string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase));
        }

        private static JsonNode ReadJson(string file)
        {
            return JsonNode.Parse(File.ReadAllText(file), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        }

        // The items of a data file that holds an array, or an object whose "data" is one.
        private JsonArray DataItems(string name)
        {
            string file = FindDataFile(name);
            if (file == null)
            {
                return new JsonArray();
            }
            JsonNode json = ReadJson(file);
            if (json is JsonObject obj && obj["data"] is JsonArray data)
            {
                return data;
            }
            return json as JsonArray ?? new JsonArray();
        }

        //==================================================================================
        private static void Answer(HttpListenerResponse response, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.KeepAlive = false;   // a stopped backend leaves no pooled connection that still answers
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }

        private static void TryAnswer(HttpListenerResponse response, int status, string contentType, string text)
        {
            try
            {
                Answer(response, status, contentType, text);
            }
            catch (Exception)
            {
            }
        }

        private static void Log(string line)
        {
            Console.WriteLine("[backend] " + line);
        }
    }
}
