namespace LorreTro.VirtualFirewall.WCFClientHelper.HostServiceReference {
    using LorreTro.VirtualFirewall.CommonDataTypes;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="HostServiceReference.IHostManagementWCFService")]
    public interface IHostManagementWCFService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHostManagementWCFService/InquireUpdate", ReplyAction="http://tempuri.org/IHostManagementWCFService/InquireUpdateResponse")]
        void InquireUpdate(LorreTro.VirtualFirewall.CommonDataTypes.Updater.UpdateType updateType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHostManagementWCFService/GetActualManagementService", ReplyAction="http://tempuri.org/IHostManagementWCFService/GetActualManagementServiceResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings GetActualManagementService();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IHostManagementWCFService/QueryConnections", ReplyAction="http://tempuri.org/IHostManagementWCFService/QueryConnectionsResponse")]
        byte[] QueryConnections(LorreTro.VirtualFirewall.CommonDataTypes.ConnectionsTableRequest request, int maxConnections);
    }
}
