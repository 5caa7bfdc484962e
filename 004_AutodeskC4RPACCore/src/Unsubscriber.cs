/*
 * Disposing removes one observer, by its key, from a concurrent dictionary shared with the code
 * that created this object; later disposes do nothing.
 */
using System;
using System.Collections.Concurrent;

namespace Autodesk.C4R.PAC.Core
{
    public class Unsubscriber<T> : IDisposable
    {
        ConcurrentDictionary<Guid, IObserver<T>> observers;
        Guid key;
        bool disposed;

        public Unsubscriber(ConcurrentDictionary<Guid, IObserver<T>> observers,
            Guid key)
        {
            this.observers = observers;
            this.key = key;
        }

        /// <summary>
        /// Method to unsubscribe observer from activity
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Method to remove observer from list
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                IObserver<T> particularObserver;
                // TryRemove does not throw when the key is already gone, so an earlier removal
                // elsewhere is harmless.
                observers.TryRemove(key, out particularObserver);
            }
            // Set even when disposing is false, so every later call returns at the check above.
            disposed = true;
        }
    }
}
