using System;
using System.ServiceModel;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;

namespace LorreTro.VirtualFirewall.WCFClientHelper
{
    namespace AntivirusClientCallbackServiceReference {
        [System.Diagnostics.DebuggerStepThrough()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
        public class APCallBackClientClient : System.ServiceModel.ClientBase<IAPCallBackClient>, IAPCallBackClient {
            
            public APCallBackClientClient() {
            }
            
            public APCallBackClientClient(string endpointConfigurationName) : 
                    base(endpointConfigurationName) {
            }
            
            public APCallBackClientClient(string endpointConfigurationName, string remoteAddress) : 
                    base(endpointConfigurationName, remoteAddress) {
            }
            
            public APCallBackClientClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                    base(endpointConfigurationName, remoteAddress) {
            }
            
            public APCallBackClientClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                    base(binding, remoteAddress) {
            }
            
            public void NotifyEventMessage(LorreTro.VirtualFirewall.CommonDataTypes.QuarantineStorageRecord record) {
                base.Channel.NotifyEventMessage(record);
            }
            
            public void UpdateEventMessage(LorreTro.VirtualFirewall.CommonDataTypes.QuarantineStorageRecord ev) {
                base.Channel.UpdateEventMessage(ev);
            }
            
            public void NotifyAPStatus(LorreTro.VirtualFirewall.CommonDataTypes.APStatusRecord @status) {
                base.Channel.NotifyAPStatus(@status);
            }
            
            public void NotifyInstallComplete(string host, System.Guid vmId, bool success) {
                base.Channel.NotifyInstallComplete(host, vmId, success);
            }
            
            public void AddAVEvent(LorreTro.VirtualFirewall.CommonDataTypes.AVLogRecord[] records) {
                base.Channel.AddAVEvent(records);
            }
            
            public LorreTro.VirtualFirewall.CommonDataTypes.VMRebootScheduler[] GetRebootSchedulers(System.Guid[] vms) {
                return base.Channel.GetRebootSchedulers(vms);
            }
            
            public void UpdateRebootSchedulers(LorreTro.VirtualFirewall.CommonDataTypes.VMRebootScheduler scheduler) {
                base.Channel.UpdateRebootSchedulers(scheduler);
            }
            
            public LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork GetPolicy() {
                return base.Channel.GetPolicy();
            }
        }
    }
}
