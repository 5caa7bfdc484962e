using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.RS.Common.ClientServer.Helper.Exceptions;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Net;
using System.Threading;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy
{
    /// <summary>
    /// Maps each service contract type to a ClientProxyFactory and hands out proxies per client
    /// action.
    /// </summary>
    public class ProxyManager : IProxyManager
    {
        #region Initalizers
        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyManager"/> class.
        /// </summary>
        /// <param name="serviceContracts"></param>
        public ProxyManager(List<string> serviceContracts)
        {
            // These are process-wide HTTP settings: no "Expect: 100-continue" handshake and no
            // Nagle delay. They affect every HttpWebRequest in the process, not just these
            // proxies.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.UseNagleAlgorithm = false;

            try
            {
                rwl.EnterWriteLock();
                this.proxyFactoryCache = new Dictionary<Type, IClientProxyFactory>();

                foreach (var serviceContract in serviceContracts)
                {
                    // Each entry must be an assembly-qualified type name. If the type cannot be
                    // found, GetType returns null and the next line throws.
                    Type contractType = Type.GetType(serviceContract);
                    // The first character is stripped from the contract name, which assumes an
                    // interface-style "I" prefix. For example, "IModelService" gives
                    // "/ModelService2015/ModelService.svc/".
                    var serviceName = contractType.Name.Substring(1);
                    // A duplicate contract name throws ArgumentException from Dictionary.Add.
                    this.proxyFactoryCache.Add(contractType,
                        new ClientProxyFactory(this, "/" + serviceName + "2015/" + serviceName + ".svc/"));
                }
            }
            finally
            {
                if (rwl.IsWriteLockHeld)
                    rwl.ExitWriteLock();
            }
        }
        #endregion

        #region IProxyManager Members
        /// <summary>
        /// Gets the relative address from factory.
        /// </summary>
        /// <param name="t">The type.</param>
        /// <returns></returns>
        public string GetRelativeAddressFromFactory(Type t)
        {
            return this.GetClientProxyFactory(t).RelativeAddress;
        }

        /// <summary>
        /// Gets the client proxy implementing the service contract
        /// <see cref="T"/>.
        /// </summary>
        /// <typeparam name="T">
        /// The service contract used to create a proxy.
        /// </typeparam>
        /// <param name="clientAction">
        /// The name of the client action defines <see cref="ClientActionMap"/> section.
        /// </param>
        /// <param name="channelKey">The key for the channel.</param>
        /// <returns>
        /// An instance of <see cref="IClientProxy{T}"/>.
        /// </returns>
        /// <exception cref="ProxyGenerationException" />
        public IClientProxy<T> GetProxy<T>(IClientAction clientAction, String channelKey)
        {
            // The proxy is created uncached, and the key only labels it for whoever caches it.
            IClientProxy<T> proxy = GetProxy<T>(clientAction);
            proxy.ChannelKey = channelKey;

            return proxy;
        }

        /// <summary>
        /// Gets the client proxy implementing the service contract
        /// <see cref="T"/>.
        /// </summary>
        /// <typeparam name="T">The service contract used to create a proxy.</typeparam>
        /// <param name="clientAction">
        /// The name of the client action defines <see cref="ClientActionMap"/> section.
        /// </param>
        /// <returns>An instance of <see cref="IClientProxy{T}"/>.</returns>
        /// <exception cref="ProxyGenerationException"/>
        public IClientProxy<T> GetProxy<T>(IClientAction clientAction)
        {
            return GetClientProxyFactory(typeof(T)).GetProxy<T>(clientAction);
        }

        /// <summary>
        /// Gets the <see cref="IClientProxyFactory"/> implemetation for
        /// the type of service contract, by looking up the
        /// <see cref="IClientProxyFactory"/> in its
        /// proxy factory cache.
        /// </summary>
        /// <param name="t">A <see cref="Type"/> instance of the service contract.</param>
        /// <returns>
        /// An reference to a implementation of <see cref="IClientProxyFactory"/>.
        /// </returns>
        /// <exception cref="ProxyGenerationException"/>
        public IClientProxyFactory GetClientProxyFactory(Type t)
        {
            IClientProxyFactory proxyFactory;
            try
            {
                rwl.EnterReadLock();

                // Only contracts listed at construction time are known. Any other type throws
                // ProxyGenerationException.
                if (!this.proxyFactoryCache.TryGetValue(t, out proxyFactory))
                {
                    throw new ProxyGenerationException("Could not locate a client proxy factory of type " + t.FullName);
                }
            }
            finally
            {
                if (rwl.IsReadLockHeld)
                    rwl.ExitReadLock();
            }
            return proxyFactory;
        }
        #endregion

        #region Members
        private ReaderWriterLockSlim rwl = new ReaderWriterLockSlim();
        
        /// <summary>
        /// Proxy factory storage
        /// </summary>
        private Dictionary<Type, IClientProxyFactory> proxyFactoryCache;
        #endregion

        #region IDisposable Members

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
            // Unlike the other classes, this Dispose has no disposed flag. A second call still
            // works because both fields are set to null.
            if (disposing)
            {
                if (proxyFactoryCache != null)
                {
                    foreach (KeyValuePair<Type,IClientProxyFactory> keyValue in proxyFactoryCache)
                    {
                        var proxyFactory = keyValue.Value;
                        if (proxyFactory != null)
                        {
                            proxyFactory.Dispose();
                            // This assignment only clears the local variable. The dictionary
                            // itself is released on the next line.
                            proxyFactory = null;
                        }
                    }
                    proxyFactoryCache = null;
                }

                if (rwl != null)
                {
                    rwl.Dispose();
                    rwl = null;
                }
            }
        }
        #endregion     
    }
}
