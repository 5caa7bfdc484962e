using System.ComponentModel;
using Newtonsoft.Json;

namespace Autodesk.Revit.Config.Client
{
#pragma warning disable CA1812 // Do not flag DTO

    /// <summary>
    /// Endpoint 
    /// </summary>
    public class Endpoint
    {
        /// <summary>
        /// ctor of Endpoint
        /// </summary>
        /// <param name="host">Host</param>
        /// <param name="path">Path</param>
        /// <param name="port">Port</param>
        /// <param name="query">Query</param>
        /// <param name="scheme">Scheme</param>
        [JsonConstructor]
        public Endpoint(string host, string path, int? port, string query, string scheme)
        {
            // Scheme is assigned as given. [DefaultValue("https")] only affects serialization
            // default handling, so a payload that omits scheme leaves Scheme null here.
            Scheme = scheme;
            Host = host;
            // A null Port means no port was given; ConvertToEndpointElement maps it to -1, which
            // UriBuilder treats as the scheme's default port.
            Port = port;
            Path = path;
            Query = query;
        }

        /// <summary>
        /// scheme
        /// </summary>
        [DefaultValue("https")]
        public string Scheme { get; }

        /// <summary>
        /// host
        /// </summary>
        [JsonRequired]
        public string Host { get; }

        /// <summary>
        /// port
        /// </summary>
        public int? Port { get; }

        /// <summary>
        /// path
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// query
        /// </summary>
        public string Query { get; }
    }
#pragma warning restore CA1812 // Do not flag DTO
}
