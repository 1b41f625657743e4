using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonDataTypes.Updater;

namespace LorreTro.VirtualFirewall.WCFClientHelper
{
    namespace HostServiceReference {
        [System.Diagnostics.DebuggerStepThrough()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
        public class HostManagementWCFServiceClient : System.ServiceModel.ClientBase<IHostManagementWCFService>, IHostManagementWCFService {
            
            public HostManagementWCFServiceClient() {
            }
            
            public HostManagementWCFServiceClient(string endpointConfigurationName) : 
                    base(endpointConfigurationName) {
            }
            
            public HostManagementWCFServiceClient(string endpointConfigurationName, string remoteAddress) : 
                    base(endpointConfigurationName, remoteAddress) {
            }
            
            public HostManagementWCFServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                    base(endpointConfigurationName, remoteAddress) {
            }
            
            public HostManagementWCFServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                    base(binding, remoteAddress) {
            }

            public void InquireUpdate(LorreTro.VirtualFirewall.CommonDataTypes.Updater.UpdateType updateType) {
                base.Channel.InquireUpdate(updateType);
            }

            public LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings GetActualManagementService() {
                return base.Channel.GetActualManagementService();
            }
            
            public byte[] QueryConnections(LorreTro.VirtualFirewall.CommonDataTypes.ConnectionsTableRequest request, int maxConnections) {
                return base.Channel.QueryConnections(request, maxConnections);
            }
        }
    }
}
