/*
 * Extension helpers for strings, sequences and collections: a substring test with a chosen
 * comparison, a one-line per-item action, splitting a sequence into fixed-size batches, copying
 * into an ObservableCollection, and adding or removing items while skipping nulls. Each method
 * stands alone and shares no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VallaZa.Wpf.Common
{
    public static class Linq
    {
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // IndexOf returns -1 when nothing is found, and an empty toCheck matches at index 0,
            // so it counts as contained.
            return source.IndexOf(toCheck, comp) >= 0;
        }

        /// <summary>
        /// ForEach extension
        /// This can be used to do a for each on one line.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            foreach (T item in enumeration)
            {
                action(item);
            }
        }

        /// <summary>
        /// Paging extension
        /// This can be used to Page a list into equal chuncks
        /// </summary>
        public static IEnumerable<IEnumerable<T>> page<T>(this IEnumerable<T> enumeration, Int32 size)
        {
            // Example: five items with size 2 yield [a,b], [c,d], [e]; a size below 1 never equals
            // Count, so everything lands in one batch.
            List<T> batch = new List<T>();
            foreach (T item in enumeration)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch;
                    // A fresh list is needed because the batch just yielded now belongs to the
                    // caller, and reusing it would change what they hold.
                    batch = new List<T>();
                }
            }
            // The last, shorter batch is returned here; an empty source yields no batches at all.
            if (batch.Count > 0)
                yield return batch;
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> me)
        {
            ObservableCollection<T> toReturn = new ObservableCollection<T>();
            foreach (T item in me)
                toReturn.Add(item);
            return toReturn;
        }

        public static void AddNotNull<T>(this IList<T> me, T v)
        {
            // For a value type T the check is always true, so the value is always added.
            if (v != null)
                me.Add(v);
        }

        public static void AddRange<T>(this ObservableCollection<T> me, IEnumerable<T> range)
        {
            foreach (T item in range)
            {
                // Null items are skipped, and each Add raises its own collection-changed
                // notification.
                if (item != null)
                    me.Add(item);
            }
        }

        public static void RemoveRange<T>(this List<T> me, IEnumerable<T> range)
        {
            foreach (T item in range)
            {
                // List.Remove drops only the first equal element, so a duplicate in range is
                // needed to remove each duplicate.
                if (item != null)
                    me.Remove(item);
            }
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable me)
        {
            ObservableCollection<T> toReturn = new ObservableCollection<T>();
            // Each element is cast to T, so an element of another type throws
            // InvalidCastException.
            foreach (T item in me)
                toReturn.Add(item);
            return toReturn;
        }
    }
}
