/*
 * Process-wide source of WCF proxies: a lazily created singleton wraps one ProxyManager and hands
 * out health, streamed, buffered, long-running buffered and fast proxies for a configured
 * endpoint. With caching on, the default for the one-argument overloads, proxies are kept in
 * channelCache per endpoint, binding and contract. A cached proxy is reused while its channel is
 * open, replaced when it is not, and dropped when its channel faults. Without caching, each call
 * returns a fresh proxy that nothing here keeps. One reader-writer lock guards the cache in
 * GetChannelFromCache, HandleFaultedClientProxy and ClearProxyCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;
using Autodesk.Dorvanex.Configuration;
using System.ServiceModel;
using System.Threading;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy
{
    public class ProxyProvider : IDisposable
    {
        #region Static Members

        private IProxyManager proxyManager;
        /// <summary>
        /// volatile so a thread that sees a non-null reference outside the lock also sees a fully
        /// constructed provider.
        /// </summary>
        private static volatile ProxyProvider proxyProvider;
        private ReaderWriterLockSlim rwl = new ReaderWriterLockSlim();

        #endregion

        /// <summary>
        /// Keyed by GetChannelKey. Every caller asking with the same action type, endpoint and
        /// contract gets the same proxy. Entries are disposed here by ClearProxyCache, eviction or
        /// fault handling.
        /// </summary>
        private Dictionary<string, IClientProxy> channelCache = new Dictionary<string, IClientProxy>();

        #region Singleton Definition
        private static object lockObj = new object();
        public static ProxyProvider Instance
        {
            get
            {
                if (proxyProvider == null)
                {
                    lock (lockObj)
                    {
                        // The second check inside the lock stops two threads that both saw null
                        // from building two providers.
                        if (proxyProvider == null)
                        {
                            // Only the model service contract is registered, so asking for any
                            // other contract fails with ProxyGenerationException from the
                            // manager's factory lookup.
                            List<string> serviceContracts = new List<string>();
                            serviceContracts.Add("Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model.IModelService, Autodesk.C4R.Model.Common");
                            proxyProvider = new ProxyProvider(serviceContracts);
                        }
                    }
                }
                return proxyProvider;
            }
        }

        private ProxyProvider(List<string> serviceContracts)
        {
            proxyManager = new ProxyManager(serviceContracts);
        }
        #endregion


        #region Public Members
        /// <summary>
        /// Health proxies are never cached; each call builds a new channel that this class does not
        /// track.
        /// </summary>
        public IClientProxy<T> GetHttpHealthProxy<T>(EndpointElement endpoint)
        {
            return proxyManager.GetProxy<T>(HttpHealthAction.GetAction(endpoint));
        }

        public IClientProxy<T> GetStreamedProxy<T>(EndpointElement endpoint) 
        {
            return GetStreamedProxy<T>(endpoint, true);
        }

        public IClientProxy<T> GetStreamedProxy<T>(EndpointElement endpoint, bool useCache)
        {
            if ( useCache)
                return GetChannelFromCache<T>(BasicHttpStreamAction.GetAction(endpoint));
            return proxyManager.GetProxy<T>(BasicHttpStreamAction.GetAction(endpoint));            
        }

        public IClientProxy<T> GetBufferedProxy<T>(EndpointElement endpoint) 
        {
            return GetBufferedProxy<T>(endpoint, true);
        }

        public IClientProxy<T> GetBufferedProxy<T>(EndpointElement endpoint, bool useCache)
        {
            if (useCache)
                return GetChannelFromCache<T>(BasicHttpBufferAction.GetAction(endpoint));
            return proxyManager.GetProxy<T>(BasicHttpBufferAction.GetAction(endpoint));            
        }

        /// <summary>
        /// Builds the address without creating a channel. For the model service the relative
        /// address is /ModelService2015/ModelService.svc/, so a buffered action yields the path
        /// /ModelService2015/ModelService.svc/basichttpbuffer on the action's host, scheme and
        /// port.
        /// </summary>
        public Uri GetProxyUri<T>(IClientAction action)
        {
            string baseUri = proxyManager.GetRelativeAddressFromFactory(typeof(T));
            return action.GetEndpointAddress(baseUri).Uri;
        }

        public IClientProxy<T> GetLongRunningBufferedProxy<T>(EndpointElement endpoint) 
        {
            return GetLongRunningBufferedProxy<T>(endpoint, true);
        }

        public IClientProxy<T> GetLongRunningBufferedProxy<T>(EndpointElement endpoint, bool useCache)
        {
            if (useCache)
                return GetChannelFromCache<T>(BasicHttpLongRunningBufferAction.GetAction(endpoint));
            return proxyManager.GetProxy<T>(BasicHttpLongRunningBufferAction.GetAction(endpoint));            
        }        

        public IClientProxy<T> GetFastProxy<T>(EndpointElement endpoint) 
        {
            return GetFastProxy<T>(endpoint, true);
        }
        public IClientProxy<T> GetFastProxy<T>(EndpointElement endpoint, bool useCache)
        {
            if (useCache)
                return GetChannelFromCache<T>(BasicHttpFastAction.GetAction(endpoint));
            return proxyManager.GetProxy<T>(BasicHttpFastAction.GetAction(endpoint));
        }

        /// <summary>
        /// Disposes every cached proxy and empties the cache under the write lock; later cached
        /// requests then build new proxies.
        /// </summary>
        public void ClearProxyCache()
        {
            try
            {
                rwl.EnterWriteLock();
                foreach (KeyValuePair<string, IClientProxy> keyValue in channelCache)
                {
                    if (keyValue.Value != null)
                    {
                        keyValue.Value.Dispose();
                    }
                }
                channelCache.Clear();
            }
            finally
            { 
                if( rwl.IsWriteLockHeld ) 
                    rwl.ExitWriteLock();
            }
        }

        #endregion  

        #region Private Methods

        /// <summary>
        /// Gets the channel from cache.
        /// </summary>
        /// <typeparam name="T">The type of the service contract.</typeparam>
        /// <param name="clientAction">The client action.</param>
        /// <returns>the proxy/channel from the cache</returns>
        private IClientProxy<T> GetChannelFromCache<T>(IClientAction clientAction)
        {
            String key = GetChannelKey<T>(clientAction);
            IClientProxy<T> cached;

            try
            {
                // Only one thread at a time can hold the upgradeable lock, so concurrent calls
                // here run one after another. That makes the check, eviction and insertion below
                // act as one step.
                rwl.EnterUpgradeableReadLock();
                if (this.channelCache.ContainsKey(key))
                {
                    IChannel channel = this.channelCache[key].Channel;
                    // A proxy whose channel is missing or in any state other than Opened is
                    // disposed and evicted. The write lock is kept afterwards so the block below
                    // can insert a replacement.
                    if (channel == null || !IsChannelOpen(channel))
                    {
                        rwl.EnterWriteLock();
                        this.channelCache[key].Dispose();
                        this.channelCache.Remove(key);
                    }
                }

                if (!this.channelCache.ContainsKey(key))
                {
                    // With the lock's default no-recursion policy, entering the write lock while
                    // already holding it would throw, hence the check.
                    if(!rwl.IsWriteLockHeld)
                         rwl.EnterWriteLock();
                    IClientProxy<T> proxy = proxyManager.GetProxy<T>(clientAction, key);
                    // When ClientProxy sees its channel fault, it closes or aborts the channel and
                    // raises this event, which evicts the entry.
                    proxy.FaultedClientProxy += (new EventHandler(HandleFaultedClientProxy));
                    this.channelCache.Add(key, proxy);
                }
                cached = (IClientProxy<T>) this.channelCache[key];
            }
            finally
            {
                // The write lock must be released before the upgradeable lock it was entered from,
                // the reverse of entry order.
                if (rwl.IsWriteLockHeld)
                    rwl.ExitWriteLock();
                if (rwl.IsUpgradeableReadLockHeld)
                    rwl.ExitUpgradeableReadLock();
            }

            // The proxy was read while the lock was held, so a concurrent fault handler cannot
            // remove it first.
            return cached;
        }

        private void HandleFaultedClientProxy(object sender, EventArgs e)
        {
            try
            {
                // The sender is the faulted ClientProxy. It is disposed before the lock is taken,
                // so the write lock covers only the removal. Its ChannelKey, set by
                // ProxyManager.GetProxy from the cache key, locates its entry.
                IClientProxy proxy = (IClientProxy) sender;
                proxy.Dispose();
                rwl.EnterWriteLock();
                // Only this proxy's own entry is removed; ClearProxyCache or an eviction may already
                // have dropped it or put a new proxy under the key.
                if (this.channelCache.TryGetValue(proxy.ChannelKey, out var current) && current == proxy)
                    this.channelCache.Remove(proxy.ChannelKey);
            }
            finally
            {
                if( rwl.IsWriteLockHeld) 
                    rwl.ExitWriteLock();
            }
        }

        private string GetChannelKey<T>(IClientAction clientAction)
        {
            return clientAction.GetEndpointAddress(string.Empty) + ":" + typeof(T).Name;
        }

        private bool IsChannelOpen(IChannel channel)
        {
            bool channelState = false;
            if (channel != null)
            {
                // Any state other than Opened, including Created, Closed and Faulted, counts as
                // not open.
                if (channel.State == CommunicationState.Opened)
                    channelState = true;
            }
            return channelState;
        }

        #endregion

        #region IDisposable Members
        private bool disposed;

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // The lock is disposed and nulled first, so methods that take it must not run
                    // after Dispose. ProxyManager's Dispose then closes or aborts its cached
                    // channel factories.
                    if (rwl != null)
                    {
                        rwl.Dispose();
                        rwl = null;
                    }

                    if (proxyManager != null)
                    {
                        proxyManager.Dispose();
                        proxyManager = null;
                    }
                }
                disposed = true;
            }
        }
        #endregion

    }
}
