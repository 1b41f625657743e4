/*
 * Narrows the base VM information so HVInfo returns the host as HyperVInformationEx; the as cast
 * gives null when the stored host is another type.
 */
using System.Management;
using System.Security.Principal;

using LorreTro.CommonHelpers;

namespace LorreTro.VirtualFirewall.Helpers
{
    class VMInformationEx : VMInformation
    {
        public VMInformationEx(ManagementBaseObject mboVM, HyperVInformationEx hvInfo)
            :base (mboVM, hvInfo)
        {
        }

        public new HyperVInformationEx HVInfo
        {
            get { return base.HVInfo as HyperVInformationEx; }
            private set { base.HVInfo = value; }
        }
    }
}
