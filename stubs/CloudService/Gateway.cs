using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace CloudService
{
    /// <summary>
    /// The gateway REST calls of the cache service's client library, for calls signed with the
    /// settings' token: the PubNub channel configuration, the channel of a model, and the tip
    /// version of a version URN ("urn:local:model:&lt;model guid&gt;:version:&lt;number&gt;").
    /// </summary>
    public class Gateway
    {
        private static readonly Regex VersionUrn = new Regex(@"^urn:local:model:(?<model>[0-9a-fA-F-]{36}):version:(?<number>\d+)$");

        private readonly CloudSettings settings;
        private readonly DataFolder data;

        public Gateway(CloudSettings settings, DataFolder data)
        {
            this.settings = settings;
            this.data = data;
        }

        public static string Channel(Guid model) => "model." + model;

        /// <summary>
        /// The version number a version URN names, or null for another text.
        /// </summary>
        public static (Guid Model, int Number)? ParseVersionUrn(string urn)
        {
            var match = VersionUrn.Match(urn ?? "");
            return match.Success ? (Guid.Parse(match.Groups["model"].Value), int.Parse(match.Groups["number"].Value)) : ((Guid, int)?)null;
        }

        public void Handle(HttpListenerContext context)
        {
            if (context.Request.Headers["Authorization"] != "Bearer " + settings.Token)
            {
                context.Response.StatusCode = 401;
                return;
            }
            var parts = context.Request.Url.AbsolutePath.Substring("/gateway/".Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
            object body = null;
            if (parts.Length == 2 && parts[0] == "channels" && parts[1] == "configuration")
            {
                body = new { subscribeKey = "local-subscribe-key", cipherKey = "", presenceTimeout = 300, heartbeatInterval = 60 };
            }
            else if (parts.Length == 3 && parts[0] == "models" && parts[2] == "channel" && Guid.TryParse(parts[1], out var model) && data.ModelFolder(model) != null)
            {
                body = new { channelId = Channel(model) };
            }
            else if (parts.Length == 4 && parts[0] == "projects" && parts[2] == "versions" && ParseVersionUrn(parts[3]) is var urn && urn != null
                && data.Versions(urn.Value.Model) is var versions && versions != null && versions.Count > 0)
            {
                body = new { item = new { tipVersionUrn = $"urn:local:model:{urn.Value.Model}:version:{versions.Last().Number}" } };
            }

            if (body == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
