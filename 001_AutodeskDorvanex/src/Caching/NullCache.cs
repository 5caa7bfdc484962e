/*
 * Implements all three cache contracts as a cache that stores nothing. Adds report failure, single
 * gets and removes return null, multi-key gets return an empty dictionary, and sets and Dispose do
 * nothing.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.Dorvanex.Caching
{
    public class NullCache : IObjectCache, IDeepObjectCache, IGlobalObjectCache
    {
        public bool Add(string key, object value, DateTime expiration)
        {
            return false;
        }

        public bool Add(string key, object value, TimeSpan validFor)
        {
            return false;
        }

        public object AddOrGetExisting(string key, object value, DateTime expiration)
        {
            // Null is the same result MemoryCache gives when no entry existed, but the given value
            // is not stored.
            return null;
        }

        public object AddOrGetExisting(string key, object value, TimeSpan validFor)
        {
            return null;
        }

        public object Get(string key)
        {
            return null;
        }

        public T Get<T>(string key) where T : class
        {
            return null;
        }

        public IDictionary<string, object> Get(IEnumerable<string> keys)
        {
            // Returns a new empty dictionary rather than null, so callers can enumerate the result
            // without a null check.
            return new Dictionary<string, object>();
        }

        public object Remove(string key)
        {
            return null;
        }

        public void Set(string key, object value, DateTime expiration)
        {
        }

        public void Set(string key, object value, TimeSpan validFor)
        {
        }

        public void Dispose()
        {
        }
    }
}
