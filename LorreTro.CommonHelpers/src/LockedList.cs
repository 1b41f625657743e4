/*
 * Wraps a List<T> so that each operation runs under a lock. Add works like a set and ignores items
 * already present. The Get methods copy the items inside the lock, so callers can use the returned
 * list without holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorreTro.CommonHelpers
{
	public class LockedList<T>
	{
		private List<T> list = new List<T>();

		/// <summary>
		/// Static, so every LockedList&lt;T&gt; with the same T shares this one lock.
		/// </summary>
		private static object syncList = new object();

		public void Clear()
		{
			lock (syncList)
			{
				this.list.Clear();
			}
		}

		/// <summary>
		/// The callback runs while the lock is held.
		/// </summary>
		public void PerformAction(Action<T> a)
		{
			lock (syncList)
			{
				foreach (T item in this.list)
				{
					a(item);
				}
			}
		}

		public void Add(T obj)
		{
			lock (syncList)
			{
				if (!this.list.Contains(obj))
				{
					list.Add(obj);
				}
			}
		}

		public void Remove(T obj)
		{
			lock (syncList)
			{
				if (list.Contains(obj))
				{
					list.Remove(obj);
				}
			}
		}

		public void CopyFrom(List<T> fromList)
		{
			lock (syncList)
			{
				list.Clear();
				foreach (T obj in fromList)
				{
					list.Add(obj);
				}
			}
		}

		public List<T> GetClonedList()
		{
			List<T> list = new List<T>();
			lock (syncList)
			{
				foreach (T obj in this.list)
				{
					list.Add(obj);
				}
			}
			return list;
		}

		/// <summary>
		/// Every item must implement ICloneable; otherwise the cast throws InvalidCastException.
		/// </summary>
		public List<T> GetClonedListWithClonedObjects()
		{
			List<T> list = new List<T>();
			lock (syncList)
			{
				foreach (ICloneable obj in this.list)
				{
					list.Add((T)obj.Clone());
				}
			}
			return list;
		}

		public bool Contains(T obj)
		{
			bool res;

			lock (syncList)
			{
				res = list.Contains(obj);
			}

			return res;
		}

		public int Count
		{
			get
			{
				int res;

				lock (syncList)
				{
					res = list.Count;
				}

				return res;
			}
		}

		public T FirstOrDefault
		{
			get
			{
				T res;

				lock (syncList)
				{
					res = list.FirstOrDefault();
				}

				return res;
			}
		}
	}
}
