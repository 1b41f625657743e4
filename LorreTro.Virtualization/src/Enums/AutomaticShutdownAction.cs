/*
 * Shutdown choices stored as ushort codes 2–4, so a zero value names no member.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum AutomaticShutdownAction : ushort
    {
        TurnOff = 2,
        SaveState = 3,
        Shutdown = 4
    }
}
