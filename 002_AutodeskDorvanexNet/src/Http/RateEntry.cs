/*
 * Counts tracked events against all events. CalculateRate sums both counts over the given entries
 * and returns the tracked share of the total.
 */
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Dorvanex.Net.Http
{
    public class RateEntry
    {
        public int TrackedEvents { get; private set; }
        public int TotalCount { get; private set; }

        /// <summary>
        /// Also raises the total, so TrackedEvents never exceeds TotalCount.
        /// </summary>
        public void AddTrackedEvent()
        {
            TrackedEvents++;
            TotalCount++;
        }

        public void IncrementTotalCount()
        {
            TotalCount++;
        }

        public static double CalculateRate(IEnumerable<RateEntry> entries)
        {
            var totalTrackedEvents = 0;
            var totalCount = 0;

            foreach (var entry in entries.ToArray())
            {
                totalTrackedEvents += entry.TrackedEvents;
                totalCount += entry.TotalCount;
            }

            // The sum is zero only when both counts are zero, so this returns 0 instead of
            // dividing by zero. Example: 3 tracked out of 12 total gives 0.25.
            if (totalTrackedEvents + totalCount == 0)
            {
                return 0;
            }
            return (double)totalTrackedEvents / totalCount;
        }
    }
}
