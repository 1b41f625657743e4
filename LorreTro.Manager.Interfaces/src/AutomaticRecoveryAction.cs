/*
 * Lists recovery action choices as ushort values, numbered from 2.
 */
namespace LorreTro.Manager.Interfaces
{
    public enum AutomaticRecoveryAction : ushort
    {
        None = 2,
        /// <summary>
        /// Implicitly 3, so RevertToSnapshot is 4.
        /// </summary>
        Restart,
        RevertToSnapshot,
    }
}
