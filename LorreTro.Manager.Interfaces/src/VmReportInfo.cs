/*
 * Holds a VM's state, settings and attached devices together for one report, as plain settable
 * properties with no logic of their own; every reference property stays null until whoever builds
 * the report assigns it.
 */
using System.Collections.Generic;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
namespace LorreTro.Manager.Interfaces
{
    public class VmReportInfo
    {
        public VmComputerSystemState VmState { get; set; }
        public VMSettings VmSettings { get; set; }  
        public List<DiskResourceDescriptor> DiskList { get; set; }  
        public VmSummaryInformation VmSummaryInfo { get; set; }
        public string IntegrationServicesInfo { get; set; }
        public VmManagementOptions ManagementOptions { get; set; }
        public IList<System.Tuple<SnapshotNode, List<string>>> Snapshots { get; set; }
        public IList<DvdDriveInfo> VmDvdDrives { get; set; } 
        public List<System.Tuple<NetworkAdapterId, NetworkAdapterSetting, string>> NetworkAdapters { get; set; } 
    }
}
