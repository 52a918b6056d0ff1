// Stand-in for the product's server, which can't be had: a loopback HttpListener serving the
// endpoints the desktop client calls, from a folder of JSON files named after the path's last
// word (members.json holds the one member with its Password; subscription.json, currentplan.json
// are single objects; the rest are lists). What the client PUTs or POSTs is kept in memory for later
// GETs; the files are never written. update/* serves the files of the data folder's update folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElneTiaApi
{
    public class ApiServer : IDisposable
    {
        private static readonly Dictionary<string, (string Property, bool Value)> SubscriptionActions = new()
        {
            ["cancel"] = ("IsCanceling", true), ["continue"] = ("IsCanceling", false),
            ["switch"] = ("IsPending", true), ["revert"] = ("IsPending", false),
        };
        private readonly string _data;
        private readonly Dictionary<string, JToken> _collections = new();
        private readonly HttpListener _listener = new();

        public ApiServer(string dataFolder) => _data = Path.GetFullPath(dataFolder);

        /// <summary>
        /// --data=FOLDER [--port=N]; prints the base URL and serves until killed.
        /// </summary>
        public static void Main(string[] args)
        {
            string Arg(string name) => args.FirstOrDefault(a => a.StartsWith($"--{name}="))?.Substring(name.Length + 3);
            Console.WriteLine(new ApiServer(Arg("data") ?? ".").Start(int.Parse(Arg("port") ?? "0")));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Port 0 takes a free one; returns the base URL.
        /// </summary>
        public string Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var baseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(baseUrl);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    _ = Task.Run(() => Answer(context));
                }
            });
            return baseUrl;
        }

        public void Dispose() => _listener.Close();

        private void Answer(HttpListenerContext context)
        {
            (int Status, object Body) answer;
            try
            {
                var text = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (_collections)
                {
                    answer = Handle(context.Request, text.Length == 0 ? null : JToken.Parse(text));
                }
            }
            catch (Exception e)
            {
                answer = (500, new JValue(e.Message));
            }
            var response = context.Response;
            response.StatusCode = answer.Status;
            var bytes = answer.Body as byte[] ?? (answer.Body is JToken json ? Encoding.UTF8.GetBytes(json.ToString(Formatting.None)) : null);
            if (bytes != null)
            {
                response.ContentType = answer.Body is JToken ? "application/json; charset=utf-8" : "application/octet-stream";
                response.OutputStream.Write(bytes);
            }
            response.Close();
        }

        private (int, object) Handle(HttpListenerRequest request, JToken body)
        {
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
            var segments = path.ToLowerInvariant().Split('/');
            if (segments[0] == "update")
            {
                var file = Path.GetFullPath(Path.Combine(_data, path));
                return file.StartsWith(_data) && File.Exists(file) ? (200, File.ReadAllBytes(file)) : (404, null);
            }
            if (!Authorized(request.Headers["Authorization"], (JObject)Collection("members")))
            {
                return (401, null);
            }
            if (segments.Length < 2 || !Regex.IsMatch(segments[1], "^[a-z]+$"))
            {
                return (404, null);
            }

            var name = segments[1];
            if (name == "outsiderideimages")
            {
                var image = Path.Combine(_data, name, segments.Last() + ".png");
                return File.Exists(image) ? (200, File.ReadAllBytes(image)) : (404, null);
            }
            if (name == "notes")
            {
                var record = Find((JArray)Collection("workoutrecords"), (string)body["WorkoutGuid"]);
                if (record == null)
                {
                    return (404, null);
                }
                record["Notes"] = body["Notes"];
                Stamp(record);
                return (200, body["Notes"]);
            }

            var data = Collection(name);
            if (data is JObject single)
            {
                if (segments.Length > 2 && SubscriptionActions.TryGetValue(segments[2], out var action))
                {
                    single[action.Property] = action.Value;
                }
                else if (body is JObject changes)
                {
                    single.Merge(changes);
                    Stamp(single);
                }
                var copy = (JObject)single.DeepClone();
                copy.Remove("Password");
                return (200, copy);
            }

            var items = (JArray)data;
            var query = request.QueryString;
            switch (request.HttpMethod)
            {
                case "GET":
                    // ?ids=, ?planIds=, ?trainerIds= ask for the items; the bare path for the
                    // id/update list, except teams, which come whole.
                    var keys = query.AllKeys.FirstOrDefault(k => k != null && k.EndsWith("ids", StringComparison.OrdinalIgnoreCase));
                    if (keys != null)
                    {
                        return (200, new JArray(query[keys].Split(',').Select(k => Find(items, k)).Where(x => x != null)));
                    }
                    return (200, name == "teams" ? items : new JArray(items.Select(x => UpdateModel((JObject)x))));
                case "DELETE":
                    var gone = Find(items, query["id"]);
                    gone?.Remove();
                    return (gone == null ? 404 : 200, null);
                default:
                    // PUT and POST keep the item in place of the one with its key.
                    var item = (JObject)body;
                    Find(items, (string)item[Key(item)])?.Remove();
                    Stamp(item);
                    items.Add(WithRideData(item));
                    return (200, item);
            }
        }

        private static bool Authorized(string header, JObject member)
        {
            if (header == null || !header.StartsWith("Basic "))
            {
                return false;
            }
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
            return pair.Length == 2 && pair[1] == (string)member["Password"]
                && new[] { (string)member["Username"], (string)member["Email"] }.Contains(pair[0], StringComparer.OrdinalIgnoreCase);
        }

        private JToken Collection(string name)
        {
            if (!_collections.TryGetValue(name, out var data))
            {
                var file = Path.Combine(_data, name + ".json");
                _collections[name] = data = File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : new JArray();
            }
            return data;
        }

        private static string Key(JObject item) => item["TrainerId"] != null ? "TrainerId" : "Id";

        private static JObject Find(JArray items, string key) => key == null ? null
            : items.OfType<JObject>().FirstOrDefault(x => string.Equals((string)x[Key(x)], key, StringComparison.OrdinalIgnoreCase));

        private static void Stamp(JObject item) => item[item["LastUpdate"] != null ? "LastUpdate" : "Updated"] = DateTime.UtcNow;

        /// <summary>
        /// Int keys go in Id, Guid keys in Guid.
        /// </summary>
        private static JObject UpdateModel(JObject item)
        {
            var key = item[Key(item)];
            var isInt = key.Type == JTokenType.Integer;
            return new JObject
            {
                ["Id"] = isInt ? key : 0,
                ["Guid"] = isInt ? Guid.Empty.ToString() : key,
                ["Updated"] = item["Updated"] ?? item["LastUpdate"],
            };
        }

        /// <summary>
        /// A ride is pushed with its points in Package and pulled with them in Data (rideData=json).
        /// </summary>
        private static JObject WithRideData(JObject item)
        {
            if (item["Package"] is JObject package)
            {
                item["Data"] = new JObject
                {
                    ["WorkoutDataPoints"] = new JArray(package["DataList"]?.Select(d => new JObject
                    {
                        ["T"] = d["_ticks"], ["W"] = d["Watts"], ["C"] = d["Cadence"], ["H"] = d["HRate"],
                        ["D"] = d["Distance"], ["S"] = d["Kmh"], ["A"] = d["TargetData"],
                    }) ?? Enumerable.Empty<JObject>()),
                    ["WorkoutFilePoints"] = package["WorkoutFilePoints"],
                    ["ExtendIntervals"] = package["ExtendIntervals"],
                };
                item.Remove("Package");
            }
            return item;
        }
    }
}
