/*
 * First-in first-out queue on a linked list that can also remove a given item from anywhere in it.
 */
using System.Collections.Generic;

namespace LorreTro.Helpers
{
    public class SpecialQueue<T>
    {
        readonly LinkedList<T> _list = new LinkedList<T>();

        public void Enqueue(T t)
        {
            _list.AddLast(t);
        }

        public T Dequeue()
        {
            // On an empty queue First is null, so Dequeue and Peek throw NullReferenceException.
            var result = _list.First.Value;
            _list.RemoveFirst();
            return result;
        }

        public T Peek()
        {
            return _list.First.Value;
        }

        public bool Remove(T t)
        {
            // Removes only the first equal item, searching from the front, and returns false when
            // none is found.
            return _list.Remove(t);
        }

        public int Count { get { return _list.Count; } }

        public void Clear()
        {
            _list.Clear();
        }
    }
}
