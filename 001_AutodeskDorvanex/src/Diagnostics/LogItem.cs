using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    /// One structured log record: named fields (see <see cref="BaseFacet"/>) written as JSON, with
    /// the process-wide <see cref="GlobalProperties"/> under the item's own.
    /// </summary>
    public class LogItem
    {
        /// <summary>
        /// Fields written with every log item; an item's own value of the same name wins.
        /// </summary>
        public static IDictionary<string, object> GlobalProperties { get; } = new ConcurrentDictionary<string, object>();

        public IDictionary<string, object> Properties { get; } = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Lists the facet in <see cref="BaseFacet.FacetsIncluded"/> once, comma separated.
        /// </summary>
        public void AddIncludedFacet(string facet)
        {
            lock (Properties)
            {
                var facets = Properties.TryGetValue(BaseFacet.FacetsIncluded, out var current)
                    ? ((string)current).Split(',').ToList()
                    : new List<string>();
                if (!facets.Contains(facet))
                {
                    facets.Add(facet);
                }
                Properties[BaseFacet.FacetsIncluded] = string.Join(",", facets);
            }
        }

        /// <summary>
        /// Sets the field, or keeps an existing value when <paramref name="overwrite"/> is false.
        /// </summary>
        public void SetProperty(string key, string value, bool overwrite)
        {
            if (overwrite || !Properties.ContainsKey(key))
            {
                Properties[key] = value;
            }
        }

        public LogItem SetDuration(long milliseconds)
        {
            Properties[BaseFacet.Duration] = milliseconds;
            return this;
        }

        public LogItem SetSourceService(string value)
        {
            SetProperty(BaseFacet.SourceService, value, true);
            return this;
        }

        public void SetStatus(string value, bool overwrite) => SetProperty(BaseFacet.Status, value, overwrite);

        public void SetContextIdentity(string value, bool overwrite) => SetProperty(BaseFacet.ContextIdentity, value, overwrite);

        public void SetContextTenant(string value, bool overwrite) => SetProperty(BaseFacet.ContextTenant, value, overwrite);

        public override string ToString()
        {
            var all = new SortedDictionary<string, object>(GlobalProperties);
            foreach (var pair in Properties)
            {
                all[pair.Key] = pair.Value;
            }
            return JsonConvert.SerializeObject(all);
        }
    }
}
