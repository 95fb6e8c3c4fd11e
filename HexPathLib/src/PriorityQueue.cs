/*
 * Minimal priority queue backed by an unsorted list: Enqueue appends in constant time, while
 * Dequeue and Contains scan every entry.
 */
using System;
using System.Collections.Generic;

namespace HexPathLib
{
    public class PriorityQueue<T>
    {
        private List<KeyValuePair<T, int>> elements = new List<KeyValuePair<T, int>>();
        public int Count => elements.Count;

        public void Enqueue(T item, int priority)
        {
            elements.Add(new KeyValuePair<T, int>(item, priority));
        }

        /// <summary>
        /// Returns the lowest priority, the earliest added on ties; an empty queue throws because
        /// elements[0] is read.
        /// </summary>
        public T Dequeue()
        {
            int bestIndex = 0;
            for (int i = 0; i < elements.Count; i++)
                if (elements[i].Value < elements[bestIndex].Value)
                    bestIndex = i;

            T bestItem = elements[bestIndex].Key;
            elements.RemoveAt(bestIndex);
            return bestItem;
        }

        /// <summary>
        /// Matches by the item's Equals only, ignoring priority.
        /// </summary>
        public bool Contains(T item)
        {
            return elements.Exists(e => e.Key.Equals(item));
        }
    }
}
