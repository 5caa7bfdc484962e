/*
 * Describes how a request is retried: a strategy type, the timing values each strategy reads, and
 * the status codes that trigger a retry. The static constructor builds Default first and derives
 * the exponential, fixed and progressive presets from its values; DefaultNoRetry is the same
 * instance as Default. Each public constructor picks a strategy and takes the values it doesn't
 * receive from a preset. They all funnel into the protected constructor, which checks the inputs
 * and then sets every value once.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Practices.TransientFaultHandling;

namespace Autodesk.Dorvanex.Net
{
    public class RetryOptions
    {
        public static readonly RetryOptions Default;
        public static readonly RetryOptions DefaultExponential;
        public static readonly RetryOptions DefaultFixed;
        public static readonly RetryOptions DefaultProgressive;
        public static readonly RetryOptions DefaultNoRetry;

        static RetryOptions()
        {
            // Default does not retry, but it still holds the timing values the other presets copy:
            // 2 retries, backoff between 200 ms and 5 s with a 1650 ms backoff, a 200 ms interval
            // and increment, retry on 409 Conflict, and no fast first retry.
            Default = new RetryOptions(RetryStrategyType.NoRetry, 2, TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(5), TimeSpan.FromMilliseconds(1650), TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(200), new List<HttpStatusCode> { HttpStatusCode.Conflict }, false);
            // These presets read Default's properties, so Default must be assigned first. They
            // differ from it only in strategy and in setting FirstFastRetry to true.
            DefaultExponential = new RetryOptions(RetryStrategyType.ExponentialBackoff, Default.RetryCount, Default.MinBackoff, Default.MaxBackoff, Default.Backoff, Default.RetryInterval, Default.RetryIncrement, Default.RetryOnCodes, true);
            DefaultFixed = new RetryOptions(RetryStrategyType.Fixed, Default.RetryCount, Default.MinBackoff, Default.MaxBackoff, Default.Backoff, Default.RetryInterval, Default.RetryIncrement, Default.RetryOnCodes, true);
            DefaultProgressive = new RetryOptions(RetryStrategyType.Progressive, Default.RetryCount, Default.MinBackoff, Default.MaxBackoff, Default.Backoff, Default.RetryInterval, Default.RetryIncrement, Default.RetryOnCodes, true);
            DefaultNoRetry = Default;
        }

        /// <summary>
        /// The parameterless form gives a no-retry setting and copies its other values from
        /// DefaultFixed. The static constructor has already built DefaultFixed before any instance
        /// constructor runs.
        /// </summary>
        public RetryOptions() : this(RetryStrategyType.NoRetry, DefaultFixed.RetryCount, DefaultFixed.MinBackoff, DefaultFixed.MaxBackoff, DefaultFixed.Backoff, DefaultFixed.RetryInterval, DefaultFixed.RetryIncrement, DefaultFixed.RetryOnCodes, DefaultFixed.FirstFastRetry) { }

        /// <summary>
        /// The next three constructors choose a strategy by their arguments. A count plus three
        /// backoff spans gives exponential, a count plus an interval gives fixed, and a count plus
        /// an interval and an increment gives progressive. The remaining values come from the
        /// matching preset.
        /// </summary>
        public RetryOptions(int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan backoff) : this(RetryStrategyType.ExponentialBackoff, retryCount, minBackoff, maxBackoff, backoff, DefaultExponential.RetryInterval, DefaultExponential.RetryIncrement, DefaultExponential.RetryOnCodes, DefaultExponential.FirstFastRetry) { }

        public RetryOptions(int retryCount, TimeSpan retryInterval) : this(RetryStrategyType.Fixed, retryCount, DefaultFixed.MinBackoff, DefaultFixed.MaxBackoff, DefaultFixed.Backoff, retryInterval, DefaultFixed.RetryIncrement, DefaultFixed.RetryOnCodes, DefaultFixed.FirstFastRetry) { }

        public RetryOptions(int retryCount, TimeSpan retryInterval, TimeSpan retryIncrement) : this(RetryStrategyType.Progressive, retryCount, DefaultProgressive.MinBackoff, DefaultProgressive.MaxBackoff, DefaultProgressive.Backoff, retryInterval, retryIncrement, DefaultProgressive.RetryOnCodes, DefaultProgressive.FirstFastRetry) { }

        protected RetryOptions(RetryStrategyType type, int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan backoff, TimeSpan retryInterval, TimeSpan retryIncrement, IEnumerable<HttpStatusCode> statusCodesToRetryOn, bool firstFastRetry)
        {
            // All checks run before any property is assigned.
            Guard.UndefinedEnum(typeof(RetryStrategyType), type, "type");
            Guard.NegativeValue(retryCount, "retryCount");
            Guard.NegativeValue(minBackoff.Ticks, "minBackoff");
            Guard.NegativeValue(maxBackoff.Ticks, "maxBackoff");
            Guard.NegativeValue(backoff.Ticks, "backoff");
            Guard.GreaterThan(minBackoff.TotalMilliseconds, maxBackoff.TotalMilliseconds, "minBackoff");
            Guard.NegativeValue(retryInterval.Ticks, "retryInterval");
            Guard.NegativeValue(retryIncrement.Ticks, "retryIncrement");
            Guard.IsNull(statusCodesToRetryOn, "statusCodesToRetryOn");

            RetryStrategyType = type;
            RetryCount = retryCount;
            Backoff = backoff;
            MaxBackoff = maxBackoff;
            MinBackoff = minBackoff;
            RetryInterval = retryInterval;
            RetryIncrement = retryIncrement;
            FirstFastRetry = firstFastRetry;
            // Every instance starts with the 5xx range as its only retry range, whatever the
            // arguments. The public setter lets callers replace the collection later.
            RetryOnRanges = new List<StatusCodeRange>
            {
                StatusCodeRange.ServerError5XX
            };
            // Each instance owns its own list, presets included, so the presets built from
            // Default.RetryOnCodes do not share one collection.
            RetryOnCodes = new List<HttpStatusCode>(statusCodesToRetryOn); //copy in-case this was changed
        }

        public RetryStrategyType RetryStrategyType { get; private set; }
        public int RetryCount { get; private set; }
        public TimeSpan Backoff { get; private set; }
        public TimeSpan MaxBackoff { get; private set; }
        public TimeSpan MinBackoff { get; private set; }
        public TimeSpan RetryInterval { get; private set; }
        public TimeSpan RetryIncrement { get; private set; }
        public bool FirstFastRetry { get; private set; }
        /// <summary>
        /// Unlike the other values, this collection and TransientErrorDetectionStrategy have public
        /// setters, so they can be changed after construction, even on the static presets.
        /// </summary>
        public ICollection<StatusCodeRange> RetryOnRanges { get; set; }
        public ICollection<HttpStatusCode> RetryOnCodes { get; private set; }
        /// <summary>
        /// No constructor sets this, so it stays null until it is assigned.
        /// </summary>
        public ITransientErrorDetectionStrategy TransientErrorDetectionStrategy { get; set; }

        public enum StatusCodeRange
        {
            Informational1XX,
            Success2XX,
            Redirection3XX,
            ClientError4XX,
            ServerError5XX
        }
    }
}
