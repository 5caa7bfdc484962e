using System;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace CloudService
{
    /// <summary>
    /// Signs resource URIs (path, expiry time and an HMAC of both with the settings' key) and serves
    /// the file behind a valid one with its MD5 in the x-amz-meta-md5 header, as the storage
    /// provider checks it. An expired or altered URI is refused with 403.
    /// </summary>
    public class ResourceSigner
    {
        private readonly CloudSettings settings;
        private readonly DataFolder data;

        public ResourceSigner(CloudSettings settings, DataFolder data)
        {
            this.settings = settings;
            this.data = data;
        }

        public Uri Sign(string relativePath)
        {
            var expires = DateTimeOffset.UtcNow.AddSeconds(settings.UriLifetimeSeconds).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            return new Uri(settings.BaseUri, $"resources/{relativePath}?expires={expires}&signature={Signature(relativePath, expires)}");
        }

        private string Signature(string relativePath, string expires)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(settings.SigningKey)))
            {
                return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(relativePath + "|" + expires))).ToLowerInvariant();
            }
        }

        public void Handle(HttpListenerContext context)
        {
            var relativePath = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring("/resources/".Length));
            var expires = context.Request.QueryString["expires"] ?? "";
            if (context.Request.QueryString["signature"] != Signature(relativePath, expires)
                || !long.TryParse(expires, out var seconds) || DateTimeOffset.FromUnixTimeSeconds(seconds) < DateTimeOffset.UtcNow)
            {
                context.Response.StatusCode = 403;
                return;
            }
            var file = data.File(relativePath);
            if (file == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            var content = System.IO.File.ReadAllBytes(file);
            context.Response.Headers["x-amz-meta-md5"] = Convert.ToBase64String(MD5.HashData(content));
            context.Response.ContentLength64 = content.Length;
            if (context.Request.HttpMethod != "HEAD")
            {
                context.Response.OutputStream.Write(content, 0, content.Length);
            }
        }
    }
}
