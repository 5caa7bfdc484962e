using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Autodesk.Revit.RS.Common.ClientServer.Helper.Exceptions;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy
{
    /// <summary>
    /// Wraps one service channel and reports when it faults so that owners can drop it. After
    /// Dispose, Proxy throws and Channel returns null.
    /// </summary>
    public class ClientProxy<T> : IClientProxy<T>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientProxy&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="channelWrapper">The channel wrapper.</param>
        public ClientProxy(IChannelWrapper<T> channelWrapper)
        {
            // The channel wrapper must be set before the Faulted handler is attached, because the
            // handler's event is raised through this instance.
            this.channelWrapper = channelWrapper;
            ((IChannel)channelWrapper.Proxy).Faulted += HandleFaultedChannel;
        }

        #endregion

        #region IClientProxy<T> Members
        
        /// <summary>
        /// Gets the proxy.
        /// </summary>
        /// <value>The proxy.</value>
        public T Proxy
        {
            get
            {
                if (channelWrapper != null)
                {
                    return channelWrapper.Proxy;
                }
                // The channel key is included in the message so the failing cache entry can be
                // identified. It is null unless a key was assigned.
                throw new ProxyGenerationException("Channel has been disposed [" + channelKey + "].");
            }
        }

        /// <summary>
        /// Gets or sets the channel key.
        /// </summary>
        /// <value>The channel key.</value>
        public string ChannelKey
        {
            get { return channelKey; }
            set { channelKey = value; }
        }
        /// <summary>
        /// Gets the Channel.
        /// </summary>
        /// <value>The channel.</value>
        public IChannel Channel
        {
            get
            {
                if (channelWrapper != null)
                {
                    // The generated proxy object is also the WCF channel, so this cast exposes its
                    // state and events.
                    return (IChannel)channelWrapper.Proxy;
                }
                return null;
            }
        }
        #endregion

        #region Events / Delegates
        /// <summary>
        /// Delegate controls called when a ClientProxy instance is faulted.
        /// </summary>
        public event EventHandler FaultedClientProxy;

        /// <summary>
        /// Called when [faulted client proxy].
        /// </summary>
        protected virtual void OnFaultedClientProxy()
        {
            if (FaultedClientProxy != null)
            {
                FaultedClientProxy(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Handles when channel is faulted.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void HandleFaultedChannel(object sender, EventArgs e)
        {
            try
            {
                // Closing a faulted channel usually throws, so each catch below falls back to
                // Abort.
                if (sender != null)
                {
                    ((IChannel)sender).Close();
                }
            }
            catch (CommunicationException)
            {
                ((IChannel)sender).Abort();
            }
            catch (TimeoutException)
            {
                ((IChannel)sender).Abort();
            }
            catch (Exception)
            {
                ((IChannel) sender).Abort();
                
				// Unexpected exceptions are rethrown after Abort, but the finally block still
				// notifies subscribers first.
				throw;
            }
            finally
            {
                // Subscribers are notified even if Close or Abort threw, so a cache can always
                // evict this proxy.
                OnFaultedClientProxy();
            }
        }

        #endregion

        #region Members
        /// <summary>
        /// The channelWrapper
        /// </summary>
        private IChannelWrapper<T> channelWrapper;

        /// <summary>
        /// The channelKey
        /// </summary>
        private string channelKey;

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
            // A repeated Dispose call does nothing, and the wrapper is disposed at most once.
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (channelWrapper != null)
                    {
                        channelWrapper.Dispose();
                        channelWrapper = null;
                    }
                }
                disposed = true;
            }
        }
        #endregion        
    }
}    
