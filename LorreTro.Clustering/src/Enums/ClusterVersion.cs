/*
 * Names cluster versions with fixed integer codes.
 */
namespace LorreTro.Clustering.Enums
{
    public enum ClusterVersion
    {
        /// <summary>
        /// Zero is also the default for an unset ClusterVersion.
        /// </summary>
        Unsupported = 0,
        WindowsServer2008 = 5,
        Windows2008R2 = 6,
        Windows2012 = 7,
        Windows2012R2 = 8
    }
}
