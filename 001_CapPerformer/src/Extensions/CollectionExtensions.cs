using System;
using System.Collections.Generic;

namespace CapPerformer.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Inserts the item after every item that does not come after it, so a sorted list stays
        /// sorted.
        /// </summary>
        public static void AddSorted<T>(this IList<T> list, T item) where T : IComparable<T>
        {
            var index = 0;
            while (index < list.Count && list[index].CompareTo(item) <= 0)
            {
                index++;
            }
            list.Insert(index, item);
        }
    }
}
