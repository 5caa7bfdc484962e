using System;
using System.IO;
using System.Text.Json;

namespace CloudService
{
    /// <summary>
    /// The stand-in's settings: where it listens (loopback), the data folder it serves, the sign-in
    /// token and user that calls must carry, and the key that signs resource URIs.
    /// </summary>
    public class CloudSettings
    {
        public string Url { get; set; } = "http://127.0.0.1:8780/";
        public string DataFolder { get; set; } = "data";
        public string Token { get; set; } = "pac-token";
        public string UserId { get; set; } = "pac-user";
        public string SigningKey { get; set; } = "local-signing-key";
        public int UriLifetimeSeconds { get; set; } = 600;

        /// <summary>
        /// The settings file of the project folder (found upwards from the program), so that a
        /// run serves the data folder beside it.
        /// </summary>
        public static string DefaultPath()
        {
            for (var dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar)))
            {
                if (File.Exists(Path.Combine(dir, "CloudService.csproj")))
                {
                    return Path.Combine(dir, "cloudservice.json");
                }
            }
            return Path.Combine(AppContext.BaseDirectory, "cloudservice.json");
        }

        public static CloudSettings Load(string path)
        {
            var settings = JsonSerializer.Deserialize<CloudSettings>(File.ReadAllText(path));
            // A relative data folder is taken from beside the settings file.
            settings.DataFolder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), settings.DataFolder));
            return settings;
        }

        public Uri BaseUri => new Uri(Url);
    }
}
