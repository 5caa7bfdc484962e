using System;
using System.Collections.Generic;

namespace Autodesk.Dorvanex.Caching
{
    /// <summary>
    /// Provides means to access an in-memory deep storage.
    /// This means that this is an actuall cache.
    /// </summary>
    public interface IDeepObjectCache : IDisposable
    {
        /// <summary>
        /// Returns false, without replacing the entry, when the key already exists.
        /// </summary>
        bool Add(string key, object value, DateTime expiration);
        bool Add(string key, object value, TimeSpan validFor);
        object AddOrGetExisting(string key, object value, DateTime expiration);
        object AddOrGetExisting(string key, object value, TimeSpan validFor);
        object Get(string key);
        /// <summary>
        /// Yields null when the key is missing or the value is not a T.
        /// </summary>
        T Get<T>(string key) where T : class;
        IDictionary<string, object> Get(IEnumerable<string> keys);
        object Remove(string key);
        /// <summary>
        /// Overwrites any existing entry. The TimeSpan overload sets a fixed lifetime counted from
        /// now.
        /// </summary>
        void Set(string key, object value, DateTime expiration);
        void Set(string key, object value, TimeSpan validFor);
    }
}
