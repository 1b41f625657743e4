using System.Collections.Generic;
using System.Management;
using LorreTro.SysPrepUtils.ConfigHelpers;

namespace LorreTro.SysPrepUtils
{
    /// <summary>
    /// Pairs a WMI scope with the virtual hard disk paths of one virtual machine.
    /// </summary>
    public class VmDiskList
    {
        public IReadOnlyList<string> VhdList { get; private set; }
        public ManagementScope Scope { get; private set; }
        
        public VmDiskList(ManagementScope scope, IReadOnlyList<string> vhdList)
        {
            Scope = scope;
            VhdList = vhdList;
        }

        /// <summary>
        /// Builds the system information only from the disk list. Scope is not used here.
        /// </summary>
        public SystemInformation GetSysInfo()
        {
            return new SystemInformation(VhdList);
        }
    }
}
