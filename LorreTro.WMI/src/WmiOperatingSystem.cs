/*
 * Reads the first Win32_OperatingSystem instance once, in the constructor, and exposes its values
 * as read-only properties. The server-core and full-GUI checks run only on first access and are
 * cached in nullable fields. The Nano Server check queries again on every access. All checks reuse
 * the scope passed in, or the local CimV2 scope when none is given.
 */
using System;
using System.Management;
using LorreTro.Helpers;

namespace LorreTro.WMI
{
    public class WmiOperatingSystem
    {
        private readonly ManagementScope _scope;
        private bool? _isServerCore;
        private bool? _isFullGui;

        public WmiOperatingSystem(ManagementScope scope = null)
        {
            // A null scope falls back to the local CimV2 namespace, which later feature checks
            // also query.
            _scope = scope ?? WmiHelper.GetLocalScope(WmiConnectionType.CimV2);

            // Cloning lets the 30-second timeout apply to this query only, leaving the shared
            // default options unchanged.
            var options = (EnumerationOptions)WmiHelper.DefaultEnumerationOptions.Clone();
            options.Timeout = new TimeSpan(0, 0, 30);

            using (var operatingSystem = WmiHelper.GetFirstWmiObject(_scope,
                "Win32_OperatingSystem", null, options))
            {
                // Version.Parse throws if the property is missing or not a dotted version string,
                // so construction fails rather than leaving Version null.
                Version = Version.Parse(operatingSystem.TryGetPropertyValue<string>("Version"));
                Caption = operatingSystem.TryGetPropertyValue<string>("Caption");
                // The cast through byte keeps only the low 8 bits of the UInt32 before mapping it
                // to the enum.
                ProductType = (ProductType)(byte)operatingSystem.TryGetPropertyValue<UInt32>("ProductType");
                OperatingSystemSku = (OperatingSystemSKU)operatingSystem.TryGetPropertyValue<UInt32>("OperatingSystemSKU");
                ServicePackMajorVersion = operatingSystem.TryGetPropertyValue<UInt16>("ServicePackMajorVersion");
                SystemDrive = operatingSystem.TryGetPropertyValue<string>("SystemDrive");
                SystemDirectory = operatingSystem.TryGetPropertyValue<string>("SystemDirectory");
                WindowsDirectory = operatingSystem.TryGetPropertyValue<string>("WindowsDirectory");
            }
        }

        public Version Version { get; }

        public string Caption { get; }

        public ProductType ProductType { get; }

        public OperatingSystemSKU OperatingSystemSku { get; }

        public UInt16 ServicePackMajorVersion { get; }

        public string SystemDrive { get; }

        public string SystemDirectory { get; }

        public string WindowsDirectory { get; }

        public bool IsServer => ProductType != ProductType.Workstation;

        /// <summary>
        /// A null backing field means the check has not run yet; after the first call the cached
        /// value is returned without querying WMI.
        /// </summary>
        public bool IsServerCore => _isServerCore ?? (bool)(_isServerCore = DetectIsServerCore());

        private bool DetectIsServerCore()
        {
            // Workstations short-circuit to false with no query; Windows Server 2012 and later are
            // checked through a feature query on the scope, older servers by their SKU.
            return (_isServerCore = (IsServer && (
                   Version.IsAtLeastWin2012() ?
                   SystemHelpers.HasNoGuiMgmtFeature(_scope, Version) :
                   SystemHelpers.HasNoGuiFeature(OperatingSystemSku)))).Value;
        }

        public bool IsFullGui => _isFullGui ?? (bool)(_isFullGui = DetectIsFullGui());

        public bool IsNanoServer => SystemHelpers.IsNanoServer(_scope);

        private bool DetectIsFullGui()
        {
            // Workstations count as full GUI without querying; servers ask the scope.
            return (_isFullGui = (!IsServer || SystemHelpers.IsServerFull(_scope))).Value;
        }
    }
}
