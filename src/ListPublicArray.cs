using System;

namespace TE
{
    /// <summary>
    /// A growable list whose backing array is public, so that struct items can be changed in place
    /// (Items[i].Field = value). Only the first Count items are in use.
    /// </summary>
    public class ListPublicArray<T>
    {
        public T[] Items;

        public int Count { get; private set; }

        public ListPublicArray()
        {
            Items = new T[4];
        }

        public T this[int index]
        {
            get { return Items[index]; }
            set { Items[index] = value; }
        }

        public void Add(T item)
        {
            if (Count == Items.Length)
            {
                Array.Resize(ref Items, Items.Length * 2);
            }
            Items[Count++] = item;
        }

        public void Clear()
        {
            Array.Clear(Items, 0, Count);
            Count = 0;
        }
    }
}
