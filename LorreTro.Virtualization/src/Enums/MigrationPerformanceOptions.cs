/*
 * Migration transport choices 0–2, so an unset value selects TcpIp.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum MigrationPerformanceOptions : int
    {
        TcpIp = 0,
        Compression = 1,
        Smb = 2
    }
}
