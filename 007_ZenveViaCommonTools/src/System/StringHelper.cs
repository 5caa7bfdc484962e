/*
 * String extensions: a whitespace test that also accepts null, a Contains overload taking a
 * StringComparison, and integer parsing that falls back to 0.
 */
using System;

namespace System
{
    public static class StringHelper
    {
        public static bool IsNullOrWhiteSpace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }
        
        public static bool Contains(this string str, string strToContain, StringComparison stringComparison)
        {
            // An empty strToContain returns true, because IndexOf finds it at index 0.
            return str.IndexOf(strToContain, stringComparison) != -1;
        }

        public static int ToIntOrDefault(this string str)
        {
            if (int.TryParse(str, out var result))
            {
                return result;
            }

            return default(int);
        }
    }
}
