using System;

namespace LorreTro.Manager.Interfaces.Optimizer
{
    /// <summary>
    /// A placement rule for a group of VMs the Optimizer moves: its kind (moved together, or kept
    /// on different hosts) and whether the VMs meet it now. The Optimizer moves a VM only while
    /// all of its rules are fulfilled.
    /// </summary>
    public class MigrationRule
    {
        public MigrationRule(RuleType type, Guid[] vmIds, RuleState state = RuleState.Fulfilled)
        {
            Type = type;
            VmIds = vmIds ?? new Guid[0];
            State = state;
        }

        public RuleType Type { get; }

        public Guid[] VmIds { get; }

        public RuleState State { get; set; }
    }

    public enum RuleState
    {
        NotFulfilled = 0,
        Fulfilled = 1
    }
}
