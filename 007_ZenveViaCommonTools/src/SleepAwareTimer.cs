/*
 * Runs several periodic callbacks from one polling System.Threading.Timer. Each poll picks the
 * callbacks whose NextTick has passed, reschedules all of them from the current time, and runs
 * only those that share the highest priority among them. The next tick is measured from when a
 * poll noticed the callback, so a callback overdue after a long gap, such as sleep, fires once
 * rather than once per missed period. Callbacks are gathered with the builder returned by the
 * static Add methods and handed to the timer by Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Serilog;

namespace ZenveVia.Common.Tools
{
    public class SleepAwareTimer : IDisposable
    {
        private readonly List<Callback> callbacks;
        private readonly Timer pollingTimer;

        public static SleepAwareTimerBuilder Add(int priority, TimeSpan timerPeriod, TimerCallback callback)
        {
            return new SleepAwareTimerBuilder(
                new List<Callback>
                {
                    new Callback(priority, timerPeriod, null, callback)
                });
        }

        public static SleepAwareTimerBuilder Add(int priority, TimeSpan timerPeriod, object state, TimerCallback callback)
        {
            return new SleepAwareTimerBuilder(
                new List<Callback>
                {
                    new Callback(priority, timerPeriod, state, callback)
                });
        }

        public SleepAwareTimer(List<Callback> callbacks, TimeSpan pollingPeriod)
        {
            // No callback period may be shorter than the polling period, since one poll runs a
            // callback at most once.
            var timersPeriodIsSmallerThanPolling = callbacks.Any(c => c.TimerPeriod < pollingPeriod);
            if (timersPeriodIsSmallerThanPolling)
                throw new ArgumentException(
                    "All timer periods must be greater than the polling period.");

            this.callbacks = callbacks;

            var now = DateTime.UtcNow;
            // Every callback is due at start, and the timer's zero due time makes the first poll
            // run at once, so the highest-priority group fires right away.
            foreach (var callback in this.callbacks) callback.NextTick = now;

            pollingTimer = new Timer(CallbackHandler, null, TimeSpan.Zero, pollingPeriod);
        }

        public void Dispose()
        {
            pollingTimer.Dispose();
        }

        private void CallbackHandler(object state)
        {
            var now = DateTime.UtcNow;

            var callbacksToRun = new List<Callback>();
            var highestPriority = int.MinValue;
            foreach (var callback in callbacks.Where(c => now >= c.NextTick))
            {
                // A due callback is rescheduled even when it loses on priority, so it is skipped
                // until its next period. Example: with priorities 1 and 2 both due, only 2 runs
                // and 1 waits another full period.
                callback.NextTick = now + callback.TimerPeriod;

                if (callback.Priority > highestPriority)
                {
                    // A higher priority discards the group gathered so far.
                    callbacksToRun.Clear();
                    callbacksToRun.Add(callback);
                    highestPriority = callback.Priority;
                }
                else if (callback.Priority == highestPriority)
                {
                    callbacksToRun.Add(callback);
                }
            }

            // An exception from one callback is logged and the remaining callbacks still run.
            foreach (var callbackToRun in callbacksToRun)
                try
                {
                    callbackToRun.TimerCallback.Invoke(callbackToRun.State);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error raising SleepAwareTimer callback.");
                }
        }

        public class Callback
        {
            public Callback(int priority, TimeSpan timerPeriod, object state, TimerCallback timerCallback)
            {
                Priority = priority;
                TimerPeriod = timerPeriod;
                TimerCallback = timerCallback;
                State = state;
            }

            public int Priority { get; }
            public TimeSpan TimerPeriod { get; }
            public TimerCallback TimerCallback { get; }
            public object State { get; }

            /// <summary>
            /// Only the constructor and the polling handler write this value.
            /// </summary>
            public DateTime NextTick { get; set; }
        }
    }

    public class SleepAwareTimerBuilder
    {
        private readonly List<SleepAwareTimer.Callback> callbacks;

        internal SleepAwareTimerBuilder(List<SleepAwareTimer.Callback> callbacks)
        {
            // The list is handed to the timer without copying, so the builder and the timer share
            // it.
            this.callbacks = callbacks;
        }

        public SleepAwareTimerBuilder Add(int priority, TimeSpan timerPeriod, object state, TimerCallback callback)
        {
            callbacks.Add(new SleepAwareTimer.Callback(priority, timerPeriod, state, callback));
            return this;
        }

        public SleepAwareTimerBuilder Add(int priority, TimeSpan timerPeriod, TimerCallback callback)
        {
            callbacks.Add(new SleepAwareTimer.Callback(priority, timerPeriod, null, callback));
            return this;
        }

        public SleepAwareTimer Create(TimeSpan pollingPeriod)
        {
            return new SleepAwareTimer(callbacks, pollingPeriod);
        }
    }
}
