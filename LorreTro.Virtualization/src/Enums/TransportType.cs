/*
 * Transport codes: TLS through IPC count on from SSH as 3–6, and SMB stands apart at 0x8000.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum TransportType : int
    {
        Unknown = 0,
        Other = 1,
        SSH = 2,
        TLS,
        TLS_Strict,
        TCP,
        IPC,
        SMB = 0x00008000
    }
}
