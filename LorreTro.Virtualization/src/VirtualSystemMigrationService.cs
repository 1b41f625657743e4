/*
 * Drives the Hyper-V virtual system migration service through WMI: it reads and changes the
 * service's settings, manages its migration network entries, and starts or checks virtual machine
 * migrations. Settings changes share one path: fetch the related
 * Msvm_VirtualSystemMigrationServiceSettingData, set properties on it, and hand its
 * embedded-instance text to ModifyServiceSettings. Network entries are
 * Msvm_VirtualSystemMigrationNetworkSettingData instances, and an existing entry is changed by
 * removing it by path and adding a rebuilt copy, so several network methods are remove-then-add
 * sequences. Service methods are called through RetryGetMethodParameters and InvokeMethodAsync,
 * and success means a return code of Completed.
 */
namespace LorreTro.Virtualization
{
    using LorreTro.Helpers;
    using LorreTro.Virtualization.Exceptions;
    using LorreTro.WMI;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Threading.Tasks;
    using LorreTro.Virtualization.Enums;


    public class VirtualSystemMigrationService : ManagementServiceBase
    {
        /// <summary>
        /// One logger per class, named after the declaring type and found by reflection, so the
        /// line can be copied into other classes unchanged.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// WMI property names used when reading or writing the service, settings and network
        /// instances; several methods below still use the same names as string literals.
        /// </summary>
        internal static class WmiMemberNames
        {
            public const string MigrationServiceListenerIPAddressList = "MigrationServiceListenerIPAddressList";
            public const string MigrationType = "MigrationType";
            public const string MaximumActiveVirtualSystemMigration = "MaximumActiveVirtualSystemMigration";
            public const string MaximumActiveStorageMigration = "MaximumActiveStorageMigration";
            public const string EnableVirtualSystemMigration = "EnableVirtualSystemMigration";
            public const string AuthenticationType = "AuthenticationType";
            public const string InstanceId = "InstanceID";
            public const string Metric = "Metric";
            public const string SubnetNumber = "SubnetNumber";
            public const string PrefixLength = "PrefixLength";
            public const string Tags = "Tags";
            public const string DestinationPlannedVirtualSystemId = "DestinationPlannedVirtualSystemId";
            public const string DestinationIPAddressList = "DestinationIPAddressList";
            public const string EnableCompression = "EnableCompression";
            public const string RetainVhdCopiesOnSource = "RetainVhdCopiesOnSource";
            public const string EnableSmbTransport = "EnableSmbTransport";
        }

        /// <summary>
        /// Names of the WMI methods on Msvm_VirtualSystemMigrationService that this class invokes.
        /// </summary>
        internal static class WmiMethodNames
        {
            public const string MigrateVirtualSystemToHost = "MigrateVirtualSystemToHost";
            public const string MigrateVirtualSystemToSystem = "MigrateVirtualSystemToSystem";
            public const string CheckVirtualSystemIsMigratable = "CheckVirtualSystemIsMigratable";
            public const string AddNetworkSettings = "AddNetworkSettings";
            public const string RemoveNetworkSettings = "RemoveNetworkSettings";
            public const string ModifyServiceSettings = "ModifyServiceSettings";
        }

        /// <summary>
        /// Input parameter names of those WMI methods; each must match the method's parameter name
        /// exactly, or the assignment into the in-parameters object fails.
        /// </summary>
        internal static class WmiParameterNames
        {
            public const string ComputerSystem = "ComputerSystem";
            public const string DestinationHost = "DestinationHost";
            public const string DestinationSystem = "DestinationSystem";
            public const string MigrationSettingData = "MigrationSettingData";
            public const string NewSystemSettingData = "NewSystemSettingData";
            public const string NewResourceSettingData = "NewResourceSettingData";
            public const string NetworkSettings = "NetworkSettings";
            public const string ServiceSettingData = "ServiceSettingData";
        }

        /// <summary>
        /// Resolves the single Msvm_VirtualSystemMigrationService object in the given scope and
        /// hands it to the base class, which exposes it as ManagementServiceInstance for every call
        /// below.
        /// </summary>
        public VirtualSystemMigrationService(ManagementScope scope)
            : base(VirtCommonHelper.GetServiceObject(scope, "Msvm_VirtualSystemMigrationService"))
        {
        }

        /// <summary>
        /// Follows the Msvm_ElementSettingData association from the service to its settings object,
        /// retrying on failure. Each call returns a fresh instance, so changes made to it take
        /// effect only once it is passed to ModifyServiceSettingsAsync.
        /// </summary>
        internal ManagementObject GetMigrationServiceSettingData()
        {
            return ManagementServiceInstance.RetryGetFirstRelated("Msvm_VirtualSystemMigrationServiceSettingData", "Msvm_ElementSettingData");
        }

