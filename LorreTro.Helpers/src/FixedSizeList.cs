/*
 * Keeps only the newest MaxItems entries: each insert drops items from the front until Count fits.
 */
using System.Collections.ObjectModel;

namespace LorreTro.Helpers
{
	public class FixedSizeList<T> : Collection<T>
	{
		public int MaxItems { get; set; }

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			while (Count > MaxItems)
				RemoveItem(0);
		}
	}
}
