/*
 * Orders strings so that a string beginning with the other counts as equal, using the chosen
 * comparison, which is ordinal by default; nulls sort first.
 */
using System;
using System.Collections.Generic;

namespace ZenveVia.Common.Tools
{
    public class StartsWithComparer : IComparer<string>
    {
        private readonly StringComparison comparisonType;

        public StartsWithComparer(StringComparison comparisonType = StringComparison.Ordinal)
        {
            this.comparisonType = comparisonType;
        }

        public int Compare(string a, string b)
        {
            if (a == null && b == null) return 0;

            if (a == null)
                return -1;

            if (b == null)
                return 1;

            // Only a starting with b counts here: Compare("abc", "ab") is 0, but Compare("ab",
            // "abc") is negative.
            if (a.StartsWith(b, comparisonType)) return 0;

            return string.Compare(a, b, comparisonType);
        }
    }
}
