using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace CloudService
{
    /// <summary>
    /// The PubNub relay that stubs/PubnubApi talks to. POST /pubnub/state?channel=&amp;uuid= sets a
    /// client's presence state on a channel (a JSON object) and tells the channel's subscribers
    /// with a "state-change" presence event; POST /pubnub/publish?channel=&amp;uuid= sends a JSON
    /// message. GET /pubnub/subscribe?channels=&amp;since= answers the events of those channels
    /// after the cursor, waiting up to 5 seconds for one; since=-1 answers the current cursor.
    /// </summary>
    public class PubnubRelay
    {
        private readonly List<JsonObject> events = new List<JsonObject>();
        private readonly Dictionary<(string Channel, string Uuid), JsonNode> states = new Dictionary<(string, string), JsonNode>();

        public void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var action = request.Url.AbsolutePath.Substring("/pubnub/".Length);
            if (request.HttpMethod == "POST" && (action == "state" || action == "publish"))
            {
                var payload = JsonNode.Parse(new StreamReader(request.InputStream).ReadToEnd());
                var e = new JsonObject
                {
                    ["channel"] = request.QueryString["channel"],
                    ["uuid"] = request.QueryString["uuid"],
                    ["kind"] = action == "state" ? "presence" : "message"
                };
                if (action == "state")
                {
                    e["event"] = "state-change";
                    e["state"] = payload;
                }
                else
                {
                    e["message"] = payload;
                }
                lock (events)
                {
                    if (action == "state")
                    {
                        states[(request.QueryString["channel"], request.QueryString["uuid"])] = payload.DeepClone();
                    }
                    events.Add(e);
                    Monitor.PulseAll(events);
                }
                return;
            }
            if (request.HttpMethod == "GET" && action == "subscribe")
            {
                var channels = new HashSet<string>((request.QueryString["channels"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries));
                long.TryParse(request.QueryString["since"], out var since);
                JsonArray found;
                long cursor;
                lock (events)
                {
                    var deadline = DateTime.UtcNow.AddSeconds(5);
                    while (since >= 0 && !events.Skip((int)since).Any(e => channels.Contains((string)e["channel"])) && DateTime.UtcNow < deadline)
                    {
                        Monitor.Wait(events, deadline - DateTime.UtcNow);
                    }
                    cursor = events.Count;
                    found = new JsonArray(since < 0 ? new JsonNode[0] : events.Skip((int)since).Where(e => channels.Contains((string)e["channel"])).Select(e => e.DeepClone()).ToArray());
                }
                var bytes = Encoding.UTF8.GetBytes(new JsonObject { ["cursor"] = cursor, ["events"] = found }.ToJsonString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                return;
            }
            context.Response.StatusCode = 404;
        }
    }
}
