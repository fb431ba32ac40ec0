/*
 * Provides a thread-safe last-in, first-out stack with an optional size cap. Every operation
 * except the Capacity accessors runs under one private lock.
 */
using System.Collections.Generic;

namespace TELNERIO.Education.IntelligentClass.Communication.Data
{
    public class MultiStack<M>
    {
        private Stack<M> stack = new Stack<M>();
        private readonly object lockObj = new object();

        /// <summary>
        /// 指示堆叠器容量上限
        /// </summary>
        private uint capacity = uint.MaxValue;

        public MultiStack()
        {

        }

        public MultiStack(uint capacity)
        {
            this.capacity = capacity;
        }

        public void Push(M element)
        {
            lock (lockObj)
            {
                // At the cap, the top (newest) element is dropped, not the oldest. Example: with
                // capacity 3 and stack a,b,c (c on top), Push(d) leaves a,b,d. With capacity 0 the
                // Count>0 guard lets the first push through, so the stack then behaves like
                // capacity 1. Lowering Capacity below Count trims nothing, because each push
                // removes at most one element.
                if (stack.Count >= capacity && stack.Count > 0) //容量无限大时，除非内部程序发生异常，否则永远不会出现溢出Bug
                    stack.Pop();
                stack.Push(element);
            }
        }

        /// <summary>
        /// On an empty stack this returns false and sets element to default(M) instead of throwing.
        /// </summary>
        public bool TryPop(out M element)
        {
            lock (lockObj)
            {
                if (stack.Count > 0)
                {
                    element = stack.Pop();
                    return true;
                }
                else
                {
                    element = default(M);
                    return false;
                }
            }
        }

        public bool TryPeek(out M element)
        {
            lock (lockObj)
            {
                if (stack.Count > 0)
                {
                    element = stack.Peek();
                    return true;
                }
                else
                {
                    element = default(M);
                    return false;
                }
            }
        }

        /// <summary>
        /// 栈中的元素个数
        /// </summary>
        public int Count
        {
            get
            {
                lock (lockObj)
                {
                    return stack.Count;
                }
            }
        }

        /// <summary>
        /// 此栈的容量
        /// </summary>
        public uint Capacity
        {
            get { return capacity; }
            // The setter is not taken under lockObj, and the new limit applies only from the next
            // Push.
            set { capacity = value; }
        }

        /// <summary>
        /// 清空容器里面的所有元素
        /// </summary>
        public void Clear()
        {
            lock (lockObj)
            {
                stack.Clear();
            }
        }
    }

}
