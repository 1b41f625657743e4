/*
 * A first-in, first-out queue backed by a linked list, which unlike Queue<T> can also remove an
 * item from the middle.
 */
using System.Collections.Generic;

namespace LorreTro.FailoverClustering.Helpers
{
    internal class SpecialQueue<T>
    {
        private readonly LinkedList<T> _list = new LinkedList<T>();

        public void Enqueue(T t)
        {
            _list.AddLast(t);
        }

        /// <summary>
        /// On an empty queue First is null, so this and Peek throw NullReferenceException; check
        /// Count first.
        /// </summary>
        public T Dequeue()
        {
            var t = _list.First.Value;
            _list.RemoveFirst();
            return t;
        }

        public T Peek()
        {
            return _list.First.Value;
        }

        public bool Remove(T t)
        {
            return _list.Remove(t);
        }

        public int Count { get { return _list.Count; } }

        public void Clear()
        {
            _list.Clear();
        }
    }
}
