using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LorreTro.Helpers
{
    /// <summary>
    /// Holds the items of a collection and disposes them, and the collection itself when it is
    /// disposable, on Dispose. The items are read once, so enumerating again gives the same objects.
    /// </summary>
    public sealed class AutoCollection<T, TColl> : IEnumerable<T>, IDisposable
        where T : IDisposable
        where TColl : IEnumerable
    {
        private readonly TColl _collection;
        private readonly List<T> _items;

        public AutoCollection(TColl collection)
        {
            _collection = collection;
            _items = collection.Cast<T>().ToList();
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            foreach (var item in _items)
                item?.Dispose();
            (_collection as IDisposable)?.Dispose();
        }
    }
}
