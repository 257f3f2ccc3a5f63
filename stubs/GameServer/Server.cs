// Stand-in for the game's servers (not rebuilt): the account, ad, analytics, competition, resource and
// file routes the clients call, on one HTTP server on 127.0.0.1, kept in memory, seeded from data/.
// Routes match from their first known segment on, so any path prefix the clients are given is ignored.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using SimpleJSON;

namespace GameServer
{
    public class Server
    {
        static readonly string[] Roots = { "accounts", "devices", "activities", "properties", "notification-registry", "assignments",
            "media", "inventoryviews", "competitions", "fixtures", "news", "shops", "shop-activities", "lookup" };

        /// <summary>http://127.0.0.1:port, without a trailing slash: the clients' server URL.</summary>
        public string Url { get; private set; }
        public string DataFolder { get; private set; }
        /// <summary>"METHOD path?query" of each request so far, added once it has been handled.</summary>
        public List<string> Requests { get { lock (posted) return new List<string>(requests); } }
        readonly Dictionary<string, long> coins = new Dictionary<string, long>();
        readonly List<string> requests = new List<string>();
        readonly Dictionary<string, List<JSONNode>> posted = new Dictionary<string, List<JSONNode>>();
        readonly JSONNode seed;
        readonly HttpListener listener = new HttpListener();
        int assignments;

        /// <summary>Port 0 picks a free port; dataFolder defaults to the data folder beside the program.</summary>
        public static Server Start(int port, string dataFolder = null)
        {
            return new Server(port, dataFolder ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
        }

        Server(int port, string dataFolder)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            DataFolder = dataFolder;
            seed = JSON.Parse(File.ReadAllText(Path.Combine(dataFolder, "seed.json")));
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            // Mono's Close does not always wake a pending GetContext: the background thread is not awaited.
            listener.Close();
        }

        /// <summary>A copy of what was stored under a route: "accounts", "devices", "activities", "properties",
        /// "notification-registry", "assignments", "inventoryviews", "shop-activities", "news" (score items).</summary>
        public List<JSONNode> Records(string route)
        {
            lock (posted) return new List<JSONNode>(Stored(route));
        }

