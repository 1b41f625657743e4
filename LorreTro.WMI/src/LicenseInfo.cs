using System;
using LorreTro.Helpers;

namespace LorreTro.WMI
{
    /// <summary>
    /// The Windows Server edition a host runs, as far as licensing goes.
    /// </summary>
    public enum LicenseType
    {
        Unknown,
        Standard,
        Enterprise,
        Datacenter
    }

    /// <summary>
    /// The Windows Server licences a host needs, for the support report: before 2016 one licence
    /// covers two processors; from 2016 on cores are licensed in 2-core packs, at least 8 cores
    /// per processor and 16 per host.
    /// </summary>
    public class LicenseInfo
    {
        public LicenseInfo(HostInfo hostInfo)
        {
            HostInfo = hostInfo;
            LicenseType = GetLicenseType(hostInfo.OperatingSystem.OperatingSystemSku);

            var processors = Math.Max(1, (int)hostInfo.NumberOfProcessors);
            if (hostInfo.OperatingSystem.Version.IsAtLeastWin2016())
            {
                var coresPerProcessor = (int)Math.Ceiling((double)hostInfo.NumberOfCores / processors);
                var licensedCores = Math.Max(16, processors * Math.Max(8, coresPerProcessor));
                NumberOf2CorePacks = (licensedCores + 1) / 2;
            }
            else
            {
                NumberOfLicense = (processors + 1) / 2;
            }
        }

        public HostInfo HostInfo { get; }

        public LicenseType LicenseType { get; }

        public int NumberOfLicense { get; }

        public int NumberOf2CorePacks { get; }

        private static LicenseType GetLicenseType(OperatingSystemSKU sku)
        {
            switch (sku)
            {
                case OperatingSystemSKU.StandardServer:
                case OperatingSystemSKU.StandardServerCore:
                case OperatingSystemSKU.StandardServerV:
                case OperatingSystemSKU.StandardServerCoreV:
                case OperatingSystemSKU.StandardEvaluationServer:
                case OperatingSystemSKU.StandardNanoServer:
                case OperatingSystemSKU.StandardServerCoreSemiAnnual:
                    return LicenseType.Standard;
                case OperatingSystemSKU.EnterpriseServer:
                case OperatingSystemSKU.EnterpriseServerCore:
                case OperatingSystemSKU.EnterpriseServerV:
                case OperatingSystemSKU.EnterpriseServerCoreV:
                    return LicenseType.Enterprise;
                case OperatingSystemSKU.DatacenterServer:
                case OperatingSystemSKU.DatacenterServerCore:
                case OperatingSystemSKU.DatacenterServerV:
                case OperatingSystemSKU.DatacenterServerCoreV:
                case OperatingSystemSKU.DatacenterEvaluationServer:
                case OperatingSystemSKU.DatacenterNanoServer:
                case OperatingSystemSKU.DatacenterServerCoreSemiAnnual:
                    return LicenseType.Datacenter;
                default:
                    return LicenseType.Unknown;
            }
        }
    }
}
