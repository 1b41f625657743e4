namespace LorreTro.SysPrepUtils.BCD
{
    /// <summary>
    /// Recognized types of boot application supported by this library
    /// </summary>
    public enum BootAppType
    {
        /// <summary>
        /// Used to load the operating system
        /// </summary>
        Winload,
        /// <summary>
        /// Used to load the operating system on BIOS MBR systems which have acceptable NTLDR
        /// </summary>
        Ntldr,
        /// <summary>
        /// Specifies that this application is no supported by the library
        /// </summary>
        Other,

        // The names the BCD constants (Constants.GetBootAppType) use for the same types.
        WinLoader = Winload,
        NtLdr = Ntldr,
        Unsupported = Other
    }
}
