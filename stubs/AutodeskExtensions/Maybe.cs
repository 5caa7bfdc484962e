// Stand-in for the maker's extension library (Autodesk.Extensions), which is not served: the
// members the parts call.
using System;
using System.Collections.Generic;

namespace Autodesk.Extensions
{
    /// <summary>
    /// A value that may be absent; null converts to the empty value.
    /// </summary>
    public struct Maybe<T>
    {
        private readonly T value;

        public Maybe(T value)
        {
            this.value = value;
            HasValue = value != null;
        }

        public bool HasValue { get; }

        public T Value => HasValue ? value : throw new InvalidOperationException("The value is absent.");

        public T Or(T fallback) => HasValue ? value : fallback;

        public static implicit operator Maybe<T>(T value) => new Maybe<T>(value);

        public override string ToString() => HasValue ? value.ToString() : "(none)";
    }

    public static class Maybe
    {
        public static Maybe<T> Empty<T>() => default(Maybe<T>);
    }
}

namespace Autodesk.Extensions.Collections
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on each item, over a copy, so the action may change the source.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in new List<T>(items))
            {
                action(item);
            }
        }
    }
}
