using System;
using System.Collections.Generic;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// How a VM's resources are mapped onto a destination host before a migration (the planned
    /// VM's network adapters remapped to the destination's switches). The Hyper-V manager
    /// (IHyperVManager.GetMigrationMappingData, RemapAdaptersInPlanned) fills and reads it.
    /// </summary>
    public class MigrationMappingData
    {
        /// <summary>
        /// The VM (and the planned VM it becomes on the destination).
        /// </summary>
        public Guid VmId { get; set; }

        /// <summary>
        /// Each network adapter's port (InstanceID of its Msvm_EthernetPortAllocationSettingData)
        /// with the path of the destination's switch of the same name; null where there is none.
        /// </summary>
        public Dictionary<string, string> AdapterSwitches { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Some network adapter of the VM has no switch of the same name on the destination.
        /// </summary>
        public bool NeedsAdapterRemap { get; set; }

        /// <summary>
        /// Some Fibre Channel adapter of the VM has no virtual SAN of the same name on the
        /// destination.
        /// </summary>
        public bool NeedsFcRemap { get; set; }
    }
}
