/*
 * Shared limits for timeouts: -1 ms marks an infinite timeout, and Int32.MaxValue milliseconds,
 * about 24.8 days, is the longest finite timeout that ValidateTimeout accepts.
 */
using System;

namespace Autodesk.Dorvanex.Net
{
    internal static class WebServiceClientConstants
    {
        public const int DefaultConnectionLimit = 50;
        public const int DefaultMaxIdleTime = 50000;

        public static readonly TimeSpan InfiniteTimeout = TimeSpan.FromMilliseconds(-1);
        public static readonly TimeSpan MaxTimeout = TimeSpan.FromMilliseconds(Int32.MaxValue);

        public const string BatchEndpoint = "batch";
    }
}
