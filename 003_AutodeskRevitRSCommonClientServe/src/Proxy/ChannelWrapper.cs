/*
 * Owns a communication channel, opening it on construction and closing it on dispose, and falls
 * back to Abort when a graceful close fails.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy
{
    public class ChannelWrapper<T> : IChannelWrapper<T>, IDisposable
    {
        private T channel;
        private bool disposed = false;

        public ChannelWrapper(T channel)
        {
            this.channel = channel;
            // The channel must implement IChannel or the cast throws; Open is skipped if the
            // channel is already open or opening.
            if (((IChannel)channel).State != CommunicationState.Opened && ((IChannel)channel).State != CommunicationState.Opening)
            {
                ((IChannel)channel).Open();
            }
        }

        public T Proxy
        {
            get
            {
                return channel;
            }
            set
            {
                // A new channel is accepted only when the current one is the default value, as it
                // is after Dispose, and is then opened; otherwise the assignment is ignored.
                if (EqualityComparer<T>.Default.Equals(channel, default(T)))
                {
                    this.channel = value;
                    ((IChannel)this.channel).Open();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);           
        }

        /// <summary>
        /// Communication and timeout failures on close are absorbed after Abort, while any other
        /// failure aborts and is rethrown. The channel reference is cleared either way, and the
        /// disposed flag prevents a second close.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    try
                    {
                        if (!channel.Equals(default(T)))
                        {
                            ((IChannel)channel).Close();
                        }
                    }
                    catch (CommunicationException)
                    {
                        ((IChannel)channel).Abort();
                    }
                    catch (TimeoutException)
                    {
                        ((IChannel)channel).Abort();
                    }
                    catch (System.Exception)
                    {
                        ((IChannel)channel).Abort();
                        throw;
                    }
                    finally
                    {
                        channel = default(T);
                    }
                }
            }
            disposed = true;
        }
    }
}
