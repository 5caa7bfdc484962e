using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Dorvanex
{
    /// <summary>
    ///     Helper class for building and parsing uris from configuration paramters.
    /// </summary>
    public class UriStringBuilder
    {
        private readonly UriBuilder _builder = new UriBuilder();
        private List<string> _path = new List<string>();
        private Dictionary<string, HashSet<string>> _query = new Dictionary<string, HashSet<string>>();

        /// <summary>
        ///     Creates a new instance of this class with the default scheme (http).
        /// </summary>
        public UriStringBuilder()
        {
            // Only the scheme is set here; the UriBuilder default supplies the host and port.
            _builder.Scheme = "http";
        }

        /// <summary>
        ///     Creates a new instance of this class with values from an existing uri.
        /// </summary>
        public UriStringBuilder(Uri uri) : this(uri.ToString())
        {
        }

        /// <summary>
        ///     Creates a new instance of this class with values from an existing uri string.
        /// </summary>
        public UriStringBuilder(string uri)
        {
            // UriBuilder throws on a malformed string. The fragment, user name and password are
            // not copied.
            var builder = new UriBuilder(uri);
            _builder.Scheme = builder.Scheme;
            _builder.Host = builder.Host;
            _builder.Port = builder.Port;
            // Path and query go through the parsers so that the component lists hold them, not
            // _builder.
            Path = builder.Path;
            Query = builder.Query;
        }

        /// <summary>
        ///     Creates a new instance of this class using the supplied scheme and host name.
        /// </summary>
        /// <param name="scheme">URI scheme.</param>
        /// <param name="host">Host name.</param>
        public UriStringBuilder(string scheme, string host) : this()
        {
            _builder.Scheme = scheme;
            _builder.Host = host;
        }

        /// <summary>
        ///     Creates a new instance of this class using the supplied scheme, host name, and port.
        /// </summary>
        /// <param name="scheme">URI scheme.</param>
        /// <param name="host">Host name.</param>
        /// <param name="port">Host port.</param>
        public UriStringBuilder(string scheme, string host, int port) : this(scheme, host)
        {
            _builder.Port = port;
        }

        /// <summary>
        ///     Creates a new instance of this class using the supplied scheme, host name, port, and path.
        /// </summary>
        /// <param name="scheme">URI scheme.</param>
        /// <param name="host">Host name.</param>
        /// <param name="port">Host port.</param>
        /// <param name="path">URI path.</param>
        public UriStringBuilder(string scheme, string host, int port, string path) : this(scheme, host, port)
        {
            Path = path;
        }

        /// <summary>
        ///     Creates a new instance of this class using the supplied scheme, host name, port, path, and query.
        /// </summary>
        /// <param name="scheme">URI scheme.</param>
        /// <param name="host">Host name.</param>
        /// <param name="port">Host port.</param>
        /// <param name="path">URI path.</param>
        /// <param name="query">URI query.</param>
        public UriStringBuilder(string scheme, string host, int port, string path, string query) : this(scheme, host,
            port, path)
        {
            Query = query;
        }

        /// <summary>
        ///     Gets or sets the protocol scheme for the URI.
        /// </summary>
        public string Scheme
        {
            get { return _builder.Scheme; }
            set { _builder.Scheme = value; }
        }

        /// <summary>
        ///     Gets or sets the host for the URI.
        /// </summary>
        public string Host
        {
            get { return _builder.Host; }
            set { _builder.Host = value; }
        }

        /// <summary>
        ///     Gets or sets the port number for the URI.
        /// </summary>
        public int Port
        {
            get { return _builder.Port; }
            set { _builder.Port = value; }
        }

        /// <summary>
        ///     Gets or sets the path for the URI.
        /// </summary>
        public string Path
        {
            get { return CombinePathComponents(_path); }
            set
            {
                _path.Clear();
                // The setter replaces the list with a new one, so a list taken earlier from
                // PathComponents no longer affects this builder.
                _path = ParsePath(value);
            }
        }

        /// <summary>
        ///     Gets the collection of path components that make up <see cref="Path">this.Path</see>
        /// </summary>
        /// <returns>All path components as provided.</returns>
        public List<string> PathComponents => _path;

        /// <summary>
        ///     Gets or sets the URI query.
        /// </summary>
        public string Query
        {
            get { return CombineQueryComponents(_query); }
            set
            {
                _query.Clear();
                // As with Path, QueryComponents taken earlier is detached once Query is set.
                _query = ParseQuery(value);
            }
        }

        /// <summary>
        ///     Gets the collection of query components that make up <see cref="Query">this.Query</see>
        /// </summary>
        /// <returns>All query components as provided.</returns>
        public Dictionary<string, HashSet<string>> QueryComponents => _query;

        /// <summary>
        ///     Creates the string representation of the uri.
        /// </summary>
        /// <returns>A string representing the URI.</returns>
        public override string ToString()
        {
            // Path and query live only in the component collections, so they are pushed into
            // _builder before each build.
            _builder.Path = Path;
            _builder.Query = Query;
            return _builder.ToString();
        }

        /// <summary>
        ///     Creates a Uri object representing the current property values.
        /// </summary>
        /// <returns>A Uri object.</returns>
        public Uri ToUri()
        {
            _builder.Path = Path;
            _builder.Query = Query;
            return _builder.Uri;
        }

        /// <summary>
        ///     Splits the path into components for easier manipulation.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>List of path components in the order they were added.</returns>
        public static List<string> ParsePath(string path)
        {
            // Null, empty or whitespace gives an empty list, and Path then reads as null.
            if (string.IsNullOrWhiteSpace(path))
            {
                return new List<string>();
            }

            //Tolerate input values with the query separator
            var suffixIndex = path.IndexOf('?');
            // A '?' at position 0 is not treated as a separator and is kept as part of the first
            // component.
            if (suffixIndex > 0)
            {
                path = path.Substring(0, suffixIndex);
            }

            // Empty segments are dropped: "/a//b/" gives ["a", "b"], so doubled and trailing
            // slashes are lost.
            return new List<string>(path.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        ///     Assembles the values in a list into a URI path.
        /// </summary>
        public static string CombinePathComponents(IEnumerable<string> components)
        {
            // No components gives null rather than "/", so that UriBuilder gets an empty path.
            if (!components.Any())
            {
                return null;
            }

            var filteredComponents = components.Where(s => s != string.Empty);
            // ["a", "b"] gives "/a/b".
            return string.Format("/{0}", string.Join("/", filteredComponents));
        }

        /// <summary>
        ///     Assembles a uri query into a dictionary for easier manipulation.
        /// </summary>
        /// <param name="query">A well-formed query string.</param>
        /// <returns>A dictionary of query name/value pairs.</returns>
        public static Dictionary<string, HashSet<string>> ParseQuery(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return new Dictionary<string, HashSet<string>>();
            }

            //Tolerate invalid input values
            var suffixIndex = query.IndexOf('?');
            // Text before a '?' that is not at the start is dropped: "x?a=1" becomes "?a=1".
            if (suffixIndex > 0)
            {
                query = query.Substring(suffixIndex, query.Length - suffixIndex);
            }

            var prefixIndex = query.IndexOf('?');
            // Only the first '?' is removed, so "?a=1" becomes "a=1".
            if (prefixIndex != -1)
            {
                query = query.Remove(prefixIndex, 1);
            }

            var dict = new Dictionary<string, HashSet<string>>();
            var components = query.Split(new[] {'&'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var c in components)
            {
                // A pair with no '=' gets an empty value; text after a second '=' stays in the
                // value, as in "a=b=c", which gives value "b=c".
                var kvp = c.Split(new[] {'='}, 2);
                // A repeated name collects its values in one set, so "a=1&a=1" keeps a single "1"
                // and the value order is not guaranteed.
                dict.Add(kvp[0], kvp.Length > 1 ? kvp[1] : string.Empty);
            }
            return dict;
        }

        /// <summary>
        ///     Assembles a query dictionary into a uri query string.
        /// </summary>
        /// <param name="dict">A dictionary of query name/value pairs.</param>
        /// <returns>A well-formed uri query string.</returns>
        public static string CombineQueryComponents(IDictionary<string, HashSet<string>> dict)
        {
            // Each value becomes its own pair: {a: [1, 2]} gives "a=1&a=2". Keys with a null set
            // are skipped, and an empty dictionary gives null.
            return dict.Count == 0 ? null : string.Join("&", dict.Where(kvp => kvp.Value != null).SelectMany(kvp => kvp.Value, (kvp, value) => $"{kvp.Key}={value}"));
        }
    }

    public static class UriStringBuilderHashsetExtension
    {
        public static bool Add(this Dictionary<string, HashSet<string>> dict, string name, string value)
        {
            if (!dict.ContainsKey(name))
            {
                dict[name] = new HashSet<string>();
            }

            // Returns false when the name already held this value.
            return dict[name].Add(value);
        }
    }
}
