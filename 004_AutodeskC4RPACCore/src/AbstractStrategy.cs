using System;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// A strategy observes the client's activities and fetches models when executed; a paused
    /// strategy does nothing until resumed.
    /// </summary>
    public abstract class AbstractStrategy : IPacStrategy
    {
        protected AbstractStrategy()
        {
        }

        public bool IsPaused { get; private set; }

        public abstract void Execute();

        public virtual void Pause() => IsPaused = true;

        public virtual void Resume() => IsPaused = false;

        public virtual void OnNext(ActivityInfo value)
        {
        }

        public virtual void OnError(Exception error)
        {
        }

        public virtual void OnCompleted()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
