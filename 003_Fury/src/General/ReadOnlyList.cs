using System;
using System.Collections;
using System.Collections.Generic;

namespace Fury.General
{
    /// <summary>
    /// Public read access with internal mutation, in the manner of ReadOnlyDictionary.
    /// </summary>
    [System.Serializable]
    public class ReadOnlyList<T> : IEnumerable<T>
    {
        private List<T> Items;

        public T this[int index]
        {
            get { return Items[index]; }
            internal set { Items[index] = value; }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        internal ReadOnlyList()
        {
            Items = new List<T>();
        }

        /// <summary>
        /// Copies the items into a list of its own, so the list can grow without touching the
        /// array.
        /// </summary>
        internal ReadOnlyList(T[] items, bool copy)
            : this()
        {
            if (items != null)
            {
                Items.AddRange(items);
            }
        }

        internal void Add(T item)
        {
            Items.Add(item);
        }

        internal void Remove(T item)
        {
            Items.Remove(item);
        }

        internal void Clear()
        {
            Items.Clear();
        }

        public bool Contains(T item)
        {
            return Items.Contains(item);
        }

        /// <summary>
        /// Returns the first item that matches, or default(T) when none does.
        /// </summary>
        public T First(Predicate<T> match)
        {
            return Items.Find(match);
        }

        /// <summary>
        /// Enumerates a copy, so the list may change during a foreach.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return new List<T>(Items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
