using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonDataTypes.Updater;
using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;

namespace LorreTro.VirtualFirewall.WCFClientHelper
{
    namespace InternalServiceReference {
        [System.Diagnostics.DebuggerStepThrough()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
        public class InternalWCFServiceClient : System.ServiceModel.ClientBase<IInternalWCFService>, IInternalWCFService {
            
            public InternalWCFServiceClient() {
            }
            
            public InternalWCFServiceClient(string endpointConfigurationName) : 
                    base(endpointConfigurationName) {
            }
            
            public InternalWCFServiceClient(string endpointConfigurationName, string remoteAddress) : 
                    base(endpointConfigurationName, remoteAddress) {
            }
            
            public InternalWCFServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                    base(endpointConfigurationName, remoteAddress) {
            }
            
            public InternalWCFServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                    base(binding, remoteAddress) {
            }
            
            public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Rule> GetVMListRules(System.Collections.Generic.List<System.Guid> vmIds) {
                return base.Channel.GetVMListRules(vmIds);
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Rule>> GetVMListRulesAsync(System.Collections.Generic.List<System.Guid> vmIds) {
                return base.Channel.GetVMListRulesAsync(vmIds);
            }
            
            public System.Collections.Generic.Dictionary<System.Guid, LorreTro.VirtualFirewall.CommonDataTypes.VMSettings> GetVMSettingsList(System.Collections.Generic.List<System.Guid> vmsList, bool includeGroups) {
                return base.Channel.GetVMSettingsList(vmsList, includeGroups);
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<System.Guid, LorreTro.VirtualFirewall.CommonDataTypes.VMSettings>> GetVMSettingsListAsync(System.Collections.Generic.List<System.Guid> vmsList, bool includeGroups) {
                return base.Channel.GetVMSettingsListAsync(vmsList, includeGroups);
            }
            
            public void AddFilteringEvents(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VFWEvent> newEvents) {
                base.Channel.AddFilteringEvents(newEvents);
            }

            public System.Threading.Tasks.Task AddFilteringEventsAsync(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VFWEvent> newEvents) {
                return base.Channel.AddFilteringEventsAsync(newEvents);
            }
            
            public void AddIDSEvents(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IDSEvent> newEvents) {
                base.Channel.AddIDSEvents(newEvents);
            }

            public System.Threading.Tasks.Task AddIDSEventsAsync(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IDSEvent> newEvents) {
                return base.Channel.AddIDSEventsAsync(newEvents);
            }
            
            public void AddStatistics(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.StatsEvent> newEvents) {
                base.Channel.AddStatistics(newEvents);
            }

            public System.Threading.Tasks.Task AddStatisticsAsync(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.StatsEvent> newEvents) {
                return base.Channel.AddStatisticsAsync(newEvents);
            }
            
            public void PingServer() {
                base.Channel.PingServer();
            }

            public System.Threading.Tasks.Task PingServerAsync() {
                return base.Channel.PingServerAsync();
            }
            
            public void UpdateVMIPData(byte[] ipData) {
                base.Channel.UpdateVMIPData(ipData);
            }

            public System.Threading.Tasks.Task UpdateVMIPDataAsync(byte[] ipData) {
                return base.Channel.UpdateVMIPDataAsync(ipData);
            }

            public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Updater.UpdateType> RegisterHost(System.Guid hostId) {
                return base.Channel.RegisterHost(hostId);
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Updater.UpdateType>> RegisterHostAsync(System.Guid hostId) {
                return base.Channel.RegisterHostAsync(hostId);
            }
            
            public void UnregisterHost(System.Guid hostId) {
                base.Channel.UnregisterHost(hostId);
            }

            public System.Threading.Tasks.Task UnregisterHostAsync(System.Guid hostId) {
                return base.Channel.UnregisterHostAsync(hostId);
            }
            
            public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Rule> GetAllRules() {
                return base.Channel.GetAllRules();
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Rule>> GetAllRulesAsync() {
                return base.Channel.GetAllRulesAsync();
            }
            
            public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.RuleGroup> GetAllRuleGroups() {
                return base.Channel.GetAllRuleGroups();
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.RuleGroup>> GetAllRuleGroupsAsync() {
                return base.Channel.GetAllRuleGroupsAsync();
            }
            
            public System.Collections.Generic.Dictionary<System.Guid, LorreTro.VirtualFirewall.CommonDataTypes.VMSettings> GetAllVMSettings() {
                return base.Channel.GetAllVMSettings();
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<System.Guid, LorreTro.VirtualFirewall.CommonDataTypes.VMSettings>> GetAllVMSettingsAsync() {
                return base.Channel.GetAllVMSettingsAsync();
            }
            
            public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VMGroup> GetAllVMGroups() {
                return base.Channel.GetAllVMGroups();
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VMGroup>> GetAllVMGroupsAsync() {
                return base.Channel.GetAllVMGroupsAsync();
            }
            
            public System.Collections.Generic.List<string> GetManagementServersList() {
                return base.Channel.GetManagementServersList();
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetManagementServersListAsync() {
                return base.Channel.GetManagementServersListAsync();
            }
            
            public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.TenantInfo> GetAllTenantsInfo() {
                return base.Channel.GetAllTenantsInfo();
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.TenantInfo>> GetAllTenantsInfoAsync() {
                return base.Channel.GetAllTenantsInfoAsync();
            }
            
            public System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.UserPermissions>> GetAllUsersPermissions() {
                return base.Channel.GetAllUsersPermissions();
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.UserPermissions>>> GetAllUsersPermissionsAsync() {
                return base.Channel.GetAllUsersPermissionsAsync();
            }
            
            public System.Collections.Generic.Dictionary<LorreTro.VirtualFirewall.CommonDataTypes.CustomUser, string> GetAllUsersList() {
                return base.Channel.GetAllUsersList();
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<LorreTro.VirtualFirewall.CommonDataTypes.CustomUser, string>> GetAllUsersListAsync() {
                return base.Channel.GetAllUsersListAsync();
            }
            
            public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings> GetHostsList() {
                return base.Channel.GetHostsList();
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings>> GetHostsListAsync() {
                return base.Channel.GetHostsListAsync();
            }
            
            public LorreTro.VirtualFirewall.CommonDataTypes.SyslogSettings GetSyslogSettings() {
                return base.Channel.GetSyslogSettings();
            }

            public System.Threading.Tasks.Task<LorreTro.VirtualFirewall.CommonDataTypes.SyslogSettings> GetSyslogSettingsAsync() {
                return base.Channel.GetSyslogSettingsAsync();
            }
            
            public LorreTro.VirtualFirewall.CommonDataTypes.AVUpdateSettings GetAVUpdateSettings() {
                return base.Channel.GetAVUpdateSettings();
            }

            public System.Threading.Tasks.Task<LorreTro.VirtualFirewall.CommonDataTypes.AVUpdateSettings> GetAVUpdateSettingsAsync() {
                return base.Channel.GetAVUpdateSettingsAsync();
            }
            
            public LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork GetAVPolicySettings() {
                return base.Channel.GetAVPolicySettings();
            }

            public System.Threading.Tasks.Task<LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork> GetAVPolicySettingsAsync() {
                return base.Channel.GetAVPolicySettingsAsync();
            }
            
            public System.Collections.Generic.List<string> GetAVSchedules() {
                return base.Channel.GetAVSchedules();
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetAVSchedulesAsync() {
                return base.Channel.GetAVSchedulesAsync();
            }
            
            public void InquireUpdateData(string sourceServerPath, LorreTro.VirtualFirewall.CommonDataTypes.Updater.UpdateType updateType) {
                base.Channel.InquireUpdateData(sourceServerPath, updateType);
            }

            public System.Threading.Tasks.Task InquireUpdateDataAsync(string sourceServerPath, LorreTro.VirtualFirewall.CommonDataTypes.Updater.UpdateType updateType) {
                return base.Channel.InquireUpdateDataAsync(sourceServerPath, updateType);
            }
            
            public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.SmtpServerSettings> GetAllSMTPSettings() {
                return base.Channel.GetAllSMTPSettings();
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.SmtpServerSettings>> GetAllSMTPSettingsAsync() {
                return base.Channel.GetAllSMTPSettingsAsync();
            }
        }
    }
}
