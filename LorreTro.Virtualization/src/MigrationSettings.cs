using System.Collections.Generic;
using System.Management;
using System.Threading.Tasks;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// The host's live migration settings (Msvm_VirtualSystemMigrationServiceSettingData and the
    /// migration networks), read on construction and written back by CommitChangesAsync.
    /// </summary>
    public class MigrationSettings
    {
        /// <summary>
        /// Tag of the entries that let migrations use any network, and of those the user lists.
        /// </summary>
        public const string AnyIpTag = "Microsoft:UserManagedAllNetworks";
        public const string SpecificIpTag = "Microsoft:UserManaged";

        private const string AnyNetworkCondition = "PrefixLength = 0 AND (SubnetNumber = '0.0.0.0' OR SubnetNumber = '::')";
        private const string SpecificNetworksCondition = "PrefixLength != 0 OR (SubnetNumber != '0.0.0.0' AND SubnetNumber != '::')";

        private readonly ManagementScope _scope;

        public MigrationSettings(ManagementScope scope)
        {
            _scope = scope;
            using (var service = new VirtualSystemMigrationService(scope))
            using (var settings = service.GetMigrationServiceSettingData())
            {
                MigrationEnabled = settings.TryGetPropertyValue<bool>(VirtualSystemMigrationService.WmiMemberNames.EnableVirtualSystemMigration);
                MaxMigrations = settings.TryGetPropertyValue<uint>(VirtualSystemMigrationService.WmiMemberNames.MaximumActiveVirtualSystemMigration);
                MaxStorageMigrations = settings.TryGetPropertyValue<uint>(VirtualSystemMigrationService.WmiMemberNames.MaximumActiveStorageMigration);
                AuthenticationType = (MigrationAuthenticationType)settings.TryGetPropertyValue<uint>(VirtualSystemMigrationService.WmiMemberNames.AuthenticationType);
                Options = settings.TryGetPropertyValue<bool>(VirtualSystemMigrationService.WmiMemberNames.EnableSmbTransport)
                    ? MigrationPerformanceOptions.Smb
                    : settings.TryGetPropertyValue<bool>(VirtualSystemMigrationService.WmiMemberNames.EnableCompression)
                        ? MigrationPerformanceOptions.Compression
                        : MigrationPerformanceOptions.TcpIp;
                UseAnyIp = service.GetMigrationNetworks(AnyNetworkCondition).Count > 0;
                IpList = service.GetMigrationNetworks(SpecificNetworksCondition);
            }
        }

        public bool MigrationEnabled { get; set; }

        public MigrationAuthenticationType AuthenticationType { get; set; }

        public uint MaxMigrations { get; set; }

        public uint MaxStorageMigrations { get; set; }

        public MigrationPerformanceOptions Options { get; set; }

        /// <summary>
        /// Whether migrations may use any network; else only those of <see cref="IpList"/>.
        /// </summary>
        public bool UseAnyIp { get; set; }

        public List<MigrationNetwork> IpList { get; set; }

        /// <summary>
        /// Writes the settings, then switches between any network and the list, and with the list
        /// rewrites its entries.
        /// </summary>
        /// <returns>Whether every step completed.</returns>
        public async Task<bool> CommitChangesAsync()
        {
            using (var service = new VirtualSystemMigrationService(_scope))
            {
                if (!await service.ModifySettingsAsync(MigrationEnabled, MaxMigrations, MaxStorageMigrations, AuthenticationType, Options).ConfigureAwait(false))
                    return false;
                if (!await service.IpListSwitchAsync(!UseAnyIp).ConfigureAwait(false))
                    return false;
                return UseAnyIp || await service.RewriteIpListAsync(IpList).ConfigureAwait(false);
            }
        }
    }
}
