namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// The type of antivirus verification
    /// </summary>
    public enum AntivirusScanType
    {
        /// <summary>
        /// Custom scan of guest operation system 
        /// </summary>
        Antivirus,

        /// <summary>
        /// Active protection monitoring guest operation system
        /// </summary>
        ActiveProtection        
    }
}
