namespace LorreTro.WMI.Discovery
{
	/// <summary>
	/// This enumeration presents the available address range types.
	/// </summary>
	public enum AddressType
	{
		/// <summary>
		/// Values are explicit and not contiguous: 4 and 7 to 9 are unused, so keep each number
		/// fixed.
		/// </summary>
		single = 0,
		mask = 1,
		range = 2,
		ipprefix = 3,
		mac = 5,
		macRange = 6,
		vmGuid = 10
	}
}
