/*
 * Caches ITable<TKey> values under each value's own Id and evicts them in least-recently-used
 * order. A Dictionary maps each Id to its node in a LinkedList. This makes lookup and unlinking
 * constant-time, while the list keeps recency order: first is least recent, last is most recent.
 * Both structures must change together on every add and remove. Lookups through TryGetValue or the
 * indexer move the found node to the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ValdaNex
{
    public class LRUDictionary<TKey,TValue> : IDictionary<TKey,TValue> where TValue:ITable<TKey>
    {
        private Dictionary<TKey, LinkedListNode<TValue>> cacheMap =
            new Dictionary<TKey, LinkedListNode<TValue>>();
        
        private LinkedList<TValue> lruList = new LinkedList<TValue>();
        
        /// <summary>
        /// Called with this dictionary before each insertion, and eviction repeats while it returns
        /// true; a null test disables eviction.
        /// </summary>
        private Func<LRUDictionary<TKey, TValue>, bool> replacementTest;
        
        public LRUDictionary(Func<LRUDictionary<TKey, TValue>, bool> replacementTest)
        {
            cacheMap = new Dictionary<TKey, LinkedListNode<TValue>>();
            lruList = new LinkedList<TValue>();
            this.replacementTest = replacementTest;
        }
        
        /// <summary>
        /// With capacity 3 and three entries, the test is true and one LRU entry is evicted. Count
        /// 2 makes the test false, and the new value brings the count back to 3.
        /// </summary>
        public LRUDictionary(int capacity) : this((dic) => dic.Count >= capacity){}
        public LRUDictionary(IEnumerable<TValue> collection, Func<LRUDictionary<TKey, TValue>, bool> replacementTest)
        {
            lruList = new LinkedList<TValue>(collection);
            cacheMap = new Dictionary<TKey, LinkedListNode<TValue>>();
            // Enumeration order is kept, so the collection's first item becomes the least recently
            // used. A repeated Id makes Dictionary.Add throw, and the replacement test is not
            // applied to these items.
            for (var node = lruList.First; node != null; node = node.Next)
            {
                cacheMap.Add(node.Value.Id,node);
            }
            this.replacementTest = replacementTest;
        }

        public LRUDictionary(IEnumerable<TValue> collection, int capacity) : this(collection, (dic) => dic.Count >= capacity) { }

        /// <summary>
        /// Null when the dictionary is empty.
        /// </summary>
        public LinkedListNode<TValue> LRUNode => lruList.First;

        public TValue this[TKey key]
        {
            get
            {
                if (TryGetValue(key, out var value)) return value;
                throw new KeyNotFoundException();
            }
            set
            {
                // The entry is stored under value.Id; key only selects which entry is removed
                // first.
                Remove(key);
                Add(key, value);
            }
        }
        public ICollection<TKey> Keys => cacheMap.Keys;

        /// <summary>
        /// A copy in least-to-most-recent order, so later changes do not appear in it.
        /// </summary>
        public ICollection<TValue> Values => new List<TValue>(lruList);

        public int Count => cacheMap.Count;

        public bool IsReadOnly => false;

        /// <summary>
        /// The key argument is not used; the value's Id becomes the key.
        /// </summary>
        public void Add(TKey key, TValue value) {
            Add(value);
        }

        public void Add(TValue value)
        {
            if (replacementTest != null) // Check for if the replacement test is null originally
            {
                while (replacementTest(this)) RemoveLRU(); // Remove until the replacement test returns false
            }
           
            var node = new LinkedListNode<TValue>(value);
            cacheMap.Add(value.Id, node);
            lruList.AddLast(node);
        }
        public void RemoveLRU()
        {
            // Requires at least one entry, because lruList.First is dereferenced.
            var key = lruList.First.Value.Id;
            lruList.RemoveFirst();
            cacheMap.Remove(key);
        }
        public void Add(KeyValuePair<TKey, TValue> item) {
            Add(item.Key, item.Value);
        }

        public void Clear() {
            cacheMap.Clear();
            lruList.Clear();
        }

        /// <summary>
        /// Matches on the key alone; the value in item is not compared.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, TValue> item) {
            return cacheMap.ContainsKey(item.Key);
        }

        public bool ContainsKey(TKey key) {
            return cacheMap.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
            // Writes in least-to-most-recent order, one slot per entry starting at arrayIndex.
            foreach (var value in lruList)
            {
                array[arrayIndex++] = new KeyValuePair<TKey, TValue>(value.Id, value);
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
            foreach (var value in lruList)
            {
                yield return new KeyValuePair<TKey, TValue>(value.Id, value);
            }
        }


        public bool Remove(TKey key) {
            LinkedListNode<TValue> val = null;
            if (cacheMap.TryGetValue(key, out val))
            {
                cacheMap.Remove(key);
                lruList.Remove(val);
                return true;
            }
            return false;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) {
            LinkedListNode<TValue> val = null;
            if (cacheMap.TryGetValue(item.Key, out val))
            {
                // The pair is removed only when the stored value also matches by Equals.
                if (val.Value.Equals(item.Value))
                {
                    cacheMap.Remove(item.Key);
                    lruList.Remove(val);
                    return true;
                }
            }
            return false;
        }

        public bool TryGetValue(TKey key, out TValue value) {
            LinkedListNode<TValue> val = null;
            if (cacheMap.TryGetValue(key, out val))
            {
                // Moving the node to the end marks it as most recently used, which is how reads
                // refresh recency; ContainsKey does not do this.
                lruList.Remove(val);
                lruList.AddLast(val);
                value = val.Value;
                return true;
            }

            value = default;
            return false;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
