/*
 * Runs a WMI query and returns the first property of the first result cast to T. defaultValue
 * comes back when there are no results or on any failure, including a bad cast.
 */
using System.Linq;
using System.Management;

namespace LorreTro.Scanner
{
    internal static class WMIHelper
    {
		public static T GetSingle<T>(string query, T defaultValue)
		{
			try
			{
				using (var s = new ManagementObjectSearcher(query))
				{
					foreach (var baseObject in s.Get())
						return (T)baseObject.Properties.Cast<PropertyData>().First().Value;
				}
			}
			catch
			{
				return defaultValue;
			}

			return defaultValue;
		}
    }
}
