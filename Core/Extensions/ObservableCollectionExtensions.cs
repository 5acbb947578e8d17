/*
 * Adds bulk removal and addition to ObservableCollection. Both work one item at a time, so each
 * removed or added element raises its own change notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LorvoTia.Core.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static void RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> condition)
        {
            // Walking backwards keeps the indices of unvisited items valid after RemoveAt.
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                if (condition.Invoke(collection[i]))
                {
                    collection.RemoveAt(i);
                }
            }
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, List<T> rangeList)
        {
            foreach (T item in rangeList)
            {
                collection.Add(item);
            }
        }
    }
}
