using System.Collections.Generic;

namespace StrikeCore
{
    public static class EnumerableRanges
    {
        /// <summary>The items from index start to index end, both included, within the list.</summary>
        public static IEnumerable<T> EnumerateRange<T>(this IList<T> list, int start, int end)
        {
            for (int i = start < 0 ? 0 : start; i <= end && i < list.Count; i++)
                yield return list[i];
        }
    }
}
