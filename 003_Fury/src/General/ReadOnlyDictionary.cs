/*
 * A dictionary wrapper whose mutators are internal, so code outside the assembly can only read it,
 * and which enumerates values rather than key/value pairs. The indexer returns default(TValue) for
 * a missing key, and its internal setter adds or replaces. Enumeration hands out pooled
 * ValueEnumerator objects that copy the values into a list, so a foreach sees the values as they
 * were when it began, and Dispose returns the enumerator to the pool.
 */
using System.Collections;
using System.Collections.Generic;

namespace Fury.General
{
    [System.Serializable]
    public class ReadOnlyDictionary<TKey, TValue> : IEnumerable<TValue>
    {
        public class ValueEnumerator : IEnumerator<TValue>
        {
            /// <summary>
            /// Static, so each closed TKey/TValue type has its own pool, which grows by one
            /// whenever an enumerator is disposed.
            /// </summary>
            private static List<ValueEnumerator> Pool = new List<ValueEnumerator>();

            private List<TValue> Values;

            private int Position;

            public TValue Current
            {
                get { return Values[Position]; }
            }

            object IEnumerator.Current
            {
                get { return Values[Position]; }
            }
            
            internal static ValueEnumerator Create(Dictionary<TKey, TValue> dictionary)
            {
                ValueEnumerator enumerator;

                // Reuses the most recently disposed enumerator, or makes a new one when the pool
                // is empty.
                if (Pool.Count == 0)
                {
                    enumerator = new ValueEnumerator();
                }
                else
                {
                    enumerator = Pool[Pool.Count - 1];
                    Pool.RemoveAt(Pool.Count - 1);
                }

                // Values are copied into the enumerator's own list here, so the loop is unaffected
                // by changes made to the dictionary during it.
                enumerator.Set(dictionary.Values);
                return enumerator;
            }

            private ValueEnumerator()
            {
                Values = new List<TValue>();
            }

            private void Set(IEnumerable<TValue> vals)
            {
                // Position starts at -1 so the first MoveNext moves to index 0; with no values the
                // first MoveNext returns false.
                Position = -1;
                Values.Clear();
                Values.AddRange(vals);
            }

            public void Dispose()
            {
                // foreach calls Dispose when the loop ends, so an enumerator kept afterwards can
                // be handed out again and have its list overwritten by the next Create.
                Pool.Add(this);
            }

            public bool MoveNext()
            {
                return ++Position < Values.Count;
            }

            public void Reset()
            {
                Position = -1;
            }
        }

        private Dictionary<TKey, TValue> Items;

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                // A missing key yields default(TValue), such as null for class values, instead of
                // throwing.
                return Items.TryGetValue(key, out value) ? value : default(TValue);
            }
            internal set
            {
                if (Items.ContainsKey(key))
                {
                    Items[key] = value;
                }
                else
                {
                    Items.Add(key, value);
                }
            }
        }

        public Dictionary<TKey, TValue>.KeyCollection Keys
        {
            get { return Items.Keys; }
        }

        public int Count
        {
            get { return Items.Keys.Count; }
        }

        internal ReadOnlyDictionary(IDictionary<TKey, TValue> items)
            : this()
        {
            // A null source gives an empty dictionary.
            if (items == null)
            {
                return;
            }

            foreach (KeyValuePair<TKey, TValue> pair in items)
            {
                Items.Add(pair.Key, pair.Value);
            }
        }

        internal ReadOnlyDictionary()
        {
            Items = new Dictionary<TKey, TValue>();
        }

        internal void Add(TKey key, TValue val)
        {
            // Unlike the indexer setter, Dictionary.Add throws when the key already exists.
            Items.Add(key, val);
        }

        internal void Remove(TKey key)
        {
            Items.Remove(key);
        }

        internal void Clear()
        {
            Items.Clear();
        }

        public bool TryGetValue(TKey key, out TValue val)
        {
            return Items.TryGetValue(key, out val);
        }

        public bool ContainsKey(TKey key)
        {
            return Items.ContainsKey(key);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ValueEnumerator.Create(Items);
        }

        IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator()
        {
            return ValueEnumerator.Create(Items);
        }
    }
}
