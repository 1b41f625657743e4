/*
 * Reads Hyper-V replication settings and relationship state over WMI and pairs them into objects,
 * where an object can also hold a second object for the extended replica. The static loaders build
 * these objects: GetVmReplicationDataAsync for one VM and GetAllVmReplicationDataAsync for all
 * VMs. Each loader branches on whether the scope is the R2 virtualization namespace. The instance
 * methods take a scope and base path, look up the VM again by VmId, and call the replication
 * service to remove, extend, read statistics or request a state change. The fields are readonly,
 * so they stay as the loader set them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using LorreTro.WMI;
using LorreTro.WMI.Exceptions;

namespace LorreTro.Virtualization.Replication
{
    /// <summary>
    /// Represents a vm's replication information and settings, comprising:
    /// primary, replica, or replica extended
    /// </summary>
    public class VmReplicationInfo
    {
        /// <summary>
        /// Snapshot of relationship state taken at load time. It supplies the last replication type
        /// and time, health and state properties, and its WmiPath selects the relationship on the
        /// R2 namespace.
        /// </summary>
        public readonly ReplicationInfo Info;
        /// <summary>
        /// Snapshot of the settings. It supplies VmId, Mode and AuthenticationType, and VmId is
        /// what every instance method uses to look up the VM again.
        /// </summary>
        public readonly ReplicationSettingData Settings;
        /// <summary>
        /// Available means an extended settings object was found whose authentication is
        /// NotDefined, which is the only case where ExtendReplica proceeds. Extending is set only
        /// by the chaining constructor.
        /// </summary>
        public readonly ReplicaExtended ReplicaExtendedType;
        /// <summary>
        /// Stays null unless the chaining constructor was used. In that case it holds the extended
        /// replica's own data, with its type set to NotAvailable so the chain is at most one level
        /// deep.
        /// </summary>
        public readonly VmReplicationInfo ExtendedReplica;

        /// <summary>
        /// The associated Vm Id.
        /// </summary>
        public Guid VmId
        { get { return Settings.VmId; } }

        /// <summary>
        /// The replication mode.
        /// </summary>
        public ReplicationSettingsMode Mode
        { get { return Settings.Mode; } }

        /// <summary>
        /// The replication type, including certficate, kerberos, and disabled.
        /// </summary>
        public ReplicationAuthenticationType AuthenticationType
        { get { return Settings.AuthenticationType; } }

        /// <summary>
        /// The last replication type.
        /// </summary>
        public ReplicationType LastReplicationType
        { get { return Info.LastReplicationType; } }

        /// <summary>
        /// The last replication time.
        /// </summary>
        public DateTime LastReplicationTime
        { get { return Info.LastReplicationTime; } }
    
        /// <summary>
        /// The current health status.
        /// </summary>
        public ReplicationHealth ReplicationHealth
        { get { return Info.ReplicationHealth; } }

        /// <summary>
        /// The current replication state.
        /// </summary>
        public ReplicationState ReplicationState
        { get { return Info.ReplicationState; } }

        #region constructors
        /// <summary>
        /// Used for objects without an extended replica, so ExtendedReplica stays null.
        /// </summary>
        private VmReplicationInfo(ReplicationInfo info, ReplicationSettingData settings, ReplicaExtended extendedType)
        {
            Info = info;
            Settings = settings;
            ReplicaExtendedType = extendedType;
        }

        /// <summary>
        /// Chaining constructor: it always marks the object as Extending and stores the extended
        /// replica.
        /// </summary>
        private VmReplicationInfo(ReplicationInfo info, ReplicationSettingData settings, VmReplicationInfo extended)
        {
            Info = info;
            Settings = settings;
            ReplicaExtendedType = ReplicaExtended.Extending;
            ExtendedReplica = extended;
        }
        #endregion

        /// <summary>
        /// Passes the scope through the GetScope extension and returns whatever name WmiHelper
        /// resolves for it.
        /// </summary>
        public static string GetFqdn(ManagementScope scope)
        {
            var scoper = scope.GetScope();
            var fqdn = WmiHelper.GetFqdnName(scoper);
            return fqdn;
        }

        /// <summary>
        /// Builds a full object path keyed by InstanceID. For example, with server H, namespace N,
        /// class C and suffix 1 it gives \\H\N:C.InstanceID="&lt;GetMicrosoftInstanceId
        /// value&gt;\\HVR\\1". A null suffix ends the key at \\HVR. The loaders use suffix 0 for
        /// the main objects and suffix 1 for the extended ones.
        /// </summary>
        private static string CreateHvrManagementPath(ManagementPath basePath, Guid vmId, string className, int? suffixNumber = null)
        {
            return
               string.Format(@"\\{0}\{1}:{2}", basePath.Server, basePath.NamespacePath, className) +
               string.Format(".InstanceID=\"{0}", vmId.GetMicrosoftInstanceId()) +
               string.Format("\\\\HVR{0}\"", suffixNumber == null ? string.Empty : string.Format(@"\\{0}", suffixNumber));
        }

        /// <summary>
        /// Builds the same InstanceID key as a single-quoted WHERE condition, for example
        /// InstanceID='&lt;id&gt;\\HVR\\1'. It is used with GetFirstOrDefaultWmiObject, whose null
        /// result the callers check.
        /// </summary>
        private static string GetHvrWhereClause(Guid vmId, int? suffixNumber)
        {
            return
                string.Format("InstanceID='{0}", vmId.GetMicrosoftInstanceId()) +
                string.Format("\\\\HVR{0}'", suffixNumber == null ? string.Empty : string.Format(@"\\{0}", suffixNumber));
        }

        /// <summary>
        /// Return true if removal process is done without error.
        /// Extended replica failure by dead extended host should not cause issue.
        /// In failure scenario, you should occasionally check if garbage remains and cleanup by user.
        /// When to use basePath: In case of accross namespaces between host and remote, it is just host name part such as 'root/SoftwareRaid'
        /// </summary>
        public async Task<bool> RemoveReplicationAsync(ManagementScope scope, ManagementPath basePath, bool removeExtended = false)
        {
            // On the R2 namespace a relationship object is passed, so that only one relationship
            // is removed. That is the extended one when removeExtended is set and ExtendedReplica
            // exists, and the main one otherwise. On other namespaces null is passed.
            using (var service = new ReplicationService(scope))
            {
                using (var vm = VirtCommonHelper.GetVmById(scope, basePath, VmId)) // Not using cached Vm object here because the Vm state may be rapidly changed when collecting statistics of replication.
                using (var relationship =
                    scope.IsVirtualizationV2R2NamespaceScope() ?
                    WmiHelper.CreateManagementObject(
                        scope,
                        ExtendedReplica != null & removeExtended == true ? ExtendedReplica.Info.WmiPath : Info.WmiPath) : null)
                {
                    var result = await service.RemoveReplicationRelationshipAsync(vm.Path.Path, relationship).ConfigureAwait(false);
                    // Only a Completed return code counts as success. Any other code returns false
                    // without throwing.
                    return result.WmiReturnCode == WmiReturnCode.Completed;
                }
            }
        }

        /// <summary>
        /// To use this method properly, please do the sequence:
        /// primaryVmRep.RemoveReplicationAsync();
        /// replicaVmRep.RemoveReplicationAsync();
        /// primaryVmRep.ExtendReplica();
        /// </summary>
        public async Task ExtendReplica(ManagementScope scope, ManagementPath basePath, ReplicationSettingData data, bool startInitial, string vmPath, DateTime startTime = default(DateTime))
        {
            // Does nothing unless a loader marked this object Available. Primary-only objects and
            // objects that already have an extended replica are skipped silently.
            if (ReplicaExtendedType != ReplicaExtended.Available) return;

            using (var service = new ReplicationService(scope))
            {
                // Targets the suffix-1 settings object, the same suffix the loaders read as the
                // extended replica.
                using (var replicationSettingData = WmiHelper.CreateManagementObject(scope, 
                    CreateHvrManagementPath(basePath, VmId, "Msvm_ReplicationSettingData", 1)))
                {
                    await service.CreateReplicationRelationshipAsync(replicationSettingData, vmPath, data).ConfigureAwait(false);
                    // Initial replication starts only after the relationship exists. startTime is
                    // passed as given, including its default value.
                    if (startInitial) await service.StartReplicationAsync(vmPath, startTime).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// When to use basePath: In case of accross namespaces between host and remote, it is just host name part such as 'root/SoftwareRaid'
        /// </summary>
        public async Task<Tuple<ReplicationStatistics[], CimError[]>> GetStatisticsAsync(ManagementScope scope, ManagementPath basePath, bool forExtended = false)
        {
            // Picks the relationship the same way as RemoveReplicationAsync, with forExtended
            // selecting the extended one.
            using (var service = new ReplicationService(scope))
            {
                using (var vm = VirtCommonHelper.GetVmById(scope, basePath, VmId)) // Not using cached Vm object here because the Vm state may be rapidly changed when collecting statistics of replication.
                using (var relationship =
                    scope.IsVirtualizationV2R2NamespaceScope() ?
                    WmiHelper.CreateManagementObject(
                        scope,
                        ExtendedReplica != null & forExtended == true ? ExtendedReplica.Info.WmiPath : Info.WmiPath) : null)
                {
                    var result = await service.GetReplicationStatisticsAsync(vm.Path.Path, relationship).ConfigureAwait(false);
                    // A failed call gives two empty arrays rather than an exception, so callers
                    // see the same result as when there is no data.
                    if (result.WmiReturnCode != WmiReturnCode.Completed) return new Tuple<ReplicationStatistics[], CimError[]>(new ReplicationStatistics[0], new CimError[0]);

                    // Both out parameters are read as string arrays. If a value is missing or of
                    // another type, the cast yields null.
                    var statistics = result.OutParameters["ReplicationStatistics"].Value as string[];
                    var healthIssues = result.OutParameters["ReplicationHealthIssues"].Value as string[];

                    // Both arrays must be present. If either one is null, both results come back
                    // empty, even when the other held data.
                    if (statistics == null) return new Tuple<ReplicationStatistics[], CimError[]>(new ReplicationStatistics[0], new CimError[0]);
                    if (healthIssues == null) return new Tuple<ReplicationStatistics[], CimError[]>(new ReplicationStatistics[0], new CimError[0]);

                    // Each string array is parsed by its own type's helper, and both arrays are
                    // returned together.
                    return new Tuple<ReplicationStatistics[], CimError[]>(
                        ReplicationStatistics.GetReplicationStatistics(statistics),
                        CimError.GetErrors(healthIssues));
                }
            }
        }

        /// <summary>
        /// When to use basePath: In case of accross namespaces between host and remote, it is just host name part such as 'root/SoftwareRaid'
        /// </summary>
        public Task<InvokeResult> RequestReplicationStateChange(ManagementScope scope, ManagementPath basePath, ReplicationRequestedState state, bool forExtended = false)
        {
            bool replV2R2 = scope.IsVirtualizationV2R2NamespaceScope();
            using (var vm = VirtCommonHelper.GetVmById(scope, basePath, VmId)) // Not using cached Vm object here because the Vm state may be rapidly changed when collecting statistics of replication.
            {
                // The R2 namespace uses the Ex method, and the same name is used both for reading
                // parameters and for the invoke.
                var methodName = replV2R2 ? "RequestReplicationStateChangeEx" : "RequestReplicationStateChange";
                using (var inParams = vm.RetryGetMethodParameters(methodName))
                {
                    // The enum value is written as its ushort number.
                    inParams["RequestedState"] = (ushort)state;
                    // ReplicationRelationship is set only for the extended replica. For the main
                    // relationship the parameter is left unset, and the relationship is passed as
                    // text produced by GetCimText.
                    if (ExtendedReplica != null & forExtended == true)
                    {
                        using (var relationship = WmiHelper.CreateManagementObject(scope, ExtendedReplica.Info.WmiPath))
                        {
                            inParams["ReplicationRelationship"] = relationship.GetCimText();
                        }
                    }

                    // Returns the invoke task without awaiting it.
                    return ManagementServiceBase.InvokeMethodAsync(vm, methodName, inParams);
                }
            }
        }

        public static async Task<VmReplicationInfo> GetVmReplicationDataAsync(
            ManagementScope scope, Guid vmId, ManagementPath basePath, string hostFqdn)
        {
            // Returns null for non-V2 scopes. Callers must also expect null for disabled or
            // unconfigured VMs.
            if (!scope.IsVirtualizationV2NamespaceScope()) return null;
            bool isR2 = scope.IsVirtualizationV2R2NamespaceScope();

            ReplicationInfo info = null;
            ReplicationSettingData settingsExt = null;
            ReplicationInfo infoExt = null;

            // Outside R2, the state is read from the VM object itself and the settings path
            // carries no suffix.
            if (isR2 == false)
            {
                using (var vm = VirtCommonHelper.GetVmById(scope, basePath, vmId)) // Not using cached Vm object here because the Vm state may be rapidly changed when collecting statistics of replication.
                {
                    info = new ReplicationInfo(vm, isR2);
                    if (info.ReplicationState ==
                        Virtualization.Replication.ReplicationState.Disabled) return null;

                    var settings = await Task.Run(() =>
                    {
                        using (var replicationSettingData = WmiHelper.CreateManagementObject(
                                scope, CreateHvrManagementPath(basePath, vmId, "Msvm_ReplicationSettingData")))
                        {
                            return new ReplicationSettingData(replicationSettingData, hostFqdn);
                        }
                    }).ConfigureAwait(false);

                    // No extended replica is ever reported outside R2.
                    return new VmReplicationInfo(info, settings, ReplicaExtended.NotAvailable);
                }
            }
            else
            {
                // The settings are read first and awaited, so an unconfigured VM returns before
                // any relationship query starts.
                var settings = await Task.Run(() =>
                {
                    using (var replicationSettingData = WmiHelper.CreateManagementObject(
                            scope, CreateHvrManagementPath(basePath, vmId, "Msvm_ReplicationSettingData", 0)))
                    {
                        return new ReplicationSettingData(replicationSettingData, hostFqdn);
                    }
                }).ConfigureAwait(false);

                // A NotDefined authentication type is treated as not replicated.
                if (settings.AuthenticationType == ReplicationAuthenticationType.NotDefined) return null;

                // Started without being awaited, so it runs alongside the extended lookups. It
                // writes the captured info variable, which is only safe to read after the await on
                // getInfo.
                var getInfo = Task.Run(() =>
                {
                    using (var relationship = WmiHelper.CreateManagementObject(
                            scope, CreateHvrManagementPath(basePath, vmId, "Msvm_ReplicationRelationship", 0)))
                    {
                        info = new ReplicationInfo(relationship, isR2);
                    }
                });

                // The extended objects are only searched for when the local settings are in
                // Replica mode.
                if (settings.Mode == ReplicationSettingsMode.Replica)
                {
                    var getInfoExt = Task.Run(() =>
                    {
                        // A missing suffix-1 relationship leaves infoExt null instead of throwing.
                        using (var relationshipExt = WmiHelper.GetFirstOrDefaultWmiObject(scope,
                                    "Msvm_ReplicationRelationship",
                                    GetHvrWhereClause(vmId, 1)))
                        {
                            if (relationshipExt != null) infoExt = new ReplicationInfo(relationshipExt, isR2);
                        }
                    });

                    var getSettingsExt = Task.Run(() =>
                    {
                        using (var settingsExtObj = WmiHelper.GetFirstOrDefaultWmiObject(scope,
                                "Msvm_ReplicationSettingData",
                                GetHvrWhereClause(vmId, 1)))
                        {
                            if (settingsExtObj != null) settingsExt = new ReplicationSettingData(settingsExtObj, hostFqdn);
                        }
                    });

                    // Both extended lookups must finish before infoExt and settingsExt are read.
                    await Task.WhenAll(getInfoExt, getSettingsExt).ConfigureAwait(false);
                }

                // Without this await, info could still be null when it is passed to the
                // constructor.
                await getInfo.ConfigureAwait(false);

                // infoExt is only set inside the Replica branch, so this test passes only for a
                // Replica that has a suffix-1 relationship.
                if (settings.Mode != ReplicationSettingsMode.Primary && infoExt != null)
                {
                    // A relationship without settings is reported as having no extended replica. A
                    // NotDefined authentication type gives Available, and anything else chains the
                    // extended data.
                    if (settingsExt == null) return new VmReplicationInfo(info, settings, ReplicaExtended.NotAvailable);
                    if (settingsExt.AuthenticationType == ReplicationAuthenticationType.NotDefined) return new VmReplicationInfo(info, settings, ReplicaExtended.Available);
                    return new VmReplicationInfo(info, settings, new VmReplicationInfo(infoExt, settingsExt, ReplicaExtended.NotAvailable));
                }
                else
                    return new VmReplicationInfo(info, settings, ReplicaExtended.NotAvailable);
            }
        }

        /// <summary>
        /// Return replication-enabled VMs
        /// localHostFqdn : '.' if localhost, or fqdn/ip address if remote
        /// </summary>
        public static async Task<List<VmReplicationInfo>> GetAllVmReplicationDataAsync(ManagementScope scope, string localHostFqdn)
        {
            // Non-V2 scopes get an empty list rather than null.
            var result = new List<VmReplicationInfo>();
            if (!scope.IsVirtualizationV2NamespaceScope()) return result;
            bool isR2 = scope.IsVirtualizationV2R2NamespaceScope();
            // Each list is filled by only one of the two tasks, and both are read only after
            // WhenAll.
            var settings = new List<ReplicationSettingData>();

            var getSettingData = Task.Run(() =>
            {
                using (var objects = WmiHelper.GetWmiObjects(scope, "Msvm_ReplicationSettingData"))
                {
                    foreach (var mo in objects.Cast<ManagementObject>())
                    {
                        using (mo)
                        {
                            // Settings with a NotDefined mode are dropped.
                            var setting = new ReplicationSettingData(mo, localHostFqdn);
                            if (setting.Mode != ReplicationSettingsMode.NotDefined)
                                settings.Add(setting);
                        }
                    }
                }
            });

            var infos = new List<ReplicationInfo>();

            var getInfos = Task.Run(() =>
            {
                // Outside R2, the state comes from VM systems filtered on OnTimeInMilliseconds. On
                // R2 it comes from the relationship objects.
                using (var objects = WmiHelper.GetWmiObjects(scope,
                    isR2 ? "Msvm_ReplicationRelationship" : "Msvm_ComputerSystem",
                    where: isR2 ? null : "OnTimeInMilliseconds != NULL"))
                {
                    foreach (var mo in objects)
                    {
                        using (mo)
                        {
                            var info = new ReplicationInfo(mo, isR2);
                            // Disabled entries are dropped, so the join below only sees active
                            // relationships.
                            if (info.ReplicationState != ReplicationState.Disabled)
                                infos.Add(info);
                        }
                    }
                }
            });

            await Task.WhenAll(getSettingData, getInfos).ConfigureAwait(false);

            if (isR2 == false)  // WS08R2/WS12R1 or earlier
            {
                // Joins each setting to the info whose Id equals the VmId text, ignoring case.
                // Single throws if a setting has no matching info or more than one.
                result.AddRange(settings.Select(setting => new { setting, match = infos.Single(p => p.Id.Equals(setting.VmId.ToString(), StringComparison.OrdinalIgnoreCase)) })
                    .Select(c => new VmReplicationInfo(c.match, c.setting, ReplicaExtended.NotAvailable)));
                return result;
            }
            else // WS12R2 or higher
            {
                var primaryPairs = new Dictionary<ReplicationSettingData, ReplicationInfo>();
                // Primary settings are joined to their info by InstanceId. Single throws if there
                // is no match or a duplicate, and Add throws if the same setting key appears
                // twice.
                foreach (var setting in settings.Where(p => p.IsPrimaryRelationship))
                {
                    var match = infos.Single(p => p.Id.Equals(setting.InstanceId, StringComparison.OrdinalIgnoreCase));
                    primaryPairs.Add(setting, match);
                }
                
                foreach (var primaryPair in primaryPairs)
                {
                    // The extended partner is the non-primary setting with the same VmId.
                    // SingleOrDefault throws if there is more than one.
                    var corresponding = settings.Where(p => !p.IsPrimaryRelationship).SingleOrDefault(p => p.VmId.Equals(primaryPair.Key.VmId));
                    if (corresponding == null) // No extended replica with this vm
                    {
                        result.Add(new VmReplicationInfo(primaryPair.Value, primaryPair.Key, ReplicaExtended.NotAvailable));
                        continue;
                    }

                    if (corresponding.AuthenticationType == ReplicationAuthenticationType.NotDefined) // Has extended replica, but not customized
                    {
                        result.Add(new VmReplicationInfo(primaryPair.Value, primaryPair.Key, ReplicaExtended.Available));
                        continue;
                    }

                    // A customized extended setting is joined to its own relationship info by
                    // InstanceId and chained under the primary.
                    var matchingInfo = infos.Single(p => p.Id.Equals(corresponding.InstanceId, StringComparison.OrdinalIgnoreCase));
                    result.Add(new VmReplicationInfo(primaryPair.Value, primaryPair.Key, 
                        new VmReplicationInfo(matchingInfo, corresponding, ReplicaExtended.NotAvailable)));
                }

                return result;
            }
        }

        /// <summary>
        /// Delegates to VirtCommonHelper.HasReplicaRecoveryPoints with this VmId. No replication
        /// state or mode is checked here.
        /// </summary>
        public bool IsCommitFailoverPossible(ManagementScope scope)
        {
            return VirtCommonHelper.HasReplicaRecoveryPoints(scope, VmId);
        }
    }
}
