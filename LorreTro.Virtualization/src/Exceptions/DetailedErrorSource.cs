namespace LorreTro.Virtualization.Exceptions
{
	/// <summary>
	/// The values are bits that can be combined, for example WMI | WindowsHResult gives 6.
	/// </summary>
	[System.Flags]
	/// <summary>
	/// Indicates the source of the exception.
	/// </summary>
	public enum DetailedErrorSource
	{
		None = 0,
		WindowsAPI = 1,
		WindowsHResult = 2,
		WMI = 4,
		RegistryKey = 8
	}
}
