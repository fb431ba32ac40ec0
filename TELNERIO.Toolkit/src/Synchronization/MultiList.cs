/*
 * Wraps a List<T> so that every operation holds one private lock, letting threads add, remove,
 * search and clear concurrently. Foreach copies the items under the lock and runs the callback
 * outside it. Callbacks therefore see a fixed snapshot and can call back into the list without
 * deadlock.
 */
using System;
using System.Collections.Generic;

namespace TELNERIO.Toolkit.Synchronization
{
    /// <summary>
    /// 线程安全的列表
    /// </summary>
    public class MultiList<T>
    {
        private List<T> list = new List<T>();
        private readonly object lockObj = new object();

        public void Add(T element)
        {
            lock (lockObj)
            {
                list.Add(element);
            }
        }

        public bool Remove(T element)
        {
            lock (lockObj)
            {
                return list.Remove(element);
            }
        }

        public bool Contains(T element)
        {
            lock (lockObj)
            {
                return list.Contains(element);
            }
        }

        public T Find(Predicate<T> match)
        {
            lock (lockObj)
            {
                // The match predicate runs while the lock is held, so a slow predicate delays
                // every other caller.
                return list.Find(match);
            }
        }

        /// <summary>
        /// 遍历元素的快照，action返回false时停止遍历
        /// </summary>
        public void Foreach(Func<T, bool> action)
        {
            T[] elements;
            lock (lockObj)
            {
                elements = list.ToArray();
            }
            foreach (T element in elements)
            {
                // Returning false stops the walk early; items added or removed during the walk are
                // not seen.
                if (!action(element))
                    break;
            }
        }

        /// <summary>
        /// 清空容器里面的所有元素
        /// </summary>
        public void Clear()
        {
            lock (lockObj)
            {
                list.Clear();
            }
        }
    }
}
