/*
 * Contract for a disposable cache of objects by string key. Add, add-or-get and set each come in
 * two forms: one expires at a fixed time and the other after a relative duration.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.Dorvanex.Caching
{
    public interface IObjectCache : IDisposable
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
