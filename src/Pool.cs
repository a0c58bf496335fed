using System;
using System.Collections.Generic;
using System.Reflection;

namespace TE
{
    /// <summary>
    /// A pool for C# classes
    /// </summary>
    internal class Pool<T> where T : class
    {
        private const int resizeAmount = 20;

        private List<T> validItems;
        private List<T> invalidItems;

        private readonly Predicate<T> validate;
        private readonly Allocate allocate;
        private readonly ConstructorInfo constructor;
        private readonly string name;

        internal Action<T> Initialize { get; set; }
        internal Action<T> Deinitialize { get; set; }

        internal int ValidCount
        {
            get
            {
                return validItems.Count;
            }
        }

        internal int InvalidCount { get; set; }

        /// <summary>
        /// Constructs a new pool Entity
        /// </summary>
        /// <param name="validateFunc">Determines whether a pool Entity is valid</param>
        internal Pool(Predicate<T> validateFunc, string name) : this(0, validateFunc, name)
        {
        }

        /// <summary>
        /// Constructs a new pool Entity
        /// </summary>
        /// <param name="initialSize">The initial size for the pool</param>
        /// <param name="validateFunc">Determines whether a pool Entity is valid</param>
        internal Pool(int initialSize, Predicate<T> validateFunc, string name) : this(initialSize, validateFunc, null, name)
        {
        }

        /// <summary>
        /// Constructs a new pool Entity
        /// </summary>
        /// <param name="initialSize">The initial size for the pool</param>
        /// <param name="validateFunc">Determines whether a pool Entity is valid</param>
        /// <param name="allocateFunc">Allocates a new instance of the pool Entity</param>
        internal Pool(int initialSize, Predicate<T> validateFunc, Allocate allocateFunc, string name)
        {
            if (initialSize < 0) { throw new ArgumentException("initialSize must be non-negative"); }
            if (validateFunc == null) { throw new ArgumentNullException("validateFunc"); }

            if (initialSize == 0) { initialSize = 10; }
            validItems = new List<T>(initialSize);
            invalidItems = new List<T>(initialSize);
            validate = validateFunc;
            allocate = allocateFunc ?? ConstructorAllocate;

            if (allocate == ConstructorAllocate)
            {
                constructor = typeof(T).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
                if (constructor == null)
                {
                    throw new InvalidOperationException(typeof(T) + " does not have a parameterless constructor.");
                }
            }

            this.name = name;
        }

        /// <summary>
        /// Clean ups the pool.
        /// </summary>
        internal void CleanUp()
        {
            int i = validItems.Count - 1;
            for (int j = i; j > -1; j--)
            {
                T item = validItems[j];
                if (!validate(item))
                {
                    validItems.RemoveAt(j);
                    invalidItems.Add(item);
                    if (Deinitialize != null)
                        Deinitialize(item);
                    InvalidCount++;
                }
            }
        }

        internal T New()
        {
            int i;

            if (InvalidCount == 0)
            {
                for (i = 0; i < resizeAmount; i++)
                {
                    invalidItems.Add(allocate());
                }
                InvalidCount += resizeAmount;
            }

            InvalidCount--;
            T item = invalidItems[InvalidCount];
            invalidItems.RemoveAt(InvalidCount);

            if (Initialize != null)
                Initialize(item);
            validItems.Add(item);

            return item;
        }

        internal T this[int index]
        {
            get
            {
                return validItems[index];
            }
        }

        private T ConstructorAllocate()
        {
            return constructor.Invoke(null) as T;
        }

        internal delegate T Allocate();
    }
}
