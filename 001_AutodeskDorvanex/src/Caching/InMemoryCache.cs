/*
 * Implements the object cache over the process-wide MemoryCache.Default, so every instance of this
 * class and of its subclasses reads and writes one shared store. Each add and set first passes the
 * value to the overridable AssertObjectIsSerializeable hook, which does nothing here, and then
 * calls the matching MemoryCache method. The TimeSpan overloads turn the validity into an absolute
 * expiry measured from the current UTC time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;

namespace Autodesk.Dorvanex.Caching
{
    public class InMemoryCache : IObjectCache
    {
        /// <summary>
        /// Runs before every add and set. An override can throw from it to reject a value before
        /// anything is stored.
        /// </summary>
        protected virtual void AssertObjectIsSerializeable(object value)
        {
        }

        public bool Add(string key, object value, DateTime expiration)
        {
            AssertObjectIsSerializeable(value);
            return MemoryCache.Default.Add(key, value, expiration);
        }

        public bool Add(string key, object value, TimeSpan validFor)
        {
            AssertObjectIsSerializeable(value);
            // For example, a validFor of 5 minutes at 10:00 UTC expires at 10:05 UTC. The expiry
            // is fixed and is not extended on access.
            return MemoryCache.Default.Add(key, value, DateTime.UtcNow + validFor);
        }

        public object AddOrGetExisting(string key, object value, DateTime expiration)
        {
            AssertObjectIsSerializeable(value);
            return MemoryCache.Default.AddOrGetExisting(key, value, expiration);
        }

        public object AddOrGetExisting(string key, object value, TimeSpan validFor)
        {
            AssertObjectIsSerializeable(value);
            return MemoryCache.Default.AddOrGetExisting(key, value, DateTime.UtcNow + validFor);
        }

        public object Get(string key)
        {
            return MemoryCache.Default.Get(key);
        }

        public T Get<T>(string key) where T : class
        {
            // The as cast returns null both when the key is missing and when the stored value is
            // of another type.
            return Get(key) as T;
        }

        public IDictionary<string, object> Get(IEnumerable<string> keys)
        {
            return MemoryCache.Default.GetValues(keys);
        }

        public object Remove(string key)
        {
            return MemoryCache.Default.Remove(key);
        }

        public void Set(string key, object value, DateTime expiration)
        {
            AssertObjectIsSerializeable(value);
            MemoryCache.Default.Set(key, value, expiration);
        }

        public void Set(string key, object value, TimeSpan validFor)
        {
            AssertObjectIsSerializeable(value);
            MemoryCache.Default.Set(key, value, DateTime.UtcNow + validFor);
        }

        /// <summary>
        /// Disposing leaves the shared default cache untouched, so other instances keep working.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
