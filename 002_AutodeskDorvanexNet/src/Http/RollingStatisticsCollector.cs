/*
 * Keeps a rolling window of the last Size entries and a value computed over them. Callers queue
 * operations through PerformOnCurrent. On each period a timer tick creates a new entry, applies
 * the operations queued before that tick, and appends the entry to the buffer. Once Size entries
 * are held it computes Value over them and drops the oldest. Stop pauses collection, and Resume
 * clears all state and restarts the window.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Autodesk.Dorvanex.Net.Http
{
    public class RollingStatisticsCollector<T, U> : IDisposable
    {
        public U Value { get; private set; }
        public bool HasValue { get; private set; }
        public int Size { get; }

        private readonly Func<IEnumerable<T>, U> _calculate;
        private readonly Queue<T> _buffer;
        private Timer _timer;
        private readonly ConcurrentQueue<Action<T>> _actions = new ConcurrentQueue<Action<T>>();
        /// <summary>
        /// Serializes ticks with Stop and Resume; timer callbacks can overlap when a calculation
        /// runs longer than the period.
        /// </summary>
        private readonly object _calculationLock = new object();
        private readonly Func<T> _entryFactory;
        private readonly TimeSpan _period;
        /// <summary>
        /// Volatile because it is also read outside the lock, in RecalculateBuffer and
        /// PerformOnCurrent.
        /// </summary>
        private volatile bool _running = true;

        public RollingStatisticsCollector(int size, TimeSpan period, Func<IEnumerable<T>, U> calculate, Func<T> entryFactory)
        {
            Size = size;
            _buffer = new Queue<T>(size);
            _calculate = calculate;
            _entryFactory = entryFactory;
            _period = period;
            // The first tick comes one period after construction.
            _timer = new Timer(RecalculateBuffer, null, _period, _period);
            Value = default(U);
        }

        public void Stop()
        {
            lock (_calculationLock)
            {
                // Only clears the flag; the timer keeps firing, but each tick returns early.
                _running = false;
            }
        }

        public void Resume()
        {
            lock (_calculationLock)
            {
                if (_running)
                {
                    return;
                }

                // The old entries and pending operations are dropped, so HasValue stays false
                // until Size new ticks have passed.
                _buffer.Clear();
                while (_actions.TryDequeue(out _)) ;
                _timer.Change(_period, _period);
                HasValue = false;
                Value = default(U);
                _running = true;
            }
        }

        private void RecalculateBuffer(object o)
        {
            if (!_running)
            {
                return;
            }

            // The marker is queued before the lock, so this tick only applies operations queued
            // before it. Example: with A and B queued, the tick adds the marker, then C arrives; A
            // and B go into this entry and C waits for the next tick.
            _actions.Enqueue(null);
            lock (_calculationLock)
            {
                if (!_running)
                {
                    return;
                }
                var entry = _entryFactory();
                Action<T> op;
                while (_actions.TryDequeue(out op))
                {
                    if (op == null) // we get a null marker to let us know we've processed all current opertions
                    {
                        break;
                    }
                    op(entry);
                }
                _buffer.Enqueue(entry);
                // Example with Size 3: ticks one and two give no value; tick three computes over
                // three entries, then drops the oldest; every later tick recomputes over the
                // newest three.
                if (_buffer.Count == Size)
                {
                    // full buffer, allowed to dequeue
                    Value = _calculate(_buffer);
                    HasValue = true;
                    _buffer.Dequeue();
                }
            }
        }

        public void PerformOnCurrent(Action<T> operation)
        {
            Guard.IsNull(operation, "operation");
            // While stopped, operations are dropped rather than queued.
            if (_running)
            {
                _actions.Enqueue(operation);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool disposing)
        {
            // The timer is set to null, so a second Dispose does nothing.
            if (disposing && _timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
