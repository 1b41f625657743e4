using System;
using System.Collections.Generic;
using System.Linq;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
	/// <summary>
	/// Compares collections by content.
	/// </summary>
	public static class ArrayComparer
	{
		/// <summary>
		/// True when both hold the same items in any order. The items of each are taken to be
		/// unique, so equal counts and every item of x found in y suffice. Two nulls are equal.
		/// </summary>
		public static bool UnorderedEqualUniqueContent<T>(ICollection<T> x, ICollection<T> y)
		{
			if (Object.ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}
			return x.Count == y.Count && x.All(y.Contains);
		}
	}
}
