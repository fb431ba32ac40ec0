/*
 * Keeps key-value pairs sorted by key under one lock, with an optional size cap. Add inserts or
 * overwrites. When a new key arrives at the cap, the entry with the smallest key is removed first,
 * even when the new key is smaller still. Reads return defaults or copies instead of throwing or
 * exposing the inner list.
 */
using System.Collections.Generic;

namespace TELNERIO.Toolkit.Synchronization
{
    /// <summary>
    /// 线程安全的有序键值列表；达到容量上限时移除键最小的元素
    /// </summary>
    public class MultiSortedList<K, V>
    {
        private SortedList<K, V> list = new SortedList<K, V>();
        private readonly object lockObj = new object();

        /// <summary>
        /// 指示列表容量上限
        /// </summary>
        private uint capacity = uint.MaxValue;

        public MultiSortedList()
        {

        }

        public MultiSortedList(uint capacity)
        {
            this.capacity = capacity;
        }

        /// <summary>
        /// 添加或覆盖指定键的值
        /// </summary>
        public void Add(K key, V value)
        {
            lock (lockObj)
            {
                // Overwriting an existing key never evicts. For example, with capacity 2 holding
                // keys 1 and 5, adding 3 removes 1 and leaves 3 and 5, while adding 5 again only
                // replaces its value. The Count > 0 check means a capacity of 0 still holds one
                // entry.
                if (!list.ContainsKey(key) && list.Count >= capacity && list.Count > 0)
                    list.RemoveAt(0);
                list[key] = value;
            }
        }

        public bool Remove(K key)
        {
            lock (lockObj)
            {
                return list.Remove(key);
            }
        }

        public bool IsExsit(K key)
        {
            lock (lockObj)
            {
                return list.ContainsKey(key);
            }
        }

        /// <summary>
        /// 指定键的值，不存在时为默认值
        /// </summary>
        public V this[K key]
        {
            get
            {
                lock (lockObj)
                {
                    V value;
                    // A missing key gives default(V) rather than an exception; use IsExsit to tell
                    // a missing key from a stored default.
                    list.TryGetValue(key, out value);
                    return value;
                }
            }
        }

        /// <summary>
        /// 键的快照（按键排序）
        /// </summary>
        public List<K> KeyList
        {
            get
            {
                lock (lockObj)
                {
                    // A copy, so callers can iterate over it while other threads change the list.
                    return new List<K>(list.Keys);
                }
            }
        }

        public int Count
        {
            get
            {
                lock (lockObj)
                {
                    return list.Count;
                }
            }
        }
    }
}
