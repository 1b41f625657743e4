using System;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.CommonData;

namespace LorreTro.VirtualFirewall.ManagementConsole
{
    /// <summary>
    /// One host of the console's list: its connection settings, the Hyper-V host they reach and
    /// the client of its management service.
    /// </summary>
    public class MonitoredHostData
    {
        private HostConnectionSettings _Settings;

        public MonitoredHostData(HostConnectionSettings settings)
        {
            Settings = settings;
            ManagementClient = new ManagementServiceClient(settings.HostName);
        }

        /// <summary>
        /// New settings (new credentials) give a new HVInfo, which connects with them.
        /// </summary>
        public HostConnectionSettings Settings
        {
            get { return _Settings; }
            set
            {
                _Settings = value;
                HVInfo = new HyperVInformation(value);
            }
        }

        public HyperVInformation HVInfo { get; private set; }

        public ManagementServiceClient ManagementClient { get; private set; }
    }
}
