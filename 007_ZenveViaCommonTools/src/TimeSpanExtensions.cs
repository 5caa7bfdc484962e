/*
 * Formats a TimeSpan as words, and wraps TimeSpan's static factory methods in an instance type
 * that implements ITimeSpanProvider.
 */
using System;
using System.Collections.Generic;

namespace ZenveVia.Common.Tools
{
    public static class TimeSpanExtensions
    {
        public static string ToHumanReadableString(this TimeSpan span)
        {
            // Only positive components are listed, and each is made plural unless it is 1.
            // Example: 1 day, 2 hours, 0 minutes and 5 seconds gives "1 day 2 hours 5 seconds". A
            // zero or negative span yields an empty string, and ticks below a millisecond are not
            // shown.
            var parts = new List<string>();

            if (span.Days > 0)
            {
                var daySuffix = span.Days == 1 ? "" : "s";
                parts.Add(string.Format("{0} day{1}", span.Days, daySuffix));
            }

            if (span.Hours > 0)
            {
                var hourSuffix = span.Hours == 1 ? "" : "s";
                parts.Add(string.Format("{0} hour{1}", span.Hours, hourSuffix));
            }

            if (span.Minutes > 0)
            {
                var minSuffix = span.Minutes == 1 ? "" : "s";
                parts.Add(string.Format("{0} minute{1}", span.Minutes, minSuffix));
            }

            if (span.Seconds > 0)
            {
                var secSuffix = span.Seconds == 1 ? "" : "s";
                parts.Add(string.Format("{0} second{1}", span.Seconds, secSuffix));
            }

            if (span.Milliseconds > 0)
            {
                var msSuffix = span.Milliseconds == 1 ? "" : "s";
                parts.Add(string.Format("{0} millisecond{1}", span.Milliseconds, msSuffix));
            }

            return string.Join(" ", parts);
        }
    }

    /// <summary>
    /// These instance methods let durations be obtained through ITimeSpanProvider instead of by
    /// calling TimeSpan statically.
    /// </summary>
    public class TimeSpanProvider : ITimeSpanProvider
    {
        public TimeSpan FromMilliseconds(double value)
        {
            return TimeSpan.FromMilliseconds(value);
        }

        public TimeSpan FromSeconds(double value)
        {
            return TimeSpan.FromSeconds(value);
        }

        public TimeSpan FromMinutes(double value)
        {
            return TimeSpan.FromMinutes(value);
        }

        public TimeSpan FromHours(double value)
        {
            return TimeSpan.FromHours(value);
        }

        public TimeSpan FromDays(double value)
        {
            return TimeSpan.FromDays(value);
        }
    }
}
