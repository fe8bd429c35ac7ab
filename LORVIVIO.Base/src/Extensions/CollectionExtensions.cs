using System;
using System.Collections.Generic;
using System.Globalization;

namespace LORVIVIO.Base.Extensions
{

    /// <summary>
    /// Collection extension methods.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Add each item to the collection, in order.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
                collection.Add(item);
        }
    }

    /// <summary>
    /// DateTime extension methods.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Returns true iff this time is before the other.
        /// </summary>
        public static bool IsEarlierThan(this DateTime time, DateTime other)
        {
            return (time < other);
        }
    }

    /// <summary>
    /// String extension methods.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// String.Format with the current culture.
        /// </summary>
        public static String FormatCurrent(this String format, params Object[] args)
        {
            return (String.Format(CultureInfo.CurrentCulture, format, args));
        }
    }

} // LORVIVIO.Base.Extensions namespace
