/*
 * Lists shutdown action choices as ushort values, numbered from 2.
 */
namespace LorreTro.Manager.Interfaces
{
    public enum AutomaticShutdownAction : ushort
    {
        TurnOff = 2,
        /// <summary>
        /// Implicitly 3, so Shutdown is 4.
        /// </summary>
        SaveState,
        Shutdown,
    }
}