        public static void Main(string[] args)
        {
            var server = Start(args.Length > 0 ? int.Parse(args[0]) : 8080, args.Length > 1 ? args[1] : null);
            Console.WriteLine("Game-server stand-in at " + server.Url + " (Enter or end of input stops it)");
            Console.ReadLine();
            server.Stop();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception e) { Console.Error.WriteLine(e); context.Response.Abort(); }
            }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string[] segments = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            object answer;
            lock (posted)
            {
                answer = Route(request.HttpMethod, segments, request.QueryString, JSON.Parse(body));
                requests.Add(request.HttpMethod + " " + request.Url.PathAndQuery);
            }
            byte[] bytes = answer as byte[] ?? (answer == null ? null : Encoding.UTF8.GetBytes(answer.ToString()));
            context.Response.StatusCode = bytes == null ? 404 : 200;
            if (bytes != null)
            {
                context.Response.ContentType = answer is byte[] ? "application/octet-stream" : "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        /// <summary>The answer: JSON, bytes, or null for 404.</summary>
        object Route(string method, string[] segments, NameValueCollection query, JSONNode body)
        {
            int n = segments.Length;
            JSONNode asset = n >= 3 ? Asset(segments[n - 3]) : null;
            if (method == "GET" && asset != null && asset["version"].Value == segments[n - 2] && asset["file_name"].Value == segments[n - 1])
                return File.ReadAllBytes(Path.Combine(DataFolder, asset["file_name"].Value));
            int start = Array.FindIndex(segments, s => Roots.Contains(s));
            if (start < 0)
                return null;
            string[] t = segments.Skip(start).ToArray();
            switch (method + " " + string.Join("/", t))
            {
                case "POST properties/coins": return AddCoins(body);
                case "POST properties": return body is JSONArray ? StoreProperties(body) : SearchProperties(body);
                case "GET properties":
                case "GET accounts":
                case "GET devices":
                case "GET activities": return Data(Stored(t[0]).Where(row => query.AllKeys.All(k => k == null || row[k] == null || row[k].Value == query[k])));
                case "POST accounts":
                case "POST devices":
                case "POST activities":
                case "POST inventoryviews":
                case "POST notification-registry":
                    foreach (JSONNode record in body is JSONArray ? body.Children : new[] { body })
                        Stored(t[0]).Add(record);
                    return body;
                case "POST assignments": return Assign(body);
                case "POST news/search": return News(body);
                case "POST shops/search": return Nodes(seed["shop"].Children.Where(item => Meets(item, body)));
                case "POST shop-activities": return ShopActivities(body);
                case "GET lookup": return Lookup(query["asset_id"]);
            }
            if (method == "GET" && t.Length == 2 && t[0] == "media")
            {
                JSONNode media = seed["media"].Children.FirstOrDefault(m => m["mediaId"].Value == t[1]);
                return media == null ? null : File.ReadAllBytes(Path.Combine(DataFolder, media["file"].Value));
            }
            if (method == "GET" && t[0] == "competitions" && t.Length >= 3 && t[1] == "appId")
            {
                foreach (JSONNode competition in seed["competitions"].Children)
                    competition["currentServerDateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                if (t.Length == 3)
                    return seed["competitions"];
                if (t.Length == 5 && t[3] == "id")
                    return seed["competitions"].Children.FirstOrDefault(c => c["competitionId"].Value == t[4]);
            }
            if (t[0] == "fixtures" && t.Length == 2)
            {
                JSONNode fixture = seed["competitions"].Children.SelectMany(c => c["fixtures"].Children).FirstOrDefault(f => f["fixtureId"].Value == t[1]);
                if (fixture == null || method == "GET")
                    return fixture;
                if (method != "PUT" || query["alt"] != "scoreIncrement")
                    return null;
                AddScore(fixture, body, "teamA");
                AddScore(fixture, body, "teamB");
                return fixture;
            }
            return null;
        }

        List<JSONNode> Stored(string route)
        {
            List<JSONNode> list;
            if (!posted.TryGetValue(route, out list))
                posted[route] = list = new List<JSONNode>();
            return list;
        }

        static JSONArray Nodes(IEnumerable<JSONNode> nodes)
        {
            var array = new JSONArray();
            foreach (JSONNode node in nodes)
                array.Add(node);
            return array;
        }

        static JSONClass Data(IEnumerable<JSONNode> rows)
        {
            var answer = new JSONClass();
            answer["data"] = Nodes(rows);
            return answer;
        }

        static List<string> Values(JSONNode array)
        {
            return array.Children.Select(c => c.Value).ToList();
        }

        /// <summary>True when the item's tags hold every tag of the request.</summary>
        static bool Meets(JSONNode item, JSONNode request)
        {
            List<string> tags = Values(item["tags"]);
            return Values(request["tags"]).All(tags.Contains);
        }

        JSONNode StoreProperties(JSONNode rows)
        {
            List<JSONNode> properties = Stored("properties");
            foreach (JSONNode row in rows.Children)
            {
                properties.RemoveAll(p => p["account_id"].Value == row["account_id"].Value && p["name"].Value == row["name"].Value);
                properties.Add(row);
            }
            return Data(rows.Children);
        }

        JSONNode SearchProperties(JSONNode search)
        {
            List<string> ids = Values(search["account_ids"]), names = Values(search["properties"]);
            return Data(Stored("properties").Where(p => ids.Contains(p["account_id"].Value) && (names.Count == 0 || names.Contains(p["name"].Value))));
        }

        JSONNode AddCoins(JSONNode body)
        {
            string account = body["account_id"].Value;
            long change = body["coins_change"].AsLong, balance;
            coins.TryGetValue(account, out balance);
            coins[account] = balance += change;
            var answer = new JSONClass();
            answer["data"]["value"].AsLong = balance;
            answer["coins_change"].AsLong = change;
            return answer;
        }

        JSONNode Assign(JSONNode request)
        {
            // The media tagged with the inventory id, else one holding every requested tag.
            JSONNode media = seed["media"].Children.FirstOrDefault(m => Values(m["tags"]).Contains(request["inventoryId"].Value))
                ?? seed["media"].Children.FirstOrDefault(m => Meets(m, request));
            if (media == null)
                return null;
            var answer = new JSONClass();
            answer["assignmentId"] = "assignment-" + ++assignments;
            answer["mediaIds"][-1]["mediaId"] = media["mediaId"].Value;
            answer["mediaIds"][0]["lastChanged"] = media["lastChanged"].Value;
            request["assignmentId"] = answer["assignmentId"].Value;
            Stored("assignments").Add(request);
            return answer;
        }

        /// <summary>Adds the body's score for the team to the fixture and records a score news item.</summary>
        void AddScore(JSONNode fixture, JSONNode body, string team)
        {
            long score = body[team + "Score"].AsLong;
            if (score == 0)
                return;
            fixture[team + "Score"].AsLong = fixture[team + "Score"].AsLong + score;
            string account = body["deviceId"].Value;
            JSONNode named = Stored("accounts").LastOrDefault(a => a["account_id"].Value == account && a["full_name"].Value != "");
            var item = new JSONClass();
            item["itemType"] = "score";
            item["playerName"] = named == null ? account : named["full_name"].Value;
            item["team"] = fixture[team + "Name"].Value;
            item["score"].AsLong = score;
            item["fixtureId"] = fixture["fixtureId"].Value;
            item["competitionId"] = fixture["competitionId"].Value;
            Stored("news").Add(item);
        }

        JSONNode News(JSONNode search)
        {
            var answer = new JSONClass();
            answer["createdWhen"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            answer["items"] = Nodes(seed["news"].Children.Concat(Stored("news").Where(item =>
                (search["fixtureId"] == null || item["fixtureId"].Value == search["fixtureId"].Value) &&
                (search["competitionId"] == null || item["competitionId"].Value == search["competitionId"].Value))));
            return answer;
        }

        JSONNode ShopActivities(JSONNode body)
        {
            var answer = new JSONClass();
            answer["shop_activities"] = new JSONArray();
            foreach (JSONNode activity in body["shop_activities"].Children)
            {
                activity["account_id"] = body["account_id"].Value;
                Stored("shop-activities").Add(activity);
                answer["shop_activities"].Add(activity);
            }
            return answer;
        }

        JSONNode Asset(string assetId)
        {
            return seed["assets"].Children.FirstOrDefault(a => a["asset_id"].Value == assetId);
        }

        JSONNode Lookup(string assetId)
        {
            var answer = new JSONClass();
            JSONNode asset = Asset(assetId);
            answer["status"].AsInt = asset == null ? 0 : 1;
            if (asset == null)
                return answer;
            byte[] file = File.ReadAllBytes(Path.Combine(DataFolder, asset["file_name"].Value));
            JSONNode data = JSON.Parse(asset.ToString());
            using (var md5 = MD5.Create())
                data["hash"] = BitConverter.ToString(md5.ComputeHash(file)).Replace("-", "");
            data["size"].AsLong = file.Length;
            answer["data"] = data;
            return answer;
        }
    }
}
