using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Reflection;
using LorreTro.Helpers;
using log4net;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Built from one summary object, with every value read once in the constructor and never
    /// changed afterwards. A property that is absent or null leaves its value at the default unless
    /// noted. The caller keeps the summary object; only the embedded snapshot and task objects are
    /// disposed here.
    /// </summary>
    public class VmSummaryInformation
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string SnapshotsPropertyName = "Snapshots";
        private const string AsynchronousTasksPropertyName = "AsynchronousTasks";

        private readonly string[] _propertyNames;
        private readonly ManagementBaseObject _managementBaseObject;

        public VmSummaryInformation(ManagementBaseObject managementBaseObject)
        {
            // A null object or a null Name is rejected. A Name that is not a GUID string makes the
            // Guid constructor throw.
            if (managementBaseObject?["Name"] == null)
                throw new InvalidOperationException("Invalid summary information");

            _managementBaseObject = managementBaseObject;
            // The names are cached so that each check below can test presence before reading the
            // property value by name.
            _propertyNames = managementBaseObject.Properties
                .Cast<PropertyData>()
                .Select(p => p.Name)
                .ToArray();
            Name = new Guid(managementBaseObject.TryGetPropertyValue<string>("Name"));


            if (ContainIsNotNullProperty("ElementName"))
                ElementName = managementBaseObject.TryGetPropertyValue<string>("ElementName");

            if (ContainIsNotNullProperty("CreationTime"))
                CreationTime = managementBaseObject.TryGetPropertyValue<string>("CreationTime");

            if (ContainIsNotNullProperty("Notes"))
                Notes = managementBaseObject.TryGetPropertyValue<string>("Notes");

            if (ContainIsNotNullProperty("NumberOfProcessors"))
                NumberOfProcessors = managementBaseObject.TryGetPropertyValue<ushort>("NumberOfProcessors");

            if (ContainIsNotNullProperty("AllocatedGPU"))
                AllocatedGpu = managementBaseObject.TryGetPropertyValue<string>("AllocatedGPU");

            if (ContainIsNotNullProperty("VirtualSwitchNames"))
                VirtualSwitchNames = managementBaseObject.TryGetPropertyValue<string[]>("VirtualSwitchNames");

            if (ContainIsNotNullProperty("EnabledState"))
                EnabledState = (EnabledState)managementBaseObject.TryGetPropertyValue<ushort>("EnabledState");

            if (ContainIsNotNullProperty("ProcessorLoad"))
                ProcessorLoad = managementBaseObject.TryGetPropertyValue<ushort>("ProcessorLoad");

            if (ContainIsNotNullProperty("ProcessorLoadHistory"))
                ProcessorLoadHistory = managementBaseObject.TryGetPropertyValue<ushort[]>("ProcessorLoadHistory");

            if (ContainIsNotNullProperty("MemoryUsage"))
                MemoryUsage = managementBaseObject.TryGetPropertyValue<ulong>("MemoryUsage");

            if (ContainIsNotNullProperty("Heartbeat"))
                Heartbeat = (VmIntegrationComponentOperationalStatus)managementBaseObject.TryGetPropertyValue<ushort>("Heartbeat");

            // The host reports uptime in milliseconds.
            if (ContainIsNotNullProperty("UpTime"))
                UpTime = TimeSpan.FromMilliseconds(managementBaseObject.TryGetPropertyValue<ulong>("UpTime"));

            if (ContainIsNotNullProperty("GuestOperatingSystem"))
                GuestOperatingSystem = managementBaseObject.TryGetPropertyValue<string>("GuestOperatingSystem");

            // A failed cast or id lookup is only logged and leaves SnapshotIds null. An empty
            // array gives an empty list.
            if (ContainIsNotNullProperty(SnapshotsPropertyName))
            {
                try
                {
                    var snapshots = (ManagementBaseObject[])managementBaseObject[SnapshotsPropertyName];
                    if (snapshots != null)
                    {
                        try
                        {
                            try
                            {
                                SnapshotIds = snapshots.Select(VirtualSystemManagementService.GetSnapshotId).ToList();
                            }
                            catch (Exception ex)
                            {
                                Log.Warn($"{nameof(VirtualSystemManagementService.GetSnapshotId)} failed", ex);
                            }
                        }
                        finally
                        {
                            // The embedded snapshot objects are disposed whether or not the id
                            // lookup succeeded.
                            snapshots.DisposeMembers();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn($"Get property '{SnapshotsPropertyName}' failed", ex);
                }
            }

            if (ContainIsNotNullProperty(AsynchronousTasksPropertyName))
            {
                try
                {
                    var tasks = (ManagementBaseObject[])managementBaseObject[AsynchronousTasksPropertyName];
                    // An empty task array leaves JobStatus null. When every task is finished,
                    // JobStatus is an empty string.
                    if (tasks != null && tasks.Length > 0)
                    {
                        try
                        {
                            try
                            {
                                JobStatus = string.Join(", ",
                                    tasks
                                        .Select(GetJobStatus)
                                        .Where(s => !string.IsNullOrEmpty(s))
                                );
                            }
                            catch (Exception ex)
                            {
                                Log.Warn($"{nameof(GetJobStatus)} failed", ex);
                            }
                        }
                        finally
                        {
                            tasks.DisposeMembers();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn($"Get property '{AsynchronousTasksPropertyName}' failed", ex);
                }
            }

            if (ContainIsNotNullProperty("HealthState"))
                HealthState = (HealthState)managementBaseObject.TryGetPropertyValue<ushort>("HealthState");

            if (ContainIsNotNullProperty("OperationalStatus"))
            {
                var operationalStatus = managementBaseObject.TryGetPropertyValue<ushort[]>("OperationalStatus");

                if (operationalStatus != null)
                {
                    OperationalStatus = operationalStatus.Select(v => (OperationalStatus)v).ToArray();
                }
            }

            if (ContainIsNotNullProperty("StatusDescriptions"))
                StatusDescriptions = managementBaseObject.TryGetPropertyValue<string[]>("StatusDescriptions");

            if (ContainIsNotNullProperty("MemoryAvailable"))
            {
                var v = managementBaseObject.TryGetPropertyValue<int>("MemoryAvailable");
                // int.MaxValue is stored as 0, so MemoryStatusText and the demand figures treat it
                // as "no data".
                MemoryAvailable = v == int.MaxValue ? 0 : v;
            }

            if (ContainIsNotNullProperty("AvailableMemoryBuffer"))
                AvailableMemoryBuffer = managementBaseObject.TryGetPropertyValue<int>("AvailableMemoryBuffer");

            // When absent, NoContact is used so that an Ok heartbeat maps to OkApplicationsUnknown
            // rather than to a value based on the enum default.
            if (ContainIsNotNullProperty("ApplicationHealth"))
                ApplicationHealth = (VmIntegrationComponentOperationalStatus)managementBaseObject.TryGetPropertyValue<ushort>("ApplicationHealth");
            else
                ApplicationHealth = VmIntegrationComponentOperationalStatus.NoContact;

            if (ContainIsNotNullProperty("SwapFilesInUse"))
                SwapFilesInUse = managementBaseObject.TryGetPropertyValue<bool>("SwapFilesInUse");

            if (ContainIsNotNullProperty("IntegrationServicesVersionState"))
                IntegrationServicesVersionState = (IntegrationServicesState)managementBaseObject.TryGetPropertyValue<ushort>("IntegrationServicesVersionState");

            if (ContainIsNotNullProperty("MemorySpansPhysicalNumaNodes"))
                MemorySpansPhysicalNumaNodes = managementBaseObject.TryGetPropertyValue<bool>("MemorySpansPhysicalNumaNodes");

            if (ContainIsNotNullProperty("OtherEnabledState"))
                OtherEnabledState = (EnabledState)managementBaseObject.TryGetPropertyValue<ushort>("OtherEnabledState");

            if (ContainIsNotNullProperty("EnhancedSessionModeState"))
                EnhancedSessionModeState = managementBaseObject.TryGetPropertyValue<ushort>("EnhancedSessionModeState");

            // An absent sub type becomes SubTypeUndefined rather than the enum default.
            VirtualSystemSubType =
                ContainIsNotNullProperty("VirtualSystemSubType")
                    ? VirtCommonHelper.GetGenerationFromSubTypeName(managementBaseObject.TryGetPropertyValue<string>("VirtualSystemSubType"))
                    : VirtualSystemSubType.SubTypeUndefined;

            if (ContainIsNotNullProperty("HostComputerSystemName"))
                HostComputerSystemName = managementBaseObject.TryGetPropertyValue<string>("HostComputerSystemName");

            // This reads ApplicationHealth, so it must stay after that assignment. While Heartbeat
            // is Unknown, HeartbeatStatus keeps its default.
            if (Heartbeat != VmIntegrationComponentOperationalStatus.Unknown)
            {
                HeartbeatStatus = GetHeartbeatStatus(Heartbeat, ApplicationHealth);
            }
        }

        /// <summary>
        /// True only when the property exists and holds a non-null value.
        /// </summary>
        private bool ContainIsNotNullProperty(string propertyName)
        {
            return _propertyNames.Contains(propertyName) && _managementBaseObject.Properties[propertyName].Value != null;
        }

        public Guid Name { get; }

        public string ElementName { get; }

        public string CreationTime { get; }

        public string Notes { get; }

        public ushort NumberOfProcessors { get; }

        public string AllocatedGpu { get; }

        public string[] VirtualSwitchNames { get; }

        public EnabledState EnabledState { get; }

        public ushort ProcessorLoad { get; }

        public ushort[] ProcessorLoadHistory { get; }

        /// <summary>About this property: http://msdn.microsoft.com/en-us/library/windows/desktop/hh850037%28v=vs.85%29.aspx </summary>
        public ulong MemoryUsage { get; }

        /// <summary>
        /// WARN: Value will be default (VmIntegrationComponentOperationalStatus.Unknow) if VM don`t contain needed integration service running
        /// or VM is in invalid state, ex: Saved.
        /// </summary>
        public VmIntegrationComponentOperationalStatus Heartbeat { get; }

        /// <summary>
        /// WARN: Value will be default (VmIntegrationComponentOperationalStatus.Unknow) if VM don`t contain needed integration service running
        /// or VM is in invalid state, ex: Saved.
        /// </summary>
        public VmIntegrationComponentOperationalStatus ApplicationHealth { get; }

        /// <summary>
        /// WARN: Value will be default (NoContact) if VM don`t contain needed integration service running
        /// or VM is in invalid state, ex: Saved.
        /// </summary>
        public VmHeartbeatStatus HeartbeatStatus { get; }

        public TimeSpan UpTime { get; }

        public string GuestOperatingSystem { get; }

        public List<Guid> SnapshotIds { get; }

        public string JobStatus { get; }

        /// <summary>
        /// This property describes the extent to which the element is functioning as desired. For example, a storage volume is ok if its
        /// redundancy set is ok and operational status indicates it is ok. A ComputerSystem (or OperatingSystem or Network) is "OK" if
        /// all its volumes and devices are ok, no enabled alerts are raised and management software can perform or has performed successful
        /// communication. These examples, typical for servers, workstations and similar devices, can be modified for other types of systems
        /// and subsystems. In some cases the property is derived from AlertStatus and OperationalStatus through an algorithm that may be
        /// modified by the Administrator. It ranges from ok to dead or unknown. The health state for elements with operational status 'No
        /// Contact' operational or 'Lost Communication should be 'Unknown'.
        /// </summary>
        public HealthState HealthState { get; }

        /// <summary>
        /// Describes the status of this managed element
        /// HealthState property describes the current state of an object and OperationalStatus denotes whether that object is operational
        /// and if it's not - reason for this state. Both properties must be used in conjunction to determine the status of the managed element.
        /// In different context this status can be different. For example, not responding to network ping request can be important
        /// for network manager, but not important for an administrator.
        /// </summary>
        public OperationalStatus[] OperationalStatus { get; }

        /// <summary>
        /// The property contains a text description of both OperationalStatus and HealthState - if they are not "OK" or not available.
        /// For example, if the value of the OperationalStatus property is "OK" and the value of the HealthState property is "Error", the
        /// StatusDescriptions property might be set to "Two disk drives are healthy but one disk is dead". Note that the length for the string
        /// is unrestricted, so indexing from one description to the next is not guaranteed to be consistent.
        /// </summary>
        public string[] StatusDescriptions { get; }

        public int MemoryAvailable { get; }

        /// <summary>This property specifies the configured amount of memory buffer that should be reserved for
        /// this virtual machine, expressed as a percentage of current RAM demand. Available buffer can be calculated
        /// as follows:
        /// <code>(((float) MemoryAvailable - 1) / (float) (MemoryAvailable - 1)) * 100</code>
        /// Although both of these properties return data about the virtual machines buffer, they represent very
        /// different aspects of it. AvailableMemoryBuffer only returns the value of the memory buffer as specified in the
        /// virtual machine's configuration, while MemoryAvailable indicates the current amount of memory as seen in the
        /// guest operating system as reported by the integration services.</summary>
        public int AvailableMemoryBuffer { get; }

        public bool SwapFilesInUse { get; }

        public IntegrationServicesState IntegrationServicesVersionState { get; }

        /// <summary>If true, indicates if memory associated with the virtual machine resides on more than one
        /// physical NUMA node (NUMA = nonuniform memory access. NUMA systems are used in high end server systems that
        /// consist of multiple CPU's, also were traditionally referred to as Symmetrical Multiprocessing (SMP) vs. more
        /// PC-based oriented systems that are typically Uniform Memory Access (UMA)) or represent a static memory
        /// configuration for the virtual machine
        /// NUMA node = A non-uniform memory access (NUMA) node is a central processing unit (and memory) UNIT, often
        /// referred to as a 'node', and will have one of more processors associated with it</summary>
        public bool MemorySpansPhysicalNumaNodes { get; }

        public EnabledState OtherEnabledState { get; }

        public ushort EnhancedSessionModeState { get; }

        public VirtualSystemSubType VirtualSystemSubType { get; }

        public string HostComputerSystemName { get; }

        /// <summary>
        /// Builds the text for one unfinished job. Example: Caption "Merging", Status "Degraded"
        /// and 40 percent give "Merging - Degraded (40%)". A Status of "OK" in any case, or 0
        /// percent, adds nothing.
        /// </summary>
        public static string GetJobStatus(ManagementBaseObject job)
        {
            var caption = job.TryGetPropertyValue<string>("Caption");

            var jobState = (JobState)job.TryGetPropertyValue<ushort>("JobState");

            // Every state numbered at or above Completed counts as finished and is left out of the
            // joined status.
            if (jobState >= JobState.Completed)
                return null;

            var jobStatus = job.TryGetPropertyValue<string>("Status");
            if (!string.IsNullOrEmpty(jobStatus)
                && string.Compare(jobStatus, "OK", StringComparison.OrdinalIgnoreCase) != 0)
                caption += string.Format(" - {0}", jobStatus);

            var percentComplete = job.TryGetPropertyValue<ushort>("PercentComplete");
            var status =
                    percentComplete > 0
                        ? $"{caption} ({percentComplete}%)"
                        : caption;

            return status;
        }

        /// <summary>
        /// MemoryUsage is in megabytes and MemoryAvailable is a percentage. The result is bytes,
        /// with integer division before the byte scaling. Example: 2048 and 25 give 2048*75/100 =
        /// 1536, times 1048576 = 1610612736. A MemoryAvailable above 100 makes the result negative.
        /// </summary>
        public long MemoryDemand => MemoryAvailable != 0
            ? (long) MemoryUsage*(100 - MemoryAvailable)/100*1048576
            : 0; /* It's not the same as the MemoryAssigned
        parameter (in bytes) returned by the Get-VM PowerShell command */

        public string MemoryDemandText
        {
            get
            {
                var v = MemoryDemand;

                // Zero or negative demand shows as an empty text.
                return 0 < v ? v.ToPrettySize() : string.Empty;
            }
        }

        /// <summary>
        /// Converts megabytes to bytes before formatting, so 2048 becomes 2147483648 bytes.
        /// </summary>
        public string MemoryUsageText => (MemoryUsage * 1048576).ToPrettySize(0, true);

        /// <summary>
        /// Example: 90061000 ms shows as "1.01:01:01".
        /// </summary>
        public string UpTimeText => UpTime.ToString(@"d\.hh\:mm\:ss");

        public string HeartbeatStatusText => HeartbeatStatus.AsString();

        /// <summary>
        /// The order matters. With a known buffer, paging wins over every level. Below 0 is
        /// Warning, 81 and up is Ok, and 0 to 80 is Low, so 80 gives Low and 81 gives Ok. With a
        /// buffer of int.MaxValue, only NUMA spanning is reported; otherwise the result is None.
        /// </summary>
        public VmMemoryStatus VmMemoryStatus
        {
            get
            {
                var result = VmMemoryStatus.None;

                if (AvailableMemoryBuffer != int.MaxValue)
                {
                    if (SwapFilesInUse)
                        return VmMemoryStatus.Paging;

                    if (AvailableMemoryBuffer < 0)
                        result = VmMemoryStatus.Warning;
                    else
   if (AvailableMemoryBuffer > 80)
                        result = VmMemoryStatus.Ok;
                    else
                        result = VmMemoryStatus.Low;
                }
                else
                {
                    if (MemorySpansPhysicalNumaNodes)
                        result = VmMemoryStatus.Spanning;
                }

                return result;
            }
        }

        /// <summary>
        /// This is empty whenever MemoryAvailable is 0, which includes a reported int.MaxValue.
        /// </summary>
        public string MemoryStatusText => MemoryAvailable == 0 ? string.Empty : VmMemoryStatus.ToString();

        /// <summary>
        /// CreationTime is a DMTF datetime string. It is converted to a DateTime and formatted with
        /// the current culture.
        /// </summary>
        public string GetCreationTime() => CreationTime == null ? string.Empty : ManagementDateTimeConverter.ToDateTime(CreationTime).ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// Dormant is treated like NoContact. Any heartbeat value not listed is logged and also
        /// reported as NoContact.
        /// </summary>
        private static VmHeartbeatStatus GetHeartbeatStatus(VmIntegrationComponentOperationalStatus heartbeat, VmIntegrationComponentOperationalStatus applicationHealth)
        {
            switch (heartbeat)
            {
                case VmIntegrationComponentOperationalStatus.Ok:
                    switch (applicationHealth)
                    {
                        case VmIntegrationComponentOperationalStatus.Ok: return VmHeartbeatStatus.OkApplicationsHealthy;
                        case VmIntegrationComponentOperationalStatus.NoContact: return VmHeartbeatStatus.OkApplicationsUnknown;
                        case VmIntegrationComponentOperationalStatus.ApplicationCritical: return VmHeartbeatStatus.OkApplicationsCritical;
                        // Any application health other than Ok, NoContact or ApplicationCritical
                        // counts as unknown.
                        default: return VmHeartbeatStatus.OkApplicationsUnknown;
                    }

                case VmIntegrationComponentOperationalStatus.Disabled:
                    return VmHeartbeatStatus.Disabled;

                case VmIntegrationComponentOperationalStatus.NoContact:
                case VmIntegrationComponentOperationalStatus.Dormant:
                    return VmHeartbeatStatus.NoContact;

                case VmIntegrationComponentOperationalStatus.Error:
                    return VmHeartbeatStatus.Error;

                case VmIntegrationComponentOperationalStatus.LostCommunication:
                    return VmHeartbeatStatus.LostCommunication;
            }

            Log.WarnFormat("Unknown heartbeat status '{0}', applicationHealth '{1}'", heartbeat, applicationHealth);
            return VmHeartbeatStatus.NoContact;
        }
    }
}
