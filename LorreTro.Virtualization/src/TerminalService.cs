using System.Management;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Msvm_TerminalService: the host's service for VM console connections.
    /// </summary>
    public class TerminalService : ManagementServiceBase
    {
        public TerminalService(ManagementScope scope)
            : base(VirtCommonHelper.GetServiceObject(scope, VirtualClassName.TerminalService))
        {
        }

        public TerminalServiceSettings GetTerminalServiceSettings()
        {
            using (var settings = ManagementServiceInstance.RetryGetFirstRelated(VirtualClassName.TerminalServiceSettingData, VirtualClassName.ElementSettingData))
            {
                return new TerminalServiceSettings(settings);
            }
        }
    }

    /// <summary>
    /// Msvm_TerminalServiceSettingData: where VM console connections are taken.
    /// </summary>
    public class TerminalServiceSettings
    {
        public TerminalServiceSettings(ManagementBaseObject settings)
        {
            ListenerPort = settings.TryGetPropertyValue<uint>("ListenerPort");
            AuthorizationDescriptor = settings.TryGetPropertyValue<string>("AuthorizationDescriptor");
        }

        public uint ListenerPort { get; }

        public string AuthorizationDescriptor { get; }
    }
}
