// Stand-in for the transient fault handling library (Microsoft.Practices.TransientFaultHandling),
// which is not served: only the members the parts call, with real retries.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Practices.TransientFaultHandling
{
    public interface ITransientErrorDetectionStrategy
    {
        bool IsTransient(Exception ex);
    }

    /// <summary>
    /// Decides whether retry number <c>retryCount</c> (1 for the first retry) happens, and after
    /// which delay.
    /// </summary>
    public abstract class RetryStrategy
    {
        protected RetryStrategy(string name, int retryCount, bool firstFastRetry)
        {
            Name = name;
            RetryCount = retryCount;
            FastFirstRetry = firstFastRetry;
        }

        public string Name { get; }

        public int RetryCount { get; }

        public bool FastFirstRetry { get; }

        internal bool ShouldRetry(int retryCount, out TimeSpan delay)
        {
            delay = retryCount == 1 && FastFirstRetry ? TimeSpan.Zero : Delay(retryCount);
            return retryCount <= RetryCount;
        }

        protected abstract TimeSpan Delay(int retryCount);
    }

    /// <summary>
    /// Waits the same interval before every retry.
    /// </summary>
    public class FixedInterval : RetryStrategy
    {
        private readonly TimeSpan interval;

        public FixedInterval(string name, int retryCount, TimeSpan retryInterval, bool firstFastRetry)
            : base(name, retryCount, firstFastRetry)
        {
            interval = retryInterval;
        }

        protected override TimeSpan Delay(int retryCount) => interval;
    }

    /// <summary>
    /// Waits the initial interval, then one increment more before each further retry.
    /// </summary>
    public class Incremental : RetryStrategy
    {
        private readonly TimeSpan initialInterval;
        private readonly TimeSpan increment;

        public Incremental(int retryCount, TimeSpan initialInterval, TimeSpan increment)
            : this(null, retryCount, initialInterval, increment, false)
        {
        }

        public Incremental(string name, int retryCount, TimeSpan initialInterval, TimeSpan increment, bool firstFastRetry)
            : base(name, retryCount, firstFastRetry)
        {
            this.initialInterval = initialInterval;
            this.increment = increment;
        }

        protected override TimeSpan Delay(int retryCount) => initialInterval + TimeSpan.FromTicks(increment.Ticks * (retryCount - 1));
    }

    /// <summary>
    /// Waits the minimum plus (2^n - 1) randomized deltas before retry n, at most the maximum.
    /// </summary>
    public class ExponentialBackoff : RetryStrategy
    {
        private static readonly Random Random = new Random();
        private readonly TimeSpan minBackoff;
        private readonly TimeSpan maxBackoff;
        private readonly TimeSpan deltaBackoff;

        public ExponentialBackoff(string name, int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan deltaBackoff, bool firstFastRetry)
            : base(name, retryCount, firstFastRetry)
        {
            this.minBackoff = minBackoff;
            this.maxBackoff = maxBackoff;
            this.deltaBackoff = deltaBackoff;
        }

        protected override TimeSpan Delay(int retryCount)
        {
            double jitter;
            lock (Random)
            {
                jitter = 0.8 + Random.NextDouble() * 0.4;
            }
            var ticks = minBackoff.Ticks + (Math.Pow(2, retryCount) - 1) * deltaBackoff.Ticks * jitter;
            return TimeSpan.FromTicks((long)Math.Min(ticks, maxBackoff.Ticks));
        }
    }

    public class RetryingEventArgs : EventArgs
    {
        public RetryingEventArgs(int currentRetryCount, TimeSpan delay, Exception lastException)
        {
            CurrentRetryCount = currentRetryCount;
            Delay = delay;
            LastException = lastException;
        }

        public int CurrentRetryCount { get; }

        public TimeSpan Delay { get; }

        public Exception LastException { get; }
    }

    /// <summary>
    /// Runs an action, retrying it while the detection strategy calls its exception transient and
    /// the retry strategy allows another attempt; the last exception reaches the caller.
    /// </summary>
    public class RetryPolicy
    {
        private class CatchAll : ITransientErrorDetectionStrategy
        {
            public bool IsTransient(Exception ex) => true;
        }

        private class NoRetryStrategy : RetryStrategy
        {
            public NoRetryStrategy() : base(null, 0, false)
            {
            }

            protected override TimeSpan Delay(int retryCount) => TimeSpan.Zero;
        }

        public static RetryPolicy NoRetry { get; } = new RetryPolicy(new CatchAll(), new NoRetryStrategy());

        public static RetryPolicy DefaultExponential { get; } = new RetryPolicy(new CatchAll(),
            new ExponentialBackoff(null, 10, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(10), true));

        public RetryPolicy(ITransientErrorDetectionStrategy errorDetectionStrategy, RetryStrategy retryStrategy)
        {
            ErrorDetectionStrategy = errorDetectionStrategy;
            RetryStrategy = retryStrategy;
        }

        public event EventHandler<RetryingEventArgs> Retrying;

        public ITransientErrorDetectionStrategy ErrorDetectionStrategy { get; }

        public RetryStrategy RetryStrategy { get; }

        public void ExecuteAction(Action action)
        {
            ExecuteAsync(() =>
            {
                action();
                return Task.FromResult(0);
            }).GetAwaiter().GetResult();
        }

        public Task ExecuteAsync(Func<Task> taskAction, CancellationToken cancellationToken = default(CancellationToken))
        {
            return ExecuteAsync(async () =>
            {
                await taskAction().ConfigureAwait(false);
                return 0;
            }, cancellationToken);
        }

        public async Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> taskFunc, CancellationToken cancellationToken = default(CancellationToken))
        {
            for (var retryCount = 1; ; retryCount++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    return await taskFunc().ConfigureAwait(false);
                }
                catch (Exception ex) when (ErrorDetectionStrategy.IsTransient(ex) && RetryStrategy.ShouldRetry(retryCount, out var delay))
                {
                    Retrying?.Invoke(this, new RetryingEventArgs(retryCount, delay, ex));
                    if (delay > TimeSpan.Zero)
                    {
                        await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
        }
    }

    public class RetryPolicy<T> : RetryPolicy where T : ITransientErrorDetectionStrategy, new()
    {
        public RetryPolicy(RetryStrategy retryStrategy) : base(new T(), retryStrategy)
        {
        }
    }
}
