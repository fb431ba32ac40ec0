/*
 * Wraps a Queue so that enqueue, dequeue and clear each run under one private lock. TryDequeue
 * checks and removes in one locked step, so two threads never take the same item and never hit an
 * empty-queue exception.
 */
using System.Collections.Generic;

namespace TELNERIO.Toolkit.Synchronization
{
    /// <summary>
    /// 线程安全的队列
    /// </summary>
    public class MultiQueue<M>
    {
        private Queue<M> queue = new Queue<M>();
        private readonly object lockObj = new object();

        public void Enqueue(M element)
        {
            lock (lockObj)
            {
                queue.Enqueue(element);
            }
        }

        public bool TryDequeue(out M element)
        {
            lock (lockObj)
            {
                if (queue.Count > 0)
                {
                    element = queue.Dequeue();
                    return true;
                }
                // On an empty queue, element is default(M), which is null for reference types, and
                // false is returned.
                element = default(M);
                return false;
            }
        }

        /// <summary>
        /// 清空容器里面的所有元素
        /// </summary>
        public void Clear()
        {
            lock (lockObj)
            {
                queue.Clear();
            }
        }
    }
}
