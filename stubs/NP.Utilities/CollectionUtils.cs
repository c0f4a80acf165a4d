// Stands in for NP.Utilities' collection extensions (package not served): DoForEach, ToObservableCollection and IsNullOrEmpty.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NP.Utilities
{
    public static class CollectionUtils
    {
        /// <summary>
        /// Runs the action on every item; nothing happens for a null sequence.
        /// </summary>
        public static void DoForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                action(item);
            }
        }

        public static bool IsNullOrEmpty<T>(IEnumerable<T> items)
        {
            if (items == null)
            {
                return true;
            }
            using (var enumerator = items.GetEnumerator())
            {
                return !enumerator.MoveNext();
            }
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            return items == null ? new ObservableCollection<T>() : new ObservableCollection<T>(items);
        }
    }
}
