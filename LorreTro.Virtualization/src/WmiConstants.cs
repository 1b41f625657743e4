namespace LorreTro.Virtualization
{
	/// <summary>
	/// Fixed lengths and forms of the values Hyper-V's WMI objects carry.
	/// </summary>
	public static class WmiConstants
	{
		/// <summary>
		/// A GUID in its 'D' form as Hyper-V writes it into instance ids, e.g.
		/// 6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C.
		/// </summary>
		public const int GuidStringLength = 36;
	}
}
