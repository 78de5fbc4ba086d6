/*
 * True when value lies between from and to inclusive, e.g. 3.InRange(0, 3).
 */
using System;

namespace E7770CalFileLibrary
{
    public static class IComparableExtension
    {
        public static bool InRange<T>(this T value, T from, T to) where T : IComparable<T>
        {
            return value.CompareTo(from) >= 0 && value.CompareTo(to) <= 0;
        }
    }
}
