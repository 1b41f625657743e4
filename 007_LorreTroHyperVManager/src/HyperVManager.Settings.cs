using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Clustering.Enums;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Performance;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// Create, delete and rename VMs, notes, VM settings (the public ModifyVmResourcesAsync over
    /// the core in HyperVManager.cs), DVD and the integration services disc, VM templates.
    /// May implement the InitializeTemplates hook (HyperVManager.Core.cs).
    /// </summary>
    public partial class HyperVManager
    {
        public IEnumerable<VmTemplateSettings> VmTemplates => throw new NotImplementedException("phase 2: settings");

        public void AddTemplateToDb(VmTemplateSettings template)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task DeleteVmAsync(Host host, Guid id, string vmName, bool isClustered)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Tuple<string, string> GetHyperVDefaultPath(Host host)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Tuple<string, string> GetOurDefaultPath(Host host)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task<bool> ConnectDvdDiskAsync(Host host, Guid id, DvdDriveInfo dvdDriveInfo)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task<bool> EjectDvdAsync(Host host, Guid id, DvdDriveInfo dvdDriveInfo)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task<IDictionary<string, string>> GetHostDvdRomDrivesAsync(Host host)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task<IList<DvdDriveInfo>> GetVmDvdDrivesAsync(Host host, Guid id)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task<Guid> CreateVmAsync(Host host, NewVmSettings newVmSettings, CancellationToken ct = default(CancellationToken), IProgress<int> progress = null)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public EditVmData GetEditVmData(VMInfo vmInfo)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public EditVmData GetEditVmData(ManagementObject vmSettings)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public EditVmData GetEditVmData(VmTemplateImageSettings template)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task ChangeNotesAsync(VMInfo vmInfo, string newNotes, string oldNotes)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task RenameVmAsync(VMInfo vmInfo, string newName, string newNotes, string oldNotes)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task ModifyVmResourcesAsync(VMInfo vmInfo, List<VmResources> vmResources, ReplicationSettingsMode replicationMode)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task ModifyVmResourcesAsync(ManagementObject vmSettings, Host host, List<VmResources> vmResources)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public string GetVmNotes(VMInfo vm)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task InsertIntegrationServicesDiscAsync(Host host, Guid vmId, string vmInformation = null)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task<string> CreateVmTemplateXmlAsync(VMInfo vmInfo, string templateName, string templateNotes, string guestOs, CancellationToken ct)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public string VmToXml(VMInfo vmInfo, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task<NewVmSettings> GetNewVmSettingsFromVmAsync(VMInfo vmInfo, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public void ModifyVmTemplateResources(VmTemplateImageSettings vmTemplate, IReadOnlyList<VmResources> resources)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        public Task<List<VmResources>> GetNetworkAdaptersAsync(ManagementObject settings, VmReplicationInfo replicationInfo = null)
        {
            throw new NotImplementedException("phase 2: settings");
        }

        private Task ModifyIntegrationServicesAsync(ManagementObject vm, VirtualSystemManagementService vsms,
            ManagementObject settings, IntegrationServices integrationServices)
        {
            throw new NotImplementedException("phase 2: settings");
        }
    }
}
