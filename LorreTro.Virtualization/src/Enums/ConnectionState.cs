/*
 * Connection states stored as int, where the default zero reads as Unknown.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum ConnectionState : int
    {
        Unknown = 0,
        Connected = 1,
        Disconnected = 2
    }
}
