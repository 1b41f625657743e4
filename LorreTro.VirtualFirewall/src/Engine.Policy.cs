using System;
using System.Collections.Generic;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.CommonData;
using LorreTro.RulesManagement;

namespace LorreTro.VirtualFirewall
{
    public partial class Engine
    {
        /// <summary>
        /// Sets the machine's filters from the rules database: while it is monitored, its own rules
        /// and then those for all machines; otherwise none.
        /// </summary>
        public virtual bool UpdateVMPolicy(Guid vmId)
        {
            if (m_pFilterManager == null)
            {
                return false;
            }

            List<Rule> rules = new List<Rule>();
            VMState state = RulesManagementAPI.GetVMState(vmId);
            if (state != null && state.IsMonitored)
            {
                rules.AddRange(RulesManagementAPI.GetRules(vmId, Guid.Empty));
                rules.AddRange(RulesManagementAPI.GetRules(Constant.AllMachinesId, Guid.Empty));
            }
            return m_pFilterManager.UpdateVMPolicy(vmId, rules);
        }
    }
}
