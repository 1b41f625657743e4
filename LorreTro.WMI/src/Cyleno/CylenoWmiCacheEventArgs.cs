using System;

namespace LorreTro.WMI.Cyleno
{
	/// <summary>
	/// Carries which WMI class and object changed in the cache and how.
	/// </summary>
	public class CylenoWmiCacheEventArgs : EventArgs
	{
		public CylenoWmiCacheEventArgs(string wmiClassName, WmiOperation operation, string relPath)
		{
               WmiClassName = wmiClassName;
               Operation = operation;
               RelativePath = relPath;
          }

          public string WmiClassName { get; }
          public WmiOperation Operation { get; }
          /// <summary>
          /// Relative WMI path of the changed object, as parsed by the CylenoHelpers path helpers.
          /// </summary>
          public string RelativePath { get; }

     }
}
