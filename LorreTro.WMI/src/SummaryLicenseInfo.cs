using System.Collections.Generic;

namespace LorreTro.WMI
{
    /// <summary>
    /// Totals licence and hardware figures across hosts; each entry of the list counts as one host.
    /// </summary>
    public class SummaryLicenseInfo
    {
        public int LicenseCount { get; }
        public int Core2PackCount { get; }
        public int Standard { get; }
        public int Enterprise { get; }
        public int Datacenter { get; }
        public int Hosts { get; }
        public uint Processors { get; }
        public uint Cores { get; }
        public int VmCount { get; }
        public ulong TotalPhysicalMemory { get; }

        /// <summary>
        /// An empty list leaves every total at zero. Entries whose licence type is not Standard,
        /// Enterprise or Datacenter still add to the host count and to all other totals.
        /// </summary>
        public SummaryLicenseInfo(IList<LicenseInfo> results)
        {
            foreach (var def in results)
            {
                LicenseCount += def.NumberOfLicense;
                Core2PackCount += def.NumberOf2CorePacks;
                switch (def.LicenseType)
                {
                    case LicenseType.Standard:
                        Standard++;
                        break;
                    case LicenseType.Enterprise:
                        Enterprise++;
                        break;
                    case LicenseType.Datacenter:
                        Datacenter++;
                        break;
                }
                Hosts++;
                Processors += def.HostInfo.NumberOfProcessors;
                Cores += def.HostInfo.NumberOfCores;
                // A host with an unknown VM count adds zero.
                VmCount += def.HostInfo.VmCount ?? 0;
                TotalPhysicalMemory += def.HostInfo.TotalPhysicalMemory;
            }
        }
    }
}
