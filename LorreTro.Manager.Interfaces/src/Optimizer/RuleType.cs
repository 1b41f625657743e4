using System.Reflection;

namespace LorreTro.Manager.Interfaces.Optimizer
{
    /// <summary>
    /// Supported rule types.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public enum RuleType
    {
        /// <summary>
        /// Add new rules at the end so existing numbers stay unchanged.
        /// </summary>
        SimultaneousMigration = 0,
        DifferentHosts,

        /// <summary>
        /// The VMs must not run on one host: the name the Optimizer reads for DifferentHosts.
        /// </summary>
        NotTogether = DifferentHosts,
    }
}
