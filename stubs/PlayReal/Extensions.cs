// Stand-in for the backend SDK's helper extensions (RentaBex.Common.Plugin.Utils.Extensions): the ones the game calls.
using System;
using System.Collections.Generic;

namespace RentaBex.Common.Plugin.Utils.Extensions
{
    public static class Extensions
    {
        public static T First<T>(this List<T> list) { return list[0]; }

        /// <summary>Days, hours and minutes that are not zero, e.g. "1d 2h" or "30m"; "0m" for less than a minute.</summary>
        public static string ToStringExtended(this TimeSpan span)
        {
            List<string> parts = new List<string>();
            if (span.Days > 0) parts.Add(span.Days + "d");
            if (span.Hours > 0) parts.Add(span.Hours + "h");
            if (span.Minutes > 0 || parts.Count == 0) parts.Add(span.Minutes + "m");
            return string.Join(" ", parts);
        }
    }
}
