using System;
using System.Runtime.Serialization;
using System.Threading;
using Autodesk.Dorvanex.Caching;
using Microsoft.Extensions.Caching.Distributed;
using Xunit;

namespace Backend.Tests.Dorvanex
{
    public class CachingTests
    {
        private class NotSerializable
        {
        }

        private static string NewKey() => Guid.NewGuid().ToString();

        [Fact]
        public void InMemoryCacheAddsGetsExpiresAndRemoves()
        {
            var cache = new GlobalInMemoryCache();
            var key = NewKey();

            Assert.True(cache.Add(key, "first", TimeSpan.FromMinutes(5)));
            // Adding to a key that is already present returns false and keeps the stored value.
            // AddOrGetExisting then returns that stored value, not the one passed in.
            Assert.False(cache.Add(key, "second", TimeSpan.FromMinutes(5)));
            Assert.Equal("first", cache.AddOrGetExisting(key, "third", TimeSpan.FromMinutes(5)));
            Assert.Equal("first", cache.Get<string>(key));
            // Asking for the wrong type gives null, not an exception.
            Assert.Null(cache.Get<Uri>(key));
            Assert.Equal("first", cache.Get(new[] { key })[key]);

            cache.Set(key, "replaced", DateTime.UtcNow.AddMinutes(5));
            Assert.Equal("replaced", cache.Remove(key));
            Assert.Null(cache.Get(key));

            var shortLived = NewKey();
            cache.Set(shortLived, "soon gone", TimeSpan.FromMilliseconds(200));
            // The sleep is three times the 200 ms lifetime, which leaves room for timer slack
            // before the expiry is checked.
            Thread.Sleep(600);
            Assert.Null(cache.Get(shortLived));
        }

        [Fact]
        public void SerializableCacheRefusesAValueThatCannotBeSerialized()
        {
            var cache = new GlobalInMemorySerializableCache();
            var key = NewKey();

            Assert.Throws<SerializationException>(() => cache.Add(key, new NotSerializable(), TimeSpan.FromMinutes(1)));
            // A value that fails to serialize leaves nothing behind under its key, so the same key
            // can still be added afterwards.
            Assert.Null(cache.Get(key));
            Assert.True(cache.Add(key, new[] { 1, 2 }, TimeSpan.FromMinutes(1)));
        }

        [Fact]
        public void NullCacheKeepsNothing()
        {
            var cache = new NullCache();

            // The null cache reports every Add as not stored, and every read comes back empty.
            Assert.False(cache.Add("k", "v", TimeSpan.FromMinutes(1)));
            cache.Set("k", "v", TimeSpan.FromMinutes(1));
            Assert.Null(cache.AddOrGetExisting("k", "v", TimeSpan.FromMinutes(1)));
            Assert.Null(cache.Get("k"));
            Assert.Empty(cache.Get(new[] { "k" }));
        }

        [Fact]
        public void DistributedAdapterStoresBytesInTheDeepCache()
        {
            var cache = new DistributedObjectCache(new DeepInMemoryCache());
            var key = NewKey();

            cache.Set(key, new byte[] { 1, 2, 3 }, new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(1) });
            Assert.Equal(new byte[] { 1, 2, 3 }, cache.GetAsync(key).Result);

            cache.Remove(key);
            Assert.Null(cache.Get(key));

            // Options that give no expiration at all are refused.
            Assert.Throws<InvalidOperationException>(() => cache.Set(key, new byte[] { 1 }, new DistributedCacheEntryOptions()));
            Assert.Throws<ArgumentNullException>(() => new DistributedObjectCache(null));
        }
    }
}
