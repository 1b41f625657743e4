using System.Management;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// An open console connection to a VM (Msvm_TerminalConnection).
    /// </summary>
    public class TerminalConnection
    {
        public TerminalConnection(ManagementBaseObject connection)
        {
            InstanceId = connection.TryGetPropertyValue<string>("InstanceID");
            ConnectionId = connection.TryGetPropertyValue<string>("ConnectionId");
            Name = connection.TryGetPropertyValue<string>("ElementName");
            VmId = VirtCommonHelper.GetMicrosoftInstanceId(InstanceId);
        }

        public string InstanceId { get; }

        public string ConnectionId { get; }

        public string Name { get; }

        /// <summary>
        /// The VM the connection is to, from the instance id "Microsoft:{vm id}..."; Guid.Empty
        /// when it does not name one.
        /// </summary>
        public System.Guid VmId { get; }
    }
}
