using System;
using System.Collections.Generic;
using System.ServiceModel;
using LorreTro.CommonHelpers.CommonData;
using LorreTro.VirtualFirewall.vFWWCFLibrary;

namespace LorreTro.VirtualFirewall.ManagementConsole
{
    /// <summary>
    /// Client of the management service (galtavex.VirtualFirewall.Manager) of one host, over
    /// net.tcp without security on the service's port. One channel is kept and made again when it
    /// is not open.
    /// </summary>
    public class ManagementServiceClient
    {
        private readonly object _SyncRoot = new object();

        private readonly string _HostName;

        private ISecurityManagerService _Channel;

        public ManagementServiceClient(string hostName)
        {
            _HostName = hostName;
        }

        /// <summary>
        /// Connects to the host's service now, replacing the current channel; throws when the
        /// service cannot be reached.
        /// </summary>
        public void InitConnectionForced()
        {
            lock (_SyncRoot)
            {
                if (_Channel != null)
                {
                    ((ICommunicationObject)_Channel).Abort();
                    _Channel = null;
                }

                EndpointAddress address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/LorreTroVFWManager", _HostName, 8795));
                ISecurityManagerService channel = ChannelFactory<ISecurityManagerService>.CreateChannel(new NetTcpBinding(SecurityMode.None), address);
                ((ICommunicationObject)channel).Open();
                _Channel = channel;
            }
        }

        private ISecurityManagerService Channel
        {
            get
            {
                lock (_SyncRoot)
                {
                    if (_Channel == null || ((ICommunicationObject)_Channel).State != CommunicationState.Opened)
                    {
                        InitConnectionForced();
                    }
                    return _Channel;
                }
            }
        }

        /// <summary>
        /// A value of the service's appSettings; null if it has none.
        /// </summary>
        public string GetConfigParameter(string name)
        {
            return Channel.GetConfigParameter(name);
        }

        /// <summary>
        /// applyNow makes the service reload its settings.
        /// </summary>
        public void SetConfigParameter(string name, string value, bool applyNow)
        {
            Channel.SetConfigParameter(name, value, applyNow);
        }

        /// <summary>
        /// Returns the antivirus service's state, null if it did not answer.
        /// </summary>
        public string PushAVCommand(Guid objectId, bool host, string command, string[] settings)
        {
            return Channel.PushAVCommand(objectId, host, command, settings);
        }

        public List<AVLogRecord> GetAVLog(Guid objectId)
        {
            return Channel.GetAVLog(objectId);
        }
    }
}
