namespace LorreTro.VirtualFirewall.ManagementConsole.CheckUpdateService {
    
    
    /// <summary>
    /// Client of the update service; its endpoint (contract "CheckUpdateService.IVersionService")
    /// comes from the application's configuration.
    /// </summary>
    public class VersionServiceClient : System.ServiceModel.ClientBase<IVersionService>, IVersionService {
        
        public VersionServiceClient() {
        }
        
        public System.Xml.XmlElement UpdateCheck(int productId, string currentVersion) {
            return base.Channel.UpdateCheck(productId, currentVersion);
        }
    }
}
