/*
 * Inserts an item into an already ordered ObservableCollection. It scans from the start for the
 * first element that is not smaller, which keeps the order.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace Jalmebex.Util
{
    class SortingHelpers
    {
        public static void InsertToCollectionOrdered<T>(ObservableCollection<T> collection, T item) where T : IComparable
        {
            int indexToInsert = 0;

            // Stops at the first element equal or greater, so an equal item goes before existing
            // equals. For example, 3 inserted into [1,3,5] lands at index 1.
            while (indexToInsert < collection.Count && collection[indexToInsert].CompareTo(item) < 0)
            {
                indexToInsert++;
            }

            if (indexToInsert < collection.Count)
            {
                collection.Insert(indexToInsert, item);
            }
            else
            {
                collection.Add(item);
            }
        }
    }
}
