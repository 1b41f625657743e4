/*
 * A string-keyed dictionary that passes each IDictionary operation through to one private
 * Dictionary. It changes two behaviours: reading a missing key through the indexer yields
 * default(T) instead of throwing, and writing through the indexer is rejected. Entries therefore
 * enter only through the Add overloads, which throw on a duplicate or null key, and leave through
 * Remove or Clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LorreTro.Clustering;
using LorreTro.Clustering.Enums;

namespace LorreTro.FailoverClustering.CacheManager
{
    internal class LockableListString<T> : IDictionary<string, T>
    {
        private readonly Dictionary<string, T> _internalDictionary = new Dictionary<string, T>();

        public ICollection<string> Keys => _internalDictionary.Keys;
        public ICollection<T> Values => _internalDictionary.Values;

        public T this[string key]
        {
            get
            {
                T value;
                // A missing key gives default(T), for example null for a reference type or 0 for
                // int, so callers cannot tell a missing key from a stored default value.
                return _internalDictionary.TryGetValue(key, out value) ? value : default(T);
            }
            // Every assignment throws, so replacing a value needs Remove followed by Add.
            set { throw new NotSupportedException(); }
        }

        public int Count => _internalDictionary.Count;

        public bool IsReadOnly => false;

        public void Add(string key, T value)
        {
            _internalDictionary.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return _internalDictionary.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return _internalDictionary.Remove(key);
        }

        public bool TryGetValue(string key, out T value)
        {
            return _internalDictionary.TryGetValue(key, out value);
        }

        public void Add(KeyValuePair<string, T> item)
        {
            _internalDictionary.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            _internalDictionary.Clear();
        }

        public bool Contains(KeyValuePair<string, T> item)
        {
            // Dictionary has no public pair-based Contains, so this resolves to the LINQ
            // extension; it reports true only when both the key and the value match.
            return _internalDictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<string, T>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, T>>)_internalDictionary).CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<string, T> item)
        {
            // The cast reaches Dictionary's explicit pair-based Remove, which deletes the entry
            // only when the stored value also equals item.Value.
            return ((ICollection<KeyValuePair<string, T>>)_internalDictionary).Remove(item);
        }

        public IEnumerator<KeyValuePair<string, T>> GetEnumerator()
        {
            return _internalDictionary.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _internalDictionary.GetEnumerator();
        }

        public void TrimExcess()
        {}
    }
}