        /// <summary>
        /// Sends the whole settings object, as embedded-instance text, to ModifyServiceSettings and
        /// returns true only for Completed. The text is read before the first await, so callers may
        /// dispose the object as soon as the task is returned, as SetKerberosAuthentication does.
        /// </summary>
        internal async Task<bool> ModifyServiceSettingsAsync(ManagementObject migrationServiceSettingData)
        {
            //MigrationService.Msvm_VirtualSystemMigrationService.ModifyServiceSettings
            //displayname:Modify virtual system migration service settings
            //https://msdn.microsoft.com/en-us/library/hh850096(v=vs.85).aspx
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(WmiMethodNames.ModifyServiceSettings))
            {
                // The parameter takes the serialized embedded instance, not an object path, so
                // unsaved local changes to the settings object are what the service receives.
                inParams[WmiParameterNames.ServiceSettingData] = migrationServiceSettingData.GetCimText();

                var result = await InvokeMethodAsync(WmiMethodNames.ModifyServiceSettings, inParams).ConfigureAwait(false);
                // Any other return code, including one that is not Completed yet, yields false
                // instead of an exception.
                return (result.WmiReturnCode == WmiReturnCode.Completed);
            }
        }

        /// <summary>
        /// Adds one migration network by sending its embedded-instance text. The instance may be a
        /// fresh local one with no path, such as one made by
        /// CreateVirtualSystemMigrationNetworkSettingDataInstance.
        /// </summary>
        public async Task<bool> AddNetworkSettingsAsync(ManagementObject migrationNetworkSettingData)
        {
            //Msvm_VirtualSystemMigrationService.AddNetworkSettings
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(WmiMethodNames.AddNetworkSettings))
            {
                // NetworkSettings is an array parameter, so a single network is wrapped in a
                // one-element array.
                inParams[WmiParameterNames.NetworkSettings] = new[] {migrationNetworkSettingData.GetCimText()};
                var result = await InvokeMethodAsync(WmiMethodNames.AddNetworkSettings, inParams).ConfigureAwait(false);
                return (result.WmiReturnCode == WmiReturnCode.Completed);
            }
        }

        public async Task<bool> RemoveNetworkSettingsAsync(ManagementObject migrationNetworkSettingData)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(WmiMethodNames.RemoveNetworkSettings))
            {
                // Removal is by object path, while adding uses embedded instance text. The object
                // must therefore be an existing server-side instance that has a path; the service
                // takes an array of paths, even for a single network.
                inParams[WmiParameterNames.NetworkSettings] = new[] {migrationNetworkSettingData.Path.Path};
                var result = await InvokeMethodAsync(WmiMethodNames.RemoveNetworkSettings, inParams).ConfigureAwait(false);
                return (result.WmiReturnCode == WmiReturnCode.Completed);
            }
        }

        /// <summary>
        /// Queries every network entry that matches the WQL condition and wraps each one in a
        /// MigrationNetwork. Each raw WMI object is disposed as soon as its wrapper has been
        /// constructed. An empty result gives an empty list, never null.
        /// </summary>
        internal List<MigrationNetwork> GetMigrationNetworks(string condition)
        {
            var objects = new List<MigrationNetwork>();
            using (ManagementObjectCollection migrationNetworks = WmiHelper.GetWmiObjects(Scope, "Msvm_VirtualSystemMigrationNetworkSettingData", condition))
            {
                foreach (ManagementBaseObject mbo in migrationNetworks)
                {
                    using (mbo)
                    {
                        objects.Add(new MigrationNetwork(mbo));
                    }
                }
            }

            return objects;
        }

        /// <summary>
        /// Builds an unsaved local network entry with subnet, prefix length and tags set; Metric is
        /// left for the caller to set. Nothing is sent to the service until the instance is passed
        /// to AddNetworkSettingsAsync.
        /// </summary>
        internal static ManagementObject CreateVirtualSystemMigrationNetworkSettingDataInstance(ManagementScope scope, string subnetNumber, byte prefixLength, string[] tags)
        {
            var network = WmiHelper.CreateClassInstance(scope, "Msvm_VirtualSystemMigrationNetworkSettingData");
            network.SetPropertyValue("SubnetNumber", subnetNumber);
            network.SetPropertyValue("PrefixLength", prefixLength);
            network.SetPropertyValue("Tags", tags);
            // The caller owns the returned instance and should dispose it.
            return network;
        }

        /// <summary>
        /// Attaches a tag to the migration network for a subnet. The service's entries are filtered
        /// with NetworkAddress.IsMatch against the subnet. With no match, a new entry is added
        /// carrying only this tag. With matches, each matched entry is removed and re-added with
        /// the tag appended, keeping one entry per subnet. A priority is written to Metric only
        /// when isPrioritySpecified is true; otherwise the service's default applies.
        /// </summary>
        internal async Task AddNetworkAsync(NetworkAddress subnet, bool isPrioritySpecified = false, uint priority = 0)
        {
            ManagementObject migrationServiceSettingData = GetMigrationServiceSettingData();
            using (var migrationNetworkSettingData = GetMigrationNetworkSettingData(migrationServiceSettingData, new List<NetworkAddress>() { subnet }))
            {
                // Null and empty are treated alike: no existing entry for this subnet, so a brand
                // new one is created.
                if ((migrationNetworkSettingData == null) || (migrationNetworkSettingData.Count == 0))
                {
                    var network = CreateVirtualSystemMigrationNetworkSettingDataInstance(Scope, subnet.Address, subnet.PrefixLength, new[] { subnet.Tag });
                    if (isPrioritySpecified)
                        network["Metric"] = priority;
                    await AddNetworkSettingsAsync(network).ConfigureAwait(false);

                    return;
                }

                // Each matching entry is handled on its own; when several entries match, every one
                // is rebuilt with the new tag.
                foreach (var networkSettingData in migrationNetworkSettingData)
                {
                    var tags = (string[])networkSettingData.GetPropertyValue("Tags");
                    var list = new List<string>(tags);
                    // A repeated tag stops the whole call with an exception before anything is
                    // removed, but entries handled earlier in this loop stay changed.
                    if (list.Contains(subnet.Tag))
                    {
                        var message = string.Format(CultureInfo.InvariantCulture, "Subnet {0} already exists", subnet.AddressWithPrefix);
                        throw new InvalidOperationException(message);
                    }

                    // The old entry goes by path first, then the rebuilt copy with the extra tag
                    // is added; the boolean results of both calls are not checked.
                    await RemoveNetworkSettingsAsync(networkSettingData).ConfigureAwait(false);

                    list.Add(subnet.Tag);

                    using (var network = CreateVirtualSystemMigrationNetworkSettingDataInstance(Scope, subnet.Address, subnet.PrefixLength, list.ToArray()))
                    {
                        if (isPrioritySpecified)
                            network["Metric"] = priority;
                        await AddNetworkSettingsAsync(network).ConfigureAwait(false);                        
                    }
                    
                }
            }
        }

        internal async Task AddAnyNetworkAsync()
        {
            try
            {
                var subnet = new NetworkAddress("0.0.0.0/0", MigrationSettings.AnyIpTag);
                await AddNetworkAsync(subnet).ConfigureAwait(false);
                subnet = new NetworkAddress("::0/0", MigrationSettings.SpecificIpTag);
                await AddNetworkAsync(subnet).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Detaches the subnet's tag from every entry matching the subnet. Each matched entry is
        /// removed and, if other tags remain, re-added with those tags and its old Metric. For
        /// example, tags {A, B} with A removed leave an entry tagged {B}; tags {A} alone leave no
        /// entry. With no matching entry an InvalidOperationException is thrown.
        /// </summary>
        internal async Task RemoveNetworkAsync(NetworkAddress subnet)
        {
            ManagementObject migrationServiceSettingData = GetMigrationServiceSettingData();

            using (var migrationNetworkSettingData = GetMigrationNetworkSettingData(migrationServiceSettingData, new List<NetworkAddress>() {subnet}))
            {
                if ((migrationNetworkSettingData != null) && (!(migrationNetworkSettingData.Count < 1)))
                {
                    foreach (var networkSettingData in migrationNetworkSettingData)
                    {
                        // pega to tag atual
                        var tags = (string[])networkSettingData["Tags"];
                        // The tag list is copied before the entry is removed, because the entry's
                        // data is needed to rebuild it afterwards.
                        var list = new List<string>(tags);

                        // pega a prioridade atual
                        var priority = (uint)networkSettingData["Metric"];

                        await RemoveNetworkSettingsAsync(networkSettingData).ConfigureAwait(false);

                        // List.Remove drops only the first copy of the tag and does nothing if the
                        // tag is absent, in which case the entry is re-added with the same tags.
                        list.Remove(subnet.Tag);

                        // When the last tag is gone, nothing is re-added, so the removal above
                        // deletes the entry for good.
                        if (list.Count > 0)
                        {
                            var network = CreateVirtualSystemMigrationNetworkSettingDataInstance(Scope, subnet.Address, subnet.PrefixLength, list.ToArray());
                            network["Metric"] = priority;
                            await AddNetworkSettingsAsync(network).ConfigureAwait(false);
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Subnet {0} does not exist", subnet.AddressWithPrefix));
                }
            }
        }

        /// <summary>
        /// Removes several network entries in one call; the array holds the strings that go into
        /// the NetworkSettings parameter, which RewriteIpListAsync fills from
        /// MigrationNetwork.ManagementObjectString.
        /// </summary>
        internal async Task<bool> RemoveNetworksAsync(string[] linksToNetworks)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(WmiMethodNames.RemoveNetworkSettings))
            {
                inParams[WmiParameterNames.NetworkSettings] = linksToNetworks;
                var result = await InvokeMethodAsync(WmiMethodNames.RemoveNetworkSettings, inParams).ConfigureAwait(false);
                return (result.WmiReturnCode == WmiReturnCode.Completed);
            }
        }

        internal async Task<bool> IpListSwitchAsync(bool toIpList)
        {
            const int MaximumPriority = 5000;

            EnumerationOptions options = WmiHelper.DefaultEnumerationOptions;
            options.Rewindable = true;

            var networks = GetMigrationNetworks("PrefixLength = 0 AND (SubnetNumber = '0.0.0.0' OR SubnetNumber = '::')");
            // Already in the requested state: wildcard entries exist and "any" is wanted, or none
            // exist and a list is wanted, so no WMI call is made.
            if (((networks.Count != 0) && !toIpList) || ((networks.Count == 0) && toIpList))
            {
                return true;
            }

            // The same NetworkSettings parameter serves both directions; only the method name
            // differs.
            var methodName = (toIpList ? WmiMethodNames.RemoveNetworkSettings : WmiMethodNames.AddNetworkSettings);

            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                string[] text;
                if (toIpList)
                {
                    var networkSettingData = new List<string>();
                    foreach (MigrationNetwork network in networks)
                    {
                        // Cluster-managed wildcard entries are left in place; if every one is
                        // cluster-managed, an empty array is sent.
                        if (!network.IsClusterManaged)
                            networkSettingData.Add(network.ManagementObjectString);
                    }

                    text = networkSettingData.ToArray();
                }
                else
                {
                    // setting any networks
                    using (var networkInstanceIp4 = WmiHelper.CreateClassInstance(Scope, "Msvm_VirtualSystemMigrationNetworkSettingData"))
                    {
                        // Wildcard entries get the fixed metric 5000 from MaximumPriority.
                        networkInstanceIp4["Metric"] = MaximumPriority;
                        networkInstanceIp4["PrefixLength"] = (byte)0;
                        networkInstanceIp4["Tags"] = new[] {MigrationSettings.AnyIpTag};
                        // Cloned after the shared properties are set, so both entries carry the
                        // same Metric, PrefixLength and Tags and differ only in SubnetNumber.
                        using (var networkInstanceIp6 = (ManagementObject)networkInstanceIp4.Clone())
                        {
                            networkInstanceIp4["SubnetNumber"] = "0.0.0.0";
                            networkInstanceIp6["SubnetNumber"] = "::";

                            text = new[]
                            {
                                networkInstanceIp4.GetWmiText(),
                                networkInstanceIp6.GetWmiText()
                            };
                        }
                    }
                }

                inParams[WmiParameterNames.NetworkSettings] = text;
                var result = await InvokeMethodAsync(methodName, inParams).ConfigureAwait(false);
                return (result.WmiReturnCode == WmiReturnCode.Completed);
            }
        }
        
        /// <summary>
        /// Sets AuthenticationType to 1 and saves the settings. The settings object is disposed
        /// when the task is returned, which works because ModifyServiceSettingsAsync serializes it
        /// before its first await.
        /// </summary>
        public Task<bool> SetKerberosAuthentication()
        {
            using (var msss = GetMigrationServiceSettingData())
            {
                // See http://msdn.microsoft.com/en-us/library/hh834519(v=VS.85).aspx
                msss["AuthenticationType"] = 1u;
                return ModifyServiceSettingsAsync(msss);
            }
        }

        /// <summary>
        /// Writes the migration limits, authentication and transport options in one
        /// ModifyServiceSettings call. Only MaximumActiveStorageMigration is written
        /// unconditionally; the rest are written only when a migration settings object of type
        /// VirtualSystem exists on this host.
        /// </summary>
        internal Task<bool> ModifySettingsAsync(
            bool enableMigrations,
            uint maxLive,
            uint maxStorage,
            MigrationAuthenticationType authentication,
            MigrationPerformanceOptions options)
        {
            bool higher2012;
            // Used purely as a feature probe: the object is disposed at once and only its presence
            // is kept.
            using (var virtualSystemMigrationSettingData = GetMigrationSettingData(VmMigrationType.VirtualSystem))
                higher2012 = (virtualSystemMigrationSettingData != null);

            using (var msss = GetMigrationServiceSettingData())
            {
                // available in 2008 and 2012
                msss["MaximumActiveStorageMigration"] = maxStorage;

                // available only in 2012
                if (higher2012)
                {
                    msss["EnableVirtualSystemMigration"] = enableMigrations;
                    msss["MaximumActiveVirtualSystemMigration"] = maxLive;

                    // Unknown keeps the authentication type the service already has.
                    if (authentication != MigrationAuthenticationType.Unknown)
                        msss["AuthenticationType"] = (uint)authentication;

                    // Compression and SMB transport are set only when the settings class has these
                    // properties. Both are reset to false first, so any option other than Smb or
                    // Compression leaves both off, and the two are never turned on together.
                    if (msss.ContainProperty("EnableCompression"))
                    {
                        msss["EnableCompression"] = false;
                        msss["EnableSmbTransport"] = false;
                        switch (options)
                        {
                            case MigrationPerformanceOptions.Smb:
                                msss["EnableSmbTransport"] = true;
                                break;
                            case MigrationPerformanceOptions.Compression:
                                msss["EnableCompression"] = true;
                                break;
                        }
                    }
                }

                return ModifyServiceSettingsAsync(msss);
            }
        }

        /// <summary>
        /// Replaces the specific-network list with the given networks. First every non-wildcard
        /// entry that is not cluster-managed is removed in one call; if that fails, false is
        /// returned and nothing is added. Cluster-managed networks in the input only have their
        /// Metric updated in place; all others are rebuilt with SpecificIpTag and added in one
        /// batch.
        /// </summary>
        internal async Task<bool> RewriteIpListAsync(List<MigrationNetwork> networks)
        {
            // This condition is the exact complement of the wildcard filter in IpListSwitchAsync,
            // so wildcard entries are never touched here.
            var migrationNetworks = GetMigrationNetworks("PrefixLength != 0 OR (SubnetNumber != '0.0.0.0' AND SubnetNumber != '::')");
            var networkSettingData = new List<string>();
            foreach (var network in migrationNetworks)
            {
                if (!network.IsClusterManaged)
                    networkSettingData.Add(network.ManagementObjectString);
            }

            if (!await RemoveNetworksAsync(networkSettingData.ToArray()).ConfigureAwait(false))
            {
                return false;
            }

            networkSettingData.Clear();

            for (int i = 0; i < networks.Count; ++i)
            {
                var migrattionNetwork = networks[i];
                // Cluster-managed entries are not removed and re-added; the existing instance is
                // found by InstanceID and saved with a new Metric. If no such instance exists, the
                // network is skipped silently.
                if (migrattionNetwork.IsClusterManaged)
                {
                    // we are updating existing entry here
                    using (var newInstance = WmiHelper.GetFirstOrDefaultWmiObject(Scope, "Msvm_VirtualSystemMigrationNetworkSettingData", string.Format(CultureInfo.InvariantCulture, "{0}='{1}\\{2}'", WmiMemberNames.InstanceId, "Microsoft:MigrationNetwork\\", migrattionNetwork.ToString())))
                    {
                        if (newInstance != null)
                        {
                            newInstance["Metric"] = migrattionNetwork.Metric;
                            newInstance.RetryPut();
                        }
                    }

                    continue;
                }

                // Local unsaved instance used only to produce text for the batch add below.
                using (var newInstance = WmiHelper.CreateClassInstance(Scope, "Msvm_VirtualSystemMigrationNetworkSettingData"))
                {
                    newInstance["Metric"] = migrattionNetwork.Metric;

                    newInstance["PrefixLength"] = migrattionNetwork.PrefixLength;
                    newInstance["SubnetNumber"] = migrattionNetwork.SubnetNumber;
                    newInstance["Tags"] = new[] {MigrationSettings.SpecificIpTag};
                    networkSettingData.Add(newInstance.GetWmiText());
                }
            }

            // The result of the whole rewrite is the result of this single add call; Metric
            // updates written with RetryPut above are not reflected in it.
            return await AddNetworksAsync(networkSettingData.ToArray()).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds several networks in one call; each string must be embedded-instance text, as built
        /// in RewriteIpListAsync.
        /// </summary>
        internal async Task<bool> AddNetworksAsync(string[] embeddedNetworks)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(WmiMethodNames.AddNetworkSettings))
            {
                inParams[WmiParameterNames.NetworkSettings] = embeddedNetworks;
                var result = await InvokeMethodAsync(WmiMethodNames.AddNetworkSettings, inParams).ConfigureAwait(false);
                return (result.WmiReturnCode == WmiReturnCode.Completed);
            }
        }

        /// <summary>
        /// Removes the IPv4 and IPv6 wildcard subnets' tags, in that order. Any exception,
        /// including "does not exist" from RemoveNetworkAsync, is caught and discarded, so the IPv6
        /// step is skipped whenever the IPv4 step throws.
        /// </summary>
        internal async Task RemoveAnyNetworkAsync()
        {
            try
            {
                var subnet = new NetworkAddress("0.0.0.0/0", MigrationSettings.AnyIpTag);
                await RemoveNetworkAsync(subnet).ConfigureAwait(false);
                subnet = new NetworkAddress("::0/0", MigrationSettings.SpecificIpTag);
                await RemoveNetworkAsync(subnet).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps a migration type to the operation value used elsewhere. VirtualSystemAndStorage
        /// maps to the same MigrateVirtualSystem value as VirtualSystem; any value outside the four
        /// cases throws VirtualizationInvalidArgumentException.
        /// </summary>
        internal static VirtualizationOperation MigrationTypeToMigrationOperation(VmMigrationType migrationType)
        {
            // Storage / Live // PlannedVirtualMachine / StorageAndLive
            VirtualizationOperation operation;
            switch (migrationType)
            {
                case VmMigrationType.VirtualSystem:
                    operation = VirtualizationOperation.MigrateVirtualSystem;
                    break;
                case VmMigrationType.Storage:
                    operation = VirtualizationOperation.MigrateStorage;
                    break;
                case VmMigrationType.PlannedVirtualSystem:
                    operation = VirtualizationOperation.MigratePlannedVirtualSystem;
                    break;
                case VmMigrationType.VirtualSystemAndStorage:
                    operation = VirtualizationOperation.MigrateVirtualSystem;
                    break;
                default:
                    throw new VirtualizationInvalidArgumentException();
            }

            return operation;
        }

        // ReturnValue Msvm_VirtualSystemMigrationService.MigrateVirtualSystemToHost(
        // {<Required>         [string]              ComputerSystem,     //   path to VM or Planned VM,
        // {<Required>         [string]              DestinationHost,    //   path to destination host
        // {<Required>         [string              MigrationSettingData,//   embedded instance or NULL 
        // {<Required - NULL>  [string]              NewSystemSettingData,//   path to an embedded instance or null 
        // {<Required - NULL>  [string],[..]         NewResourceSettingData};//   path to an embedded instance or null 

        public async Task<InvokeResult> MigrateVirtualSystemToHostAsync(
            string vmManagementObjectPath,
            string destinationHost,
            ManagementObject migrationSettingData,
            ManagementObject vssd,
            string[] rasds,
            IProgress<int> progress = null,
            System.Threading.CancellationToken ct = default(System.Threading.CancellationToken))
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(WmiMethodNames.MigrateVirtualSystemToHost))
            {
                inParams[WmiParameterNames.ComputerSystem] = vmManagementObjectPath;
                Log.DebugFormat("Migrate virtual system: '{0}'", vmManagementObjectPath);

                inParams[WmiParameterNames.DestinationHost] = destinationHost;
                Log.DebugFormat("Migrate virtual system to destination host: '{0}'", destinationHost);
                
                inParams[WmiParameterNames.MigrationSettingData] = migrationSettingData.GetCimText();
                if (vssd != null)
                {
                    // The embedded text is logged and then serialized a second time for the
                    // parameter; both calls read the same object.
                    Log.DebugFormat("{0}{1}{2}", WmiParameterNames.NewSystemSettingData, Environment.NewLine, vssd.GetCimText());
                    inParams[WmiParameterNames.NewSystemSettingData] = vssd.GetCimText();
                }

                if (rasds != null)
                {
                    Log.DebugFormat("{0}{1}{2}", WmiParameterNames.NewResourceSettingData, Environment.NewLine, string.Join(Environment.NewLine, rasds));
                    inParams[WmiParameterNames.NewResourceSettingData] = rasds;
                }

                var result = await InvokeMethodAsync(WmiMethodNames.MigrateVirtualSystemToHost, inParams, progress, ct).ConfigureAwait(false);
                if (result.WmiReturnCode != WmiReturnCode.Completed)
                {
                    throw new InvokeMethodException(WmiMethodNames.MigrateVirtualSystemToHost, Scope, result.WmiReturnCode);
                }

                return result;
            }
        }

        // ReturnValue Msvm_VirtualSystemMigrationService.MigrateVirtualSystemToSystem( 
        //   [string]              ComputerSystem,            //   path to VM or Planned VM,
        //   [string]              DestinationSystem,         //   path to source or destination VM 
        //   [string]              MigrationSettingData,      //   embedded instance 
        //   [string}              NewSystemSettingData,      //   path to an embedded instance or NULL 
        //   [string]              NewResourceSettingData[]); //   path to an embedded instance or NULL 

        public async Task<InvokeResult> MigrateVirtualSystemToSystemAsync(
            string vmManagementObjectPath,
            ManagementScope destinationScope,
            ManagementObject migrationSettingData,
            ManagementObject vssd,
            string[] rasds,
            IProgress<int> progress = null,
            System.Threading.CancellationToken ct = default(System.Threading.CancellationToken))
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(WmiMethodNames.MigrateVirtualSystemToSystem))
            {
                inParams[WmiParameterNames.ComputerSystem] = vmManagementObjectPath;

                inParams[WmiParameterNames.DestinationSystem] = ((destinationScope != null) ? VirtCommonHelper.GetHostComputerSystem(destinationScope).Path.Path : null);
                inParams[WmiParameterNames.MigrationSettingData] = migrationSettingData.GetCimText();

                if (vssd != null)
                {
                    Log.DebugFormat("{0}{1}{2}", WmiParameterNames.NewSystemSettingData, Environment.NewLine, vssd.GetCimText());
                    inParams[WmiParameterNames.NewSystemSettingData] = vssd.GetCimText();
                }

                if (rasds != null)
                {
                    Log.DebugFormat("{0}{1}{2}", WmiParameterNames.NewResourceSettingData, Environment.NewLine, string.Join(Environment.NewLine, rasds));
                    inParams[WmiParameterNames.NewResourceSettingData] = rasds;
                }

                var result = await InvokeMethodAsync(WmiMethodNames.MigrateVirtualSystemToSystem, inParams, progress, ct).ConfigureAwait(false);
                if (result.WmiReturnCode != WmiReturnCode.Completed)
                {
                    throw new InvokeMethodException(WmiMethodNames.MigrateVirtualSystemToSystem, Scope, result.WmiReturnCode);
                }

                return result;
            }
        }

        // ReturnValue Msvm_VirtualSystemMigrationService.CheckVirtualSystemIsMigratable( 
        //   [string]    ComputerSystem,
        //   [string]    DestinationHost,
        //   [string]    MigrationSettingData,
        //   [string]    NewSystemSettingData,
        //   [string]    NewResourceSettingData[]); 

        public async Task<InvokeResult> CheckVirtualSystemIsMigratableAsync(
            string vmManagementObjectPath,
            string destinationHost,
            ManagementObject migrationSettingData,
            ManagementObject vssd,
            string[] rasds,
            IProgress<int> progress = null,
            System.Threading.CancellationToken ct = default(System.Threading.CancellationToken))
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(WmiMethodNames.CheckVirtualSystemIsMigratable))
            {
                inParams[WmiParameterNames.ComputerSystem] = vmManagementObjectPath;
                inParams[WmiParameterNames.DestinationHost] = destinationHost;
                inParams[WmiParameterNames.MigrationSettingData] = migrationSettingData.GetCimText();
                if (vssd != null)
                    inParams[WmiParameterNames.NewSystemSettingData] = vssd.GetCimText();

                inParams[WmiParameterNames.NewResourceSettingData] = rasds;

                var result = await InvokeMethodAsync(WmiMethodNames.CheckVirtualSystemIsMigratable, inParams, progress, ct).ConfigureAwait(false);
                if (result.WmiReturnCode != WmiReturnCode.Completed)
                {
                    throw new InvokeMethodException(WmiMethodNames.CheckVirtualSystemIsMigratable, Scope, result.WmiReturnCode);
                }

                return result;
            }
        }

        /// <summary>
        /// Each read refreshes the service object first, so the listener address list reflects the
        /// service's current state instead of the copy loaded at construction.
        /// </summary>
        internal string[] MigrationServiceListenerIpAddressList
        {
            get
            {
                ManagementServiceInstance.RetryGet();

                return (string[])ManagementServiceInstance[WmiMemberNames.MigrationServiceListenerIPAddressList];
            }
        }

        /// <summary>
        /// Walks from the service to its migration capabilities and then to their settings objects,
        /// returning a clone of the first whose MigrationType equals the requested type, or null if
        /// none does. A clone is returned because every enumerated object is disposed by its using
        /// block, including the one matched; the caller owns and must dispose the clone.
        /// </summary>
        internal ManagementObject GetMigrationSettingData(VmMigrationType type)
        {
            using (ManagementObjectCollection capabilities = ManagementServiceInstance.RetryGetRelated("Msvm_VirtualSystemMigrationCapabilities", "Msvm_ElementCapabilities"))
            {
                foreach (ManagementObject capability in capabilities)
                {
                    using (capability)
                    {
                        using (ManagementObjectCollection migrationSettings = capability.RetryGetRelated("Msvm_VirtualSystemMigrationSettingData", "Msvm_SettingsDefineCapabilities"))
                        {
                            foreach (ManagementObject migrationSetting in migrationSettings)
                            {
                                using (migrationSetting)
                                {
                                    // MigrationType is stored as a 16-bit unsigned value, so it is
                                    // unboxed as ushort before the cast to the enum; a direct cast
                                    // from object would throw.
                                    var migrationType = (VmMigrationType)(ushort)migrationSetting.GetPropertyValue(WmiMemberNames.MigrationType);
                                    if (type == migrationType)
                                        return (ManagementObject)migrationSetting.Clone();
                                }
                            }
                        }
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Collects the network entries attached to a service settings object. A null filter list
        /// returns every entry. Otherwise an entry is added once for each filter it matches, so an
        /// entry matching two filters appears twice. The returned AutoCollection holds the objects,
        /// and callers dispose it with a using block.
        /// </summary>
        internal static AutoCollection<ManagementObject, List<ManagementObject>> GetMigrationNetworkSettingData(
            ManagementObject migrationServiceSettingData,
            List<NetworkAddress> subnetFilters)
        {
            var subnets = new List<ManagementObject>();
            using (ManagementObjectCollection migrationNetworkSettingDatas = migrationServiceSettingData.RetryGetRelated("Msvm_VirtualSystemMigrationNetworkSettingData", "Msvm_VirtualSystemMigrationServiceSettingDataComponent"))
            {
                if (migrationNetworkSettingDatas != null)
                {
                    foreach (ManagementObject networkSettingData in migrationNetworkSettingDatas)
                    {
                        if (subnetFilters != null)
                        {
                            var subnet = (string)networkSettingData["SubnetNumber"];
                            // PrefixLength is unboxed as byte, matching how the entries are
                            // written in CreateVirtualSystemMigrationNetworkSettingDataInstance.
                            var prefixLength = (byte)networkSettingData["PrefixLength"];

                            var subnetA = new NetworkAddress(subnet, prefixLength);

                            subnets.AddRange(from subnetFilter in subnetFilters
                                             where subnetA.IsMatch(subnetFilter)
                                             select networkSettingData);
                        }
                        else
                            subnets.Add(networkSettingData);
                    }
                }
            }

            return new AutoCollection<ManagementObject, List<ManagementObject>>(subnets);
        }

        /// <summary>
        /// Sets the maximum number of concurrent live migrations; the boolean result of the save is
        /// not passed to the caller.
        /// </summary>
        internal async Task SetMaximumVmMigrationAsync(uint max)
        {
            ManagementObject migrationServiceSettingData = GetMigrationServiceSettingData();
            migrationServiceSettingData["MaximumActiveVirtualSystemMigration"] = max;
            await ModifyServiceSettingsAsync(migrationServiceSettingData).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the maximum number of concurrent storage migrations; as with the method above, the
        /// save result is not returned.
        /// </summary>
        internal async Task SetMaximumStorageMigration(uint max)
        {
            ManagementObject migrationServiceSettingData = GetMigrationServiceSettingData();
            migrationServiceSettingData["MaximumActiveStorageMigration"] = max;
            await ModifyServiceSettingsAsync(migrationServiceSettingData).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the enum's numeric value as AuthenticationType and saves it without checking the
        /// result.
        /// </summary>
        internal async Task SetAuthenticationType(MigrationAuthenticationType authenticationType)
        {
            ManagementObject migrationServiceSettingData = GetMigrationServiceSettingData();
            migrationServiceSettingData["AuthenticationType"] = (uint)authenticationType;
            await ModifyServiceSettingsAsync(migrationServiceSettingData).ConfigureAwait(false);
        }

        /// <summary>
        /// Splits "address/prefix" into its parts and checks it. Without a slash the prefix is the
        /// full width: 32 for IPv4, 128 for IPv6. Parse failures throw FormatException, and a
        /// prefix over 255 throws OverflowException from byte.Parse. A prefix over 128, or over 32
        /// for IPv4, throws FormatException. Finally the address must have no set bits beyond the
        /// prefix.
        /// </summary>
        internal static void ParseSubnetString(string subnetAddress, out string address, out byte prefixLength)
        {
            subnetAddress = subnetAddress.Trim();

            var slash = subnetAddress.IndexOf('/');
            if (slash >= 0)
            {
                var prefix = subnetAddress.Substring(slash + 1);
                address = subnetAddress.Substring(0, slash);
                // The culture matters only for parsing the number; digit strings such as "24"
                // parse the same under any culture.
                prefixLength = byte.Parse(prefix, CultureInfo.CurrentCulture);

                var ip = IPAddress.Parse(address);
                if ((prefixLength > 128) || ((prefixLength > 32) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork))
                {
                    throw new FormatException();
                }
            }
            else
            {
                address = subnetAddress;

                var ip = IPAddress.Parse(address);
                prefixLength = (byte)((ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) ? 32 : 128);
            }

            var ipBytes = IPAddress.Parse(address).GetAddressBytes();
            var trailingZeros = 0;

            var done = false;
            var index = ipBytes.Length - 1;
            while (!done && (index >= 0))
            {
                var b = ipBytes[index];
                if (b == 0)
                {
                    trailingZeros += 8;
                }
                else
                {
                    // The loop ends because b is nonzero here, so halving eventually reaches an
                    // odd value.
                    while ((b % 2) == 0)
                    {
                        b /= 2;
                        trailingZeros++;
                    }

                    done = true;
                }
                index--;
            }

            if (prefixLength < ((ipBytes.Length * 8) - trailingZeros))
            {
                throw new FormatException();
            }
        }
    }
}
