using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Autodesk.Revit.RS.Common.ClientServer.Helper.Exceptions;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy
{
    /// <summary>
    /// This class is an implementation of <see cref="IClientProxyFactory"/> class.
    /// </summary>
    class ClientProxyFactory : IClientProxyFactory
    {
        #region Members

        /// <summary>
        /// Private ProxyManagerParameter member return ClientProxyFactory the pool that the proxy manager object belongs to
        /// </summary>
        private readonly IProxyManager proxyManager;

        /// <summary>
        /// Private relative address member return relative address of the client proxy factory
        /// </summary>
        private readonly string relativeAddress;

        /// <summary>
        /// channelFactory storage, per endpoint address
        /// </summary>
        private Dictionary<string, IChannelFactory> channelFactoryCache = new Dictionary<string, IChannelFactory>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of ClientProxyFactory class.
        /// </summary>
        /// <param name="proxyManager">The <see cref="IProxyManager"/> object.</param>
        /// <param name="relativeAddress">The relativeAddress is a relative URI</param>
        public ClientProxyFactory(IProxyManager proxyManager, string relativeAddress)
        {
            // The proxy manager is stored here but is not used by any code shown in this class.
            this.proxyManager = proxyManager;
            this.relativeAddress = relativeAddress;
        }

        #endregion

        #region IProxyFactory Members
        /// <summary>
        /// Gets relative address of the client proxy factory.
        /// </summary>
        /// <returns>The relative address of the client proxy factory.</returns>
        public string RelativeAddress
        {
            get
            {
                return relativeAddress;
            }
        }

        /// <summary>
        /// Gets the client proxy implementing the contract <see cref="T"/> given an
        /// address based on the relative address and the client action.
        /// </summary>
        /// <typeparam name="T">The service contract used to create a proxy.</typeparam>
        /// <param name="clientAction">The <see cref="IClientAction"/> object.</param>
        /// <returns>An instance of <see cref="IClientProxy{T}"/>.</returns>
        /// <exception cref="ProxyGenerationException"/>
        public IClientProxy<T> GetProxy<T>(IClientAction clientAction)
        {
            IClientProxy<T> proxy = null;
            try
            {
                // The endpoint address is the host, scheme and port of the action plus this
                // factory's relative address and the binding name.
                EndpointAddress hostEndpointAddress = clientAction.GetEndpointAddress(relativeAddress);
                string channelFactoryKey = CreateFactoryKey<T>(clientAction, hostEndpointAddress);

                //Get the channel factory and create the channel
                ChannelFactory<T> channelFactory;
                rwl.EnterReadLock();
                try { channelFactory = this.channelFactoryCache[channelFactoryKey] as ChannelFactory<T>; }
                finally { rwl.ExitReadLock(); }
                // This cast yields null if the cached factory was built for a different contract
                // under the same key. The resulting NullReferenceException is then wrapped below.
                T channel = channelFactory.CreateChannel();

                proxy = CreateClientProxy(channel);
            }
            catch (Exception e)
            {
                // Every failure, including a missing cache entry, is reported as
                // ProxyGenerationException with the inner exception kept.
                throw new ProxyGenerationException("A problem occurred generating a proxy for the client action, " + clientAction.ToString(), e);
            }
            return proxy;
        }

        #endregion

        #region Implemenation

        /// <summary>
        /// Creates the factory key.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="clientAction">The client action.</param>
        /// <param name="hostEndpointAddress">The host endpoint address.</param>
        /// <returns>A string that represents the unique key to identify and cache the proxy.</returns>
        private String CreateFactoryKey<T>(IClientAction clientAction, EndpointAddress hostEndpointAddress)
        {
            try
            {
                // key to identify creator host i.e. endpoint address is the host
                // and via is the actual machine we are talking to
                string key = hostEndpointAddress.Uri.OriginalString + (clientAction.HasViaNode() ? ":"+clientAction.GetNode(BaseClientAction.NodeType.ViaNode) : string.Empty);

                // An upgradeable read lets concurrent callers check the cache while only one at a
                // time may upgrade to add a factory.
                rwl.EnterUpgradeableReadLock();
                {
                    // Create the channelFactory
                    if (!this.channelFactoryCache.ContainsKey(key))
                    {
                        // Only one thread can hold the upgradeable lock, so no other writer can
                        // add this key between the check and the Add.
                        rwl.EnterWriteLock();
                        IProxySecurityHelper securityHelper = clientAction.CreateSecurityHelper();
                        ChannelFactory<T> channelFactory = new ChannelFactory<T>(clientAction.ClientBinding.GetBinding(securityHelper),
                                                                                 hostEndpointAddress);
                        // The action adds its behaviors before the factory opens. Behaviors added
                        // after the first channel opens would be ignored.
                        clientAction.CustomizeChannelFactory(channelFactory);
                        this.channelFactoryCache.Add(key, channelFactory);
                    }
                }
                return key;
            }
            catch (Exception)
            {
                // The inner exception is not kept here, so the original cause is lost.
                throw new ProxyGenerationException("A problem occurred generating factory key for the client action, " + clientAction.ToString());
            }
            finally
            {
                // The write lock must be released before the upgradeable lock that it was taken
                // from.
                if (rwl.IsWriteLockHeld)
                    rwl.ExitWriteLock();
                if (rwl.IsUpgradeableReadLockHeld)
                    rwl.ExitUpgradeableReadLock();
            }

        }

        /// <summary>
        /// Creates the client proxy.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="channel">The channel.</param>
        /// <returns>The ClientProxy object of type <see cref="IClientProxy{T}"/></returns>
        private IClientProxy<T> CreateClientProxy<T>(T channel)
        {
            return (IClientProxy<T>) new ClientProxy<T>(new ChannelWrapper<T>(channel));
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// This lock guards channelFactoryCache. Dispose releases the lock but does not close the
        /// cached factories.
        /// </summary>
        private ReaderWriterLockSlim rwl = new ReaderWriterLockSlim();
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
                    // The cached channel factories are closed, or aborted when faulted.
                    foreach (IChannelFactory factory in channelFactoryCache.Values)
                    {
                        if (factory.State == CommunicationState.Faulted) factory.Abort(); else factory.Close();
                    }
                    if (rwl != null)
                    {
                        rwl.Dispose();
                        rwl = null;
                    }
                }
                disposed = true;
            }
        }
        #endregion     
        
    }
}
