/*
 * Numbers the optimizer's action types consecutively from zero.
 */
using System.Reflection;

namespace LorreTro.Manager.Interfaces.Optimizer
{
    /// <summary>
    /// Supported action types.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public enum ActionType
    {
        SetHost=0,
        StartDumping,
        SetRule,
        GetSettings,
        SetOptions,

        /// <summary>
        /// Length is 5, the count of the actions above it.
        /// </summary>
        Length
    }
}
