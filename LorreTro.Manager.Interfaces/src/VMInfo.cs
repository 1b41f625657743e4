using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Manager.Tools;
using static LorreTro.Manager.Tools.Images;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// A virtual machine as the Manager lists it: its host, id and name, its state and statuses
    /// (with the state before the last change and the last state that was not a passing one), and
    /// what was read of it later (summary, guest items, checkpoints). The WMI objects behind it are
    /// read from its host when asked for.
    /// </summary>
    public class VMInfo
    {
        /// <summary>
        /// Orders by VM name (ignoring case), then by host name.
        /// </summary>
        public static readonly IComparer<VMInfo> VmSortComparerByName = new SortComparerByName();

        /// <summary>
        /// Same VM (id) on the same host, in the same state with the same statuses.
        /// </summary>
        public static readonly IEqualityComparer<VMInfo> VmEqualComparer = new EqualComparer();

        private const string RealizedSettingsType = "Microsoft:Hyper-V:System:Realized";
        private const string GuestConsoleFileName = "galtavex.GuestConsole.exe";
        private const string FreeRdpFileName = "wfreerdp.exe";
        private const uint DefaultVmConnectPort = 2179;
        private const string IntegrationServicesVersionItem = "IntegrationServicesVersion";

        private bool? _hasSnapshots;
        private VirtualSystemSubType? _generation;

        public VMInfo(Host host, ComputerSystem computerSystem)
        {
            Host = host;
            VmId = computerSystem.VmId;
            VmName = computerSystem.Name;
            Scope = computerSystem.Scope;
            ManagementObjectPath = computerSystem.Path?.Path;
            SetState(computerSystem.State, computerSystem.Statuses);
            HealthState = computerSystem.HealthState;
            ReplicationHealth = computerSystem.ReplicationHealth;
        }

        /// <summary>
        /// A VM known only by its cluster role: its id, name and the state the role gives.
        /// </summary>
        public VMInfo(Guid vmId, string vmName, Host host, VmComputerSystemState state)
        {
            Host = host;
            VmId = vmId;
            VmName = vmName;
            SetState(state, new VmComputerSystemOperationalStatus[0]);
        }

        public Host Host { get; set; }

        public Guid VmId { get; }

        public string VmName { get; private set; }

        /// <summary>
        /// The name of the VM's role in its failover cluster.
        /// </summary>
        public string ClusterVmName { get; set; }

        /// <summary>
        /// The virtualization scope the VM was read from (null for a VM known from its cluster).
        /// </summary>
        public ManagementScope Scope { get; }

        /// <summary>
        /// The object path of the VM's Msvm_ComputerSystem.
        /// </summary>
        public string ManagementObjectPath { get; }

        public VmComputerSystemState State { get; private set; }

        public VmComputerSystemOperationalStatus[] Statuses { get; private set; }

        public VmComputerSystemState PreviousState { get; private set; }

        public VmComputerSystemOperationalStatus[] PreviousStatuses { get; private set; }

        /// <summary>
        /// The last state before the current one that was not a passing one (starting, saving, ...).
        /// </summary>
        public VmComputerSystemState PreviousStableState { get; private set; }

        public VmComputerSystemOperationalStatus[] PreviousStableStatuses { get; private set; }

        public HealthState HealthState { get; private set; }

        public ReplicationHealth ReplicationHealth { get; private set; }

        /// <summary>
        /// The VM's summary (GetSummaryInformation), once read.
        /// </summary>
        public VmSummaryInformation Summary { get; set; }

        /// <summary>
        /// The guest's own items (name, addresses) from the data exchange service, once read.
        /// </summary>
        public GuestIntrinsicItems KvpGuestIntrinsicItems { get; set; }

        /// <summary>
        /// The text of the job running on the VM (e.g. "Creating checkpoint (30%)"); empty when none.
        /// </summary>
        public string StatusText { get; set; } = string.Empty;

        public string StateText => State.ToString();

        /// <summary>
        /// The icon of the VM's kind (clustered, replica), state and health, e.g.
        /// Vm_Clustered_Running_Warning; Vm_Unknown for a state without one.
        /// </summary>
        public IconImage GetVmImageKey()
        {
            string state;
            if (IsRunning) state = "Running";
            else if (IsStopped) state = "Stopped";
            else if (IsPaused) state = "Paused";
            else if (IsSaved) state = "Saved";
            else return IconImage.Vm_Unknown;

            var name = "Vm_" + (IsClustered ? "Clustered_" : string.Empty) +
                       (ReplicationHealth != ReplicationHealth.NotApplicable ? "Replica_" : string.Empty) + state +
                       (IsCritical ? "_Critical" : IsWarning ? "_Warning" : string.Empty);
            return (IconImage)Enum.Parse(typeof(IconImage), name);
        }

        public string ImageKey => GetVmImageKey().ToString();

        public bool IsRunning => State.IsRunning();
        public bool IsPaused => State.IsPaused();
        public bool IsSaved => State.IsSaved();
        public bool IsStopped => State.IsPowerOff();
        public bool IsUnknown => State.IsUnknown();
        public bool IsDegraded => Has(VmComputerSystemOperationalStatus.Degraded);
        public bool IsInService => Has(VmComputerSystemOperationalStatus.InService);
        public bool IsStartable => IsStopped;
        public bool IsSaveable => IsRunning || IsPaused;
        public bool IsPausable => IsRunning;
        public bool CanCreateSnapshots => !IsDegraded && (IsSaved || IsRunning || IsStopped);

        public bool IsCritical => IsDegraded || HealthState.IsCriticalFailure() ||
                                  Has(VmComputerSystemOperationalStatus.PredictiveFailure) || ReplicationHealth == ReplicationHealth.Critical;

        public bool IsWarning => HealthState.IsWarning() || HealthState.IsNonCriticalFailure() || ReplicationHealth == ReplicationHealth.Warning;

        /// <summary>
        /// The VM is a role of its host's failover cluster.
        /// </summary>
        public bool IsClustered => !string.IsNullOrEmpty(ClusterVmName) || (Host != null && Host.IsClusteredVmId(VmId));

        /// <summary>
        /// A clustered VM can be moved to another node while it is not in a passing state.
        /// </summary>
        public bool IsClusterMoveEnabled => IsClustered && !State.IsTemporaryState() && !IsUnknown;

        /// <summary>
        /// Takes the state and statuses of a newer reading of the same VM: the current ones become
        /// the previous ones, and, when they were not a passing state, the previous stable ones.
        /// </summary>
        public void UpdateState(VMInfo current)
        {
            VmName = current.VmName;
            HealthState = current.HealthState;
            ReplicationHealth = current.ReplicationHealth;
            if (current._hasSnapshots != null)
                _hasSnapshots = current._hasSnapshots;
            SetState(current.State, current.Statuses);
        }

        private void SetState(VmComputerSystemState state, VmComputerSystemOperationalStatus[] statuses)
        {
            if (Statuses != null)
            {
                PreviousState = State;
                PreviousStatuses = Statuses;
                if (!State.IsTemporaryState() && !State.IsUnknown())
                {
                    PreviousStableState = State;
                    PreviousStableStatuses = Statuses;
                }
            }

            State = state;
            Statuses = statuses ?? new VmComputerSystemOperationalStatus[0];
        }

        private bool Has(VmComputerSystemOperationalStatus status)
        {
            return Statuses != null && Array.IndexOf(Statuses, status) >= 0;
        }

        /// <summary>
        /// Whether the VM has checkpoints, as last read (false until read).
        /// </summary>
        public bool HasSnapshots()
        {
            return _hasSnapshots ?? false;
        }

        /// <summary>
        /// Keeps what was read of the VM's checkpoints; null leaves the last value.
        /// </summary>
        public void UpdateHasSnapshots(bool? hasSnapshots)
        {
            if (hasSnapshots != null)
                _hasSnapshots = hasSnapshots;
        }

        /// <summary>
        /// The VM's Msvm_ComputerSystem, read from its host.
        /// </summary>
        /// <exception cref="VmNotFoundException">The host has no such VM.</exception>
        public ManagementObject GetVm()
        {
            var scope = Scope ?? Host.GetScope(WmiConnectionType.RootVirtualDefault);
            return Host.GetVmById(scope, VmId);
        }

        /// <summary>
        /// The VM's current (realized) settings.
        /// </summary>
        public ManagementObject GetSettings()
        {
            using (var vm = GetVm())
            {
                return VirtCommonHelper.GetVirtualSystemSettingData(vm, RealizedSettingsType);
            }
        }

        public VmManagementOptions GetManagementOptions()
        {
            using (var vm = GetVm())
            using (var settings = VirtCommonHelper.GetVirtualSystemSettingData(vm, RealizedSettingsType))
            {
                return new VmManagementOptions(vm, settings);
            }
        }

        /// <summary>
        /// The VM's generation, read once from the given settings or else from its current ones.
        /// </summary>
        public VirtualSystemSubType GetGeneration(ManagementObject settings = null)
        {
            if (_generation == null)
            {
                if (settings != null)
                    _generation = VirtualSystemManagementService.GetGeneration(settings);
                else
                {
                    using (var current = GetSettings())
                    {
                        _generation = VirtualSystemManagementService.GetGeneration(current);
                    }
                }
            }

            return _generation.Value;
        }

        /// <summary>
        /// The configuration version of the VM's settings.
        /// </summary>
        public Version GetVersion(ManagementObject settings)
        {
            return VirtualSystemManagementService.GetVmVersion(settings);
        }

        /// <summary>
        /// The virtual hard disk files of the VM (not of its checkpoints), separated by "; ".
        /// </summary>
        public Task<string> GetVhdPathAsync(CancellationToken ct)
        {
            return Task.Run(() =>
            {
                var scope = Scope ?? Host.GetScope(WmiConnectionType.RootVirtualDefault);
                return string.Join("; ", VirtCommonHelper.GetVmHardDiskPaths(scope, VmId, false));
            }, ct);
        }

        /// <summary>
        /// The items the guest itself reports through the data exchange service (FullyQualifiedDomainName,
        /// OSName, OSVersion, IntegrationServicesVersion, ...); none while its data exchange
        /// service does not answer (a VM that is off).
        /// </summary>
        public Task<IDictionary<string, string>> GetGuestIntrinsicExchangeItemsAsync(CancellationToken ct)
        {
            return Task.Run(() =>
            {
                var scope = Scope ?? Host.GetScope(WmiConnectionType.RootVirtualDefault);
                using (var vm = GetVm())
                using (var kvp = new KvpItemsClass(scope, vm))
                {
                    return (IDictionary<string, string>)(kvp.LastGuestIntrinsicExchangeItems ?? new Dictionary<string, string>());
                }
            }, ct);
        }

        /// <summary>
        /// The integration services version of a guest with the state the host gives it, e.g.
        /// "6.3.9600.18080 (up to date)".
        /// </summary>
        public static string GetIntegrationServicesInfo(string version, IntegrationServicesState state)
        {
            switch (state)
            {
                case IntegrationServicesState.UpToDate:
                    return $"{version} (up to date)";
                case IntegrationServicesState.Mismatch:
                    return $"{version} (update required)";
                default:
                    return version;
            }
        }

        /// <summary>
        /// The integration services of a running guest as GetIntegrationServicesInfo tells them;
        /// empty when the VM does not run or the guest reports no version.
        /// </summary>
        public string GetIntergrationServicesInfo()
        {
            if (!IsRunning)
                return string.Empty;

            var items = GetGuestIntrinsicExchangeItemsAsync(CancellationToken.None).GetAwaiter().GetResult();
            return items.TryGetValue(IntegrationServicesVersionItem, out var version)
                ? GetIntegrationServicesInfo(version, Summary?.IntegrationServicesVersionState ?? IntegrationServicesState.Unknown)
                : string.Empty;
        }

        /// <summary>
        /// Where a remote desktop client can reach the guest: its name and addresses as the guest
        /// reports them (KvpGuestIntrinsicItems, read and refreshed here).
        /// </summary>
        public IEnumerable<string> GetRdpEndpoints(IHyperVManager hyperVManager)
        {
            var items = KvpGuestIntrinsicItems ??
                        new GuestIntrinsicItems(GetGuestIntrinsicExchangeItemsAsync(CancellationToken.None).GetAwaiter().GetResult());
            items.UpdateAddresses(hyperVManager, this);
            KvpGuestIntrinsicItems = items;
            return items.EndPoints.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Names the VM in messages, e.g. "VM 'web01' on host 'hv01'".
        /// </summary>
        public string GetVmInformation()
        {
            return $"VM '{VmName}' on host '{Host}'";
        }

        /// <summary>
        /// Whether the guest runs Windows; a guest whose system is not known yet counts as one.
        /// </summary>
        public bool IsWindowsBasedGuestOperatingSystem()
        {
            var guestOs = Summary?.GuestOperatingSystem;
            return string.IsNullOrEmpty(guestOs) || guestOs.IndexOf("Windows", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Opens a console window on the VM: the guest console of the product (the Microsoft remote
        /// desktop control) with <paramref name="msConsole"/>, else the FreeRDP client, both from
        /// the program's folder and connected to the VM through its host's VM connection port.
        /// </summary>
        public void RunGuestConsole(bool msConsole)
        {
            var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            ProcessStartInfo startInfo;
            if (msConsole)
            {
                var instance = ProductInfo.GetInstanceName();
                var arguments = $"\"{Host.ObjectName}\" {VmId} {Host.Id}";
                startInfo = new ProcessStartInfo(Path.Combine(folder, GuestConsoleFileName),
                    string.IsNullOrEmpty(instance) ? arguments : $"/instance:{instance} {arguments}");
            }
            else
            {
                var port = Host.TerminalServiceListenerPort != 0 ? Host.TerminalServiceListenerPort : DefaultVmConnectPort;
                var login = Host.GetCurrentLogin();
                startInfo = new ProcessStartInfo(Path.Combine(folder, FreeRdpFileName),
                    $"/v:{Host.Address}:{port} /vmconnect:{VmId}" + (string.IsNullOrEmpty(login) ? string.Empty : $" \"/u:{login}\""));
            }

            startInfo.UseShellExecute = false;
            using (Process.Start(startInfo))
            {
            }
        }

        public override string ToString()
        {
            return VmName;
        }

        private class SortComparerByName : IComparer<VMInfo>
        {
            public int Compare(VMInfo x, VMInfo y)
            {
                if (ReferenceEquals(x, y)) return 0;
                if (x == null) return -1;
                if (y == null) return 1;

                var result = string.Compare(x.VmName, y.VmName, StringComparison.CurrentCultureIgnoreCase);
                return result != 0 ? result : string.Compare(x.Host?.ToString(), y.Host?.ToString(), StringComparison.CurrentCultureIgnoreCase);
            }
        }

        private class EqualComparer : IEqualityComparer<VMInfo>
        {
            public bool Equals(VMInfo x, VMInfo y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x == null || y == null) return false;

                return x.VmId == y.VmId && x.Host?.Id == y.Host?.Id && x.VmName == y.VmName && x.State == y.State &&
                       (x.Statuses ?? new VmComputerSystemOperationalStatus[0]).SequenceEqual(y.Statuses ?? new VmComputerSystemOperationalStatus[0]);
            }

            public int GetHashCode(VMInfo obj)
            {
                return obj.VmId.GetHashCode();
            }
        }
    }
}
