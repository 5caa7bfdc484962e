using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CloudService
{
    /// <summary>
    /// The cloud settings JSON that part 005 reads from a service, with its SHA-512 checksum header;
    /// every endpoint in it points at this stand-in. The geo "US" maps to its one region.
    /// </summary>
    public static class SettingsDocument
    {
        public const string ChecksumHeader = "x-amz-meta-ads-sha512";

        public static string Build(Uri baseUri)
        {
            object Endpoint(string path) => new { scheme = baseUri.Scheme, host = baseUri.Host, port = baseUri.Port, path };
            var document = new
            {
                rcm = new
                {
                    geomap = new[] { new { name = "US", region = "local" } },
                    regions = new[]
                    {
                        new
                        {
                            name = "local",
                            endpoints = new
                            {
                                gateway = Endpoint("/gateway"),
                                mgmt = Endpoint("/mgmt"),
                                model = Endpoint(""),
                                versioning = Endpoint("/versioning"),
                                modelPermissions = Endpoint("/permissions")
                            },
                            s3 = new { bucketName = "models", region = "us-east-1", streamTemplate = "{0}/{1}" }
                        }
                    }
                },
                pubNub = new { origin = new { host = new Uri(baseUri, "pubnub").ToString() } }
            };
            return JsonSerializer.Serialize(document);
        }

        public static void Handle(HttpListenerContext context, Uri baseUri)
        {
            var body = Encoding.UTF8.GetBytes(Build(baseUri));
            context.Response.ContentType = "application/json";
            context.Response.Headers[ChecksumHeader] = Convert.ToHexString(SHA512.HashData(body)).ToLowerInvariant();
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
