using System.Text;

namespace System
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// Each component is checked independently, so zero units are omitted; the others are
        /// separated by spaces. A zero or negative
        /// span yields an empty string, because negative spans have all components at or below
        /// zero.
        /// </summary>
        public static string ToHumanReadableString(this TimeSpan span)
        {
            var parts = new StringBuilder();

            if (span.Days > 0)
            {
                var suffix = span.Days == 1 ? "" : "s";
                parts.Append($"{span.Days} day{suffix} ");
            }

            // Hours is the 0–23 remainder after whole days, so 26 hours gives "1 day" then "2
            // hours".
            if (span.Hours > 0)
            {
                var suffix = span.Hours == 1 ? "" : "s";
                parts.Append($"{span.Hours} hour{suffix} ");
            }

            if (span.Minutes > 0)
            {
                var suffix = span.Minutes == 1 ? "" : "s";
                parts.Append($"{span.Minutes} minute{suffix} ");
            }

            if (span.Seconds > 0)
            {
                var suffix = span.Seconds == 1 ? "" : "s";
                parts.Append($"{span.Seconds} second{suffix} ");
            }

            if (span.Milliseconds > 0)
            {
                var suffix = span.Milliseconds == 1 ? "" : "s";
                parts.Append($"{span.Milliseconds} millisecond{suffix} ");
            }

            return parts.ToString().TrimEnd();
        }
    }
}
