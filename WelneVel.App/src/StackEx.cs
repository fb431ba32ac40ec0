/*
 * A stack that raises CollectionChanged with true for Push and with false for Pop, Clear and
 * InternalPush, so listeners can tell a normal push from the others.
 */
using System;
using System.Collections.Generic;

namespace WelneVel.App
{
    public class StackEx<T> : Stack<T>
    {
        public event Action<bool> CollectionChanged;

        /// <summary>
        /// These members hide Stack members rather than override them, so calls made through a
        /// Stack&lt;T&gt; reference raise no event.
        /// </summary>
        public new T Pop()
        {
            T item = base.Pop();
            CollectionChanged?.Invoke(false);
            return item;
        }

        public new void Push(T item)
        {
            base.Push(item);
            CollectionChanged?.Invoke(true);
        }

        /// <summary>
        /// 以false参数触发CollectionChanged的Push
        /// </summary>
        /// <param name="item"></param>
        public void InternalPush(T item)
        {
            base.Push(item);
            CollectionChanged?.Invoke(false);
        }

        public new void Clear()
        {
            base.Clear();
            CollectionChanged?.Invoke(false);
        }
    }
}
