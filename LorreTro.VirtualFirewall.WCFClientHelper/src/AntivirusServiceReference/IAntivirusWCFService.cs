namespace LorreTro.VirtualFirewall.WCFClientHelper.AntivirusServiceReference {
    using LorreTro.VirtualFirewall.CommonDataTypes;
    using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AntivirusServiceReference.IAntivirusWCFService")]
    public interface IAntivirusWCFService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAntivirusWCFService/GetCurrentState", ReplyAction="http://tempuri.org/IAntivirusWCFService/GetCurrentStateResponse")]
        int GetCurrentState(System.Guid objectId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAntivirusWCFService/Heartbeat", ReplyAction="http://tempuri.org/IAntivirusWCFService/HeartbeatResponse")]
        void Heartbeat();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAntivirusWCFService/PushAVCommand", ReplyAction="http://tempuri.org/IAntivirusWCFService/PushAVCommandResponse")]
        string PushAVCommand(LorreTro.VirtualFirewall.CommonDataTypes.AVActionType avCommand, System.Guid objectId, bool isTargetHost, LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork policy);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAntivirusWCFService/InstallApAgent", ReplyAction="http://tempuri.org/IAntivirusWCFService/InstallApAgentResponse")]
        void InstallApAgent(System.Guid vmId, bool install);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAntivirusWCFService/GetApStatus", ReplyAction="http://tempuri.org/IAntivirusWCFService/GetApStatusResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.ApStatus GetApStatus(System.Guid vmId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAntivirusWCFService/QuarantineAction", ReplyAction="http://tempuri.org/IAntivirusWCFService/QuarantineActionResponse")]
        void QuarantineAction(LorreTro.VirtualFirewall.CommonDataTypes.QuarantineStorageRecord record, int typeId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAntivirusWCFService/UpdateAPSettings", ReplyAction="http://tempuri.org/IAntivirusWCFService/UpdateAPSettingsResponse")]
        void UpdateAPSettings(LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork policy);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAntivirusWCFService/GetVMStatus", ReplyAction="http://tempuri.org/IAntivirusWCFService/GetVMStatusResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.VMStatusEnum GetVMStatus(System.Guid vmId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAntivirusWCFService/GetHostDefinitionsInfo", ReplyAction="http://tempuri.org/IAntivirusWCFService/GetHostDefinitionsInfoResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.HostDefinitionsInfo GetHostDefinitionsInfo();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAntivirusWCFService/SetManagementServer", ReplyAction="http://tempuri.org/IAntivirusWCFService/SetManagementServerResponse")]
        void SetManagementServer(LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings managementServerSettings);
    }
}
