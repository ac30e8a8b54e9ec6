// Stand-in for the ESBasic library's SortedArray: a key-sorted map.
using System;
using System.Collections.Generic;

namespace ESBasic.Collections
{
    [Serializable]
    public class SortedArray<TKey, TValue>
    {
        private readonly SortedList<TKey, TValue> items = new SortedList<TKey, TValue>();

        public TValue this[TKey key]
        {
            get { return this.items[key]; }
        }

        public bool ContainsKey(TKey key)
        {
            return this.items.ContainsKey(key);
        }

        public void Add(TKey key, TValue value)
        {
            this.items.Add(key, value);
        }
    }
}
