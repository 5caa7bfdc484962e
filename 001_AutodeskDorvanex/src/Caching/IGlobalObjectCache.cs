using System;
using System.Collections.Generic;

namespace Autodesk.Dorvanex.Caching
{
    /// <summary>
    /// A cache shared by the whole process; the same members as <see cref="IObjectCache"/>.
    /// </summary>
    public interface IGlobalObjectCache : IDisposable
    {
        bool Add(string key, object value, DateTime expiration);
        bool Add(string key, object value, TimeSpan validFor);
        object AddOrGetExisting(string key, object value, DateTime expiration);
        object AddOrGetExisting(string key, object value, TimeSpan validFor);
        object Get(string key);
        T Get<T>(string key) where T : class;
        IDictionary<string, object> Get(IEnumerable<string> keys);
        object Remove(string key);
        void Set(string key, object value, DateTime expiration);
        void Set(string key, object value, TimeSpan validFor);
    }
}
