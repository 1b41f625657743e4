/*
 * Lists startup action choices as ushort values, numbered from 2.
 */
namespace LorreTro.Manager.Interfaces
{
    public enum AutomaticStartupAction : ushort
    {
        None = 2,
        /// <summary>
        /// Implicitly 3, so AlwaysStart is 4.
        /// </summary>
        StartIfPreviouslyActive,
        AlwaysStart,
    }
}
