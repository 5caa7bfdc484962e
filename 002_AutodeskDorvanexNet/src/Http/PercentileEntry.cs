/*
 * Records samples as counts per bucket, each sample rounded to the nearest multiple of the bucket
 * size, with the buckets kept largest key first. CalculatePercentile takes several entries and
 * merges their buckets into one stream, largest key first, through GetMergedEnumerator. It then
 * walks down from the top until the running count reaches the share of samples that lie above the
 * requested percentile.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Dorvanex.Net.Http
{
    public class PercentileEntry
    {
        private readonly int _bucketSize;

        /// <summary>
        /// Ordered by the reverse comparer, so enumerating this dictionary yields the largest
        /// bucket first; the merge depends on that order.
        /// </summary>
        public readonly IDictionary<long, int> Value =
            new SortedDictionary<long, int>(Comparer);

        public PercentileEntry(int bucketSize)
        {
            _bucketSize = bucketSize;
        }

        public int Count { get; private set; }

        public void AddValue(long value)
        {
            Count++;
            // Example with bucket size 10: 27 gives 2.7, which rounds to 3, so the bucket is 30.
            // Math.Round rounds halves to even here, so 25 gives 2.5, which rounds to 2, so the
            // bucket is 20.
            var bucketed = ((int)Math.Round((double)value / _bucketSize)) * _bucketSize;
            if (Value.ContainsKey(bucketed))
            {
                Value[bucketed]++;
            }
            else
            {
                Value[bucketed] = 1;
            }
        }

        private class LongReverseComparer : IComparer<long>
        {
            public int Compare(long x, long y)
            {
                return y.CompareTo(x);
            }
        }

        private static readonly IComparer<long> Comparer = new LongReverseComparer();

        public static long CalculatePercentile(int percentile, IEnumerable<PercentileEntry> entries)
        {
            var entryArray = entries.ToArray();
            var totalCount = entryArray.Aggregate(0, (i, entry) => i + entry.Count);

            var mergedEnumerator = GetMergedEnumerator(entryArray);
            // Example: percentile 90 over 200 samples gives a benchmark of 20, so the result is
            // the bucket holding the 20th largest sample. Percentile 100 gives 0 and returns the
            // largest bucket.
            var benchmark = Math.Round((100 - percentile) * 0.01 * totalCount, MidpointRounding.AwayFromZero);
            var counted = 0;
            foreach (var entry in mergedEnumerator)
            {
                if (counted + entry.Value >= benchmark)
                {
                    return entry.Key;
                }
                counted += entry.Value;
            }
            // long.MaxValue when there are no entries.
            return long.MaxValue;
        }

        public static IEnumerable<KeyValuePair<long, int>> GetMergedEnumerator(IEnumerable<PercentileEntry> entries)
        {
            var enumerators = entries
                .Select(x => x.Value.GetEnumerator())
                .Where(x => x.MoveNext())
                .ToList();
            try
            {
                while (enumerators.Any())
                {
                    // Picks the enumerator whose current key is largest; on equal keys Aggregate
                    // keeps the earlier one, and equal keys from different entries are yielded one
                    // after another, not summed.
                    var cursor = enumerators.Aggregate((a, b) => Comparer.Compare(a.Current.Key, b.Current.Key) > 0 ? b : a);

                    var current = cursor.Current;

                    // The cursor is advanced before yielding so that the list only holds
                    // enumerators that still sit on an unread pair; exhausted ones are dropped and
                    // disposed at once.
                    if (!cursor.MoveNext())
                    {
                        enumerators.Remove(cursor);
                        cursor.Dispose();
                    }

                    yield return current;
                }
            }
            finally
            {
                // Runs when the caller stops early, as CalculatePercentile does, and disposes the
                // enumerators that are still open.
                foreach (var enumerator in enumerators)
                    enumerator.Dispose();
            }
        }
    }
}
