/*
 * Adapts an IDeepObjectCache to the IDistributedCache interface, so byte arrays are stored in and
 * read from that object cache. Each async method runs its synchronous counterpart on the calling
 * thread and returns an already-completed task, and none of them uses the cancellation token. Set
 * turns the entry options into a call to one of the two Set overloads of the wrapped cache.
 * Refresh and RefreshAsync do nothing.
 */
using Microsoft.Extensions.Caching.Distributed;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.Dorvanex.Caching
{
    public class DistributedObjectCache : IDistributedCache
    {
        private readonly IDeepObjectCache _cache;

        public DistributedObjectCache(IDeepObjectCache cache)
        {
            Guard.IsNull(cache, nameof(IDeepObjectCache));
            _cache = cache;
        }

        public byte[] Get(string key)
        {
            return _cache.Get<byte[]>(key);
        }

        public Task<byte[]> GetAsync(string key, CancellationToken token = default(CancellationToken))
        {
            return Task.FromResult(Get(key));
        }

        public void Set(string key, byte[] value, DistributedCacheEntryOptions options)
        {
            // Only the first option that has a value is used, checked in this order: absolute,
            // then relative to now, then sliding. For example, options with both an absolute time
            // and a sliding window keep only the absolute time.
            if (options.AbsoluteExpiration.HasValue)
            {
                _cache.Set(key, value, options.AbsoluteExpiration.Value.UtcDateTime);
            } 
            else if (options.AbsoluteExpirationRelativeToNow.HasValue)
            {
                _cache.Set(key, value, options.AbsoluteExpirationRelativeToNow.Value);
            }
            else if (options.SlidingExpiration.HasValue)
            {
                // The sliding window is passed as a plain TimeSpan validity, and nothing here
                // renews it on access because Refresh is empty.
                _cache.Set(key, value, options.SlidingExpiration.Value);
            }
            else
            {
                // Options with no expiration of any kind are rejected with an exception.
                throw new InvalidOperationException();
            }
        }

        public Task SetAsync(string key, byte[] value, DistributedCacheEntryOptions options, CancellationToken token = default(CancellationToken))
        {
            Set(key, value, options);
            return Task.FromResult(1);
        }

        public void Refresh(string key)
        {
        }

        public Task RefreshAsync(string key, CancellationToken token = default(CancellationToken))
        {
            return Task.FromResult(1);
        }

        public void Remove(string key)
        {
            _cache.Remove(key);
        }

        public Task RemoveAsync(string key, CancellationToken token = default(CancellationToken))
        {
            Remove(key);
            return Task.FromResult(1);
        }
    }
}
