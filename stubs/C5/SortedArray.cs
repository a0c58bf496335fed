/*
 * Small working replacement for C5's SortedArray<T> (the C5 generic collection library), written
 * from the engine's calls: a list kept sorted by a comparer (or the natural order), with set
 * behaviour: Add does nothing when an item comparing equal is already held. Add, Remove, Clear,
 * Count, the indexer and enumeration, as src/ uses them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace C5
{
    public class SortedArray<T> : IEnumerable<T>
    {
        private readonly IComparer<T> comparer;
        private T[] items;
        private int count;

        public SortedArray()
            : this(8, Comparer<T>.Default)
        {
        }

        public SortedArray(IComparer<T> comparer)
            : this(8, comparer)
        {
        }

        public SortedArray(int capacity, IComparer<T> comparer)
        {
            if (comparer == null)
                throw new ArgumentNullException("comparer");
            this.comparer = comparer;
            items = new T[Math.Max(capacity, 1)];
        }

        public int Count
        {
            get { return count; }
        }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= count)
                    throw new IndexOutOfRangeException();
                return items[index];
            }
        }

        /// <summary>
        /// Inserts the item at its sorted place. Returns false, and adds nothing, when an item that
        /// compares equal is already held.
        /// </summary>
        public bool Add(T item)
        {
            int low = 0, high = count - 1;
            while (low <= high)
            {
                int mid = (low + high) >> 1;
                int c = comparer.Compare(item, items[mid]);
                if (c == 0)
                    return false;
                if (c < 0)
                    high = mid - 1;
                else
                    low = mid + 1;
            }

            if (count == items.Length)
                Array.Resize(ref items, items.Length * 2);
            Array.Copy(items, low, items, low + 1, count - low);
            items[low] = item;
            count++;
            return true;
        }

        /// <summary>
        /// Removes the item that compares equal to the given one. The engine's comparers order
        /// items of equal depth by arrival, so the search looks at every item.
        /// </summary>
        public bool Remove(T item)
        {
            for (int i = 0; i < count; i++)
            {
                if (comparer.Compare(item, items[i]) == 0)
                {
                    count--;
                    Array.Copy(items, i + 1, items, i, count - i);
                    items[count] = default(T);
                    return true;
                }
            }
            return false;
        }

        public void Clear()
        {
            Array.Clear(items, 0, count);
            count = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < count; i++)
                yield return items[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
