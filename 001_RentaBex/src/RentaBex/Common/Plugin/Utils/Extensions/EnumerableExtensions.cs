using System;
using System.Collections.Generic;

namespace RentaBex.Common.Plugin.Utils.Extensions
{
    /// <summary>Sequence helpers of the online plugin.</summary>
    public static class EnumerableExtensions
    {
        /// <summary>The first element; throws on an empty sequence.</summary>
        public static T First<T>(this IEnumerable<T> source)
        {
            foreach (T item in source)
            {
                return item;
            }
            throw new InvalidOperationException("Sequence contains no elements");
        }

        public static List<T> ToList<T>(this IEnumerable<T> source)
        {
            return new List<T>(source);
        }
    }
}
