using System;
using System.Collections;
using System.Collections.Generic;

namespace TE
{
    /// <summary>
    /// This class is for internal use for thread safety.
    /// Any time items are added or removed a synchronize pass
    /// must be performed during every frame to guarantee thread safety.
    /// </summary>
    public class SynchronizedList<T> : IEnumerable<T>
    {
        List<T> items;
        List<T> addedItems;
        List<RemovalEvent> removedItems;

        public SynchronizedList()
        {
            items = new List<T>();
            addedItems = new List<T>();
            removedItems = new List<RemovalEvent>();
        }

        public List<T> AddedItems
        {
            get
            {
                return addedItems;
            }
        }

        public List<T> Items
        {
            get
            {
                return items;
            }
        }

        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        public T this[int index]
        {
            get
            {
                return items[index];
            }
            set
            {
                items[index] = value;
            }
        }

        public void Add(T item)
        {
            addedItems.Add(item);
        }

        public void Remove(T item)
        {
            Remove(item, false);
        }

        public void Remove(T item, bool disposeIfDisposable)
        {
            RemovalEvent e = new RemovalEvent(item, disposeIfDisposable);
            removedItems.Add(e);
        }

        public void Synchronize()
        {
            int c = addedItems.Count;
            if (c > 0)
            {
                for (int i = 0; i < c; i++)
                {
                    items.Add(addedItems[i]);
                }
                addedItems.Clear();
            }

            c = removedItems.Count;
            if (c > 0)
            {
                for (int i = 0; i < c; i++)
                {
                    var rem = removedItems[i];

                    if (rem.disposeIfDisposable)
                    {
                        IDisposable disposable = rem.item as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }

                    items.Remove(rem.item);
                }
                removedItems.Clear();
            }
        }

        /// <summary>
        /// Note: This will not clear out any added items that are pending to go
        /// into the list for the next synchronization.
        /// </summary>
        public void Clear()
        {
            for (int i = 0, c = items.Count; i < c; i++)
            {
                Remove(items[i]);
            }
        }

        /// <summary>
        /// Clears the list immediately, without waiting for synchronization.
        /// Should only be necessary if having issues clearing a list.
        /// </summary>
        public void ClearNow()
        {
            items.Clear();
        }

        #region Enumerators and Inherited Methods
        IEnumerator IEnumerable.GetEnumerator()
        {
            return (IEnumerator)items.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return (IEnumerator<T>)items.GetEnumerator();
        }
        #endregion

        private struct RemovalEvent
        {
            public T item;
            public bool disposeIfDisposable;
            public RemovalEvent(T item, bool disposeIfDisposable)
            {
                this.item = item;
                this.disposeIfDisposable = disposeIfDisposable;
            }
        }
    }
}
