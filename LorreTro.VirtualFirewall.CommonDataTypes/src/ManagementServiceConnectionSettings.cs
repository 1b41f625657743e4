using System;
using System.Security;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Connection parameters for the management service: a custom user logs in to the service with
    /// its tenant name instead of Windows credentials.
    /// </summary>
    public class ManagementServiceConnectionSettings : HostConnectionSettings
    {
        public ManagementServiceConnectionSettings(
            string hostName,
            Guid hostId,
            string userName, SecureString password, bool isCustomUser, string tenantName)
            : base(hostName, hostId, userName, password, isCustomUser)
        {
            TenantName = tenantName;
        }

        public string TenantName { get; set; }
    }
}
