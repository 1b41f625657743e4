namespace LorreTro.VirtualFirewall.WCFClientHelper.AntivirusClientCallbackServiceReference {
    using LorreTro.VirtualFirewall.CommonDataTypes;
    using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AntivirusClientCallbackServiceReference.IAPCallBackClient")]
    public interface IAPCallBackClient {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAPCallBackClient/NotifyEventMessage", ReplyAction="http://tempuri.org/IAPCallBackClient/NotifyEventMessageResponse")]
        void NotifyEventMessage(LorreTro.VirtualFirewall.CommonDataTypes.QuarantineStorageRecord record);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAPCallBackClient/UpdateEventMessage", ReplyAction="http://tempuri.org/IAPCallBackClient/UpdateEventMessageResponse")]
        void UpdateEventMessage(LorreTro.VirtualFirewall.CommonDataTypes.QuarantineStorageRecord ev);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAPCallBackClient/NotifyAPStatus", ReplyAction="http://tempuri.org/IAPCallBackClient/NotifyAPStatusResponse")]
        void NotifyAPStatus(LorreTro.VirtualFirewall.CommonDataTypes.APStatusRecord status);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAPCallBackClient/NotifyInstallComplete", ReplyAction="http://tempuri.org/IAPCallBackClient/NotifyInstallCompleteResponse")]
        void NotifyInstallComplete(string host, System.Guid vmId, bool success);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAPCallBackClient/AddAVEvent", ReplyAction="http://tempuri.org/IAPCallBackClient/AddAVEventResponse")]
        void AddAVEvent(LorreTro.VirtualFirewall.CommonDataTypes.AVLogRecord[] records);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAPCallBackClient/GetRebootSchedulers", ReplyAction="http://tempuri.org/IAPCallBackClient/GetRebootSchedulersResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.VMRebootScheduler[] GetRebootSchedulers(System.Guid[] vms);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAPCallBackClient/UpdateRebootSchedulers", ReplyAction="http://tempuri.org/IAPCallBackClient/UpdateRebootSchedulersResponse")]
        void UpdateRebootSchedulers(LorreTro.VirtualFirewall.CommonDataTypes.VMRebootScheduler scheduler);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAPCallBackClient/GetPolicy", ReplyAction="http://tempuri.org/IAPCallBackClient/GetPolicyResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork GetPolicy();
    }
}
