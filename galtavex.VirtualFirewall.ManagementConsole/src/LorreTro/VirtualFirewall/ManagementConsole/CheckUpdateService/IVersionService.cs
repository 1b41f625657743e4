namespace LorreTro.VirtualFirewall.ManagementConsole.CheckUpdateService {
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CheckUpdateService.IVersionService")]
    public interface IVersionService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVersionService/UpdateCheck", ReplyAction="http://tempuri.org/IVersionService/UpdateCheckResponse")]
        System.Xml.XmlElement UpdateCheck(int productId, string currentVersion);
    }
}
