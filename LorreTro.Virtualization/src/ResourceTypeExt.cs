/*
 * Maps ResourceType values to short display labels. Values without a case fall back to the enum's
 * own text.
 */
using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
    public static class ResourceTypeExt
    {
        public static string AsString(this ResourceType resType)
        {
            switch (resType)
            {
                // Some labels do not follow the member names, for example IODevice shows as BIOS
                // and OtherStorageDevice as Replication.
                case ResourceType.IODevice:
                    return "BIOS";
                case ResourceType.Memory:
                    return "Memory";
                case ResourceType.FCHBA:
                    return "FC Adapter";
                // Both network adapter kinds share one label, so the text cannot tell them apart.
                case ResourceType.EthernetAdapter:
                case ResourceType.OtherNetworkAdapter:
                    return "Network Adapter";
                case ResourceType.Processor:
                    return "Processor";
                case ResourceType.IDEController:
                    return "IDE Controller";
                case ResourceType.ParallelSCSIHBA:
                    return "SCSI Controller";
                case ResourceType.Disk:
                    return "Hard Disk";
                case ResourceType.DVDdrive:
                    return "DVD Drive";
                case ResourceType.FloppyDrive:
                    return "Diskette Drive";
                case ResourceType.ComputerSystem:
                    return "VM";
                case ResourceType.OtherStorageDevice:
                    return "Replication";
                default:
                    // Enum.ToString gives the member name, or the number for a value that is not
                    // defined.
                    return resType.ToString();
            }
        }
    }
}
