using System;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;

namespace LorreTro.VirtualFirewall.WCFClientHelper
{
    namespace AntivirusServiceReference {
        [System.Diagnostics.DebuggerStepThrough()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
        public class AntivirusWCFServiceClient : System.ServiceModel.ClientBase<IAntivirusWCFService>, IAntivirusWCFService {
            
            public AntivirusWCFServiceClient() {
            }
            
            public AntivirusWCFServiceClient(string endpointConfigurationName) : 
                    base(endpointConfigurationName) {
            }
            
            public AntivirusWCFServiceClient(string endpointConfigurationName, string remoteAddress) : 
                    base(endpointConfigurationName, remoteAddress) {
            }
            
            public AntivirusWCFServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                    base(endpointConfigurationName, remoteAddress) {
            }
            
            public AntivirusWCFServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                    base(binding, remoteAddress) {
            }
            
            public int GetCurrentState(System.Guid objectId) {
                return base.Channel.GetCurrentState(objectId);
            }
            
            public void Heartbeat() {
                base.Channel.Heartbeat();
            }
            
            public string PushAVCommand(LorreTro.VirtualFirewall.CommonDataTypes.AVActionType avCommand, System.Guid objectId, bool isTargetHost, LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork policy) {
                return base.Channel.PushAVCommand(avCommand, objectId, isTargetHost, policy);
            }
            
            public void InstallApAgent(System.Guid vmId, bool install) {
                base.Channel.InstallApAgent(vmId, install);
            }
            
            public LorreTro.VirtualFirewall.CommonDataTypes.ApStatus GetApStatus(System.Guid vmId) {
                return base.Channel.GetApStatus(vmId);
            }
            
            public void QuarantineAction(LorreTro.VirtualFirewall.CommonDataTypes.QuarantineStorageRecord record, int typeId) {
                base.Channel.QuarantineAction(record, typeId);
            }
            
            public void UpdateAPSettings(LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork policy) {
                base.Channel.UpdateAPSettings(policy);
            }
            
            public LorreTro.VirtualFirewall.CommonDataTypes.VMStatusEnum GetVMStatus(System.Guid vmId) {
                return base.Channel.GetVMStatus(vmId);
            }
            
            public LorreTro.VirtualFirewall.CommonDataTypes.HostDefinitionsInfo GetHostDefinitionsInfo() {
                return base.Channel.GetHostDefinitionsInfo();
            }
            
            public void SetManagementServer(LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings managementServerSettings) {
                base.Channel.SetManagementServer(managementServerSettings);
            }
        }
    }
}
