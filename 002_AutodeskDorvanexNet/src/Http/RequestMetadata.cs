/*
 * Holds the parts of an outgoing request and rebuilds the full request URI from the endpoint, path
 * segments and query parameters each time RequestUri is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Autodesk.Dorvanex.Net.Http
{
    public class RequestMetadata : IRequestMetadata
    {
        private IList<string> _path = new List<string>();

        public RequestMetadata()
        {
            Headers = new Dictionary<string, string>();
            ContentHeaders = new Dictionary<string, string>();
            Parameters = new Dictionary<string, HashSet<string>>();
        }

        public HttpContent Content { get; set; }

        public Uri Endpoint { get; set; }

        public IDictionary<string, string> Headers { get; private set; }

        public IDictionary<string, string> ContentHeaders { get; private set; }

        public HttpMethod Method { get; set; }

        public IDictionary<string, HashSet<string>> Parameters { get; private set; }

        public string Path
        {
            get { return UriStringBuilder.CombinePathComponents(_path); }
            set
            {
                // Clear empties the old list before the new parsed list replaces it, so a list
                // obtained earlier from PathComponents becomes empty.
                _path.Clear();
                _path = UriStringBuilder.ParsePath(value);
            }
        }

        /// <summary>
        /// This is the live list, so adding segments here changes Path and RequestUri.
        /// </summary>
        public IList<string> PathComponents => _path;

        public Uri RequestUri => GetCompleteUri();

        public RestServiceRequest Request { get; set; }

        private Uri GetCompleteUri()
        {
            UriStringBuilder uriBuilder = new UriStringBuilder(Endpoint);
            uriBuilder.PathComponents.AddRange(_path);

            // Keys whose value set is null are skipped; each value in a set adds its own query
            // pair, so key "id" with {"1","2"} yields two "id" components.
            var parameters = Parameters
                .Where(kvp => kvp.Value != null);

            foreach (var kvp in parameters)
            {
                foreach (string val in kvp.Value)
                {
                    uriBuilder.QueryComponents.Add(kvp.Key, val);
                }
            }

            return uriBuilder.ToUri();
        }
    }
}
