using System;
namespace LorreTro.WMI.Discovery
{
	/// <summary>
	/// Discovery result type flags
	/// </summary>
	[Flags]
	public enum DiscoveryObjectType : int
	{
		/// <summary>
		/// Any is zero, so HasFlag(Any) is always true. Compare with == to test for Any.
		/// </summary>
		Any = 0x0,
		Host = 0x1,
		Cluster = 0x2,
		ClusterNode = 0x4
	}
}
