namespace ZenveVia.Common.Tools
{
    using System.Collections.Generic;

    /// <summary>
    /// Yields only the items that are TCast, in source order; items of other types, and null items,
    /// are skipped.
    /// </summary>
    public static class LinqExtensions
    {
        public static IEnumerable<TCast> CastFilter<TItem, TCast>(this IEnumerable<TItem> enumerable)
            where TCast : TItem
        {
            foreach (var item in enumerable)
            {
                var cast = item is TCast ? (TCast)item : default(TCast);

                if (item is TCast)
                {
                    yield return cast;
                }
            }
        }
    }
}
