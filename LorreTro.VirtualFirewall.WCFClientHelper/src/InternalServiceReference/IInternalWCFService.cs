namespace LorreTro.VirtualFirewall.WCFClientHelper.InternalServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="InternalServiceReference.IInternalWCFService")]
    public interface IInternalWCFService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetVMListRules", ReplyAction="http://tempuri.org/IInternalWCFService/GetVMListRulesResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Rule> GetVMListRules(System.Collections.Generic.List<System.Guid> vmIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetVMListRules", ReplyAction="http://tempuri.org/IInternalWCFService/GetVMListRulesResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Rule>> GetVMListRulesAsync(System.Collections.Generic.List<System.Guid> vmIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetVMSettingsList", ReplyAction="http://tempuri.org/IInternalWCFService/GetVMSettingsListResponse")]
        System.Collections.Generic.Dictionary<System.Guid, LorreTro.VirtualFirewall.CommonDataTypes.VMSettings> GetVMSettingsList(System.Collections.Generic.List<System.Guid> vmsList, bool includeGroups);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetVMSettingsList", ReplyAction="http://tempuri.org/IInternalWCFService/GetVMSettingsListResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<System.Guid, LorreTro.VirtualFirewall.CommonDataTypes.VMSettings>> GetVMSettingsListAsync(System.Collections.Generic.List<System.Guid> vmsList, bool includeGroups);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/AddFilteringEvents", ReplyAction="http://tempuri.org/IInternalWCFService/AddFilteringEventsResponse")]
        void AddFilteringEvents(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VFWEvent> newEvents);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/AddFilteringEvents", ReplyAction="http://tempuri.org/IInternalWCFService/AddFilteringEventsResponse")]
        System.Threading.Tasks.Task AddFilteringEventsAsync(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VFWEvent> newEvents);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/AddIDSEvents", ReplyAction="http://tempuri.org/IInternalWCFService/AddIDSEventsResponse")]
        void AddIDSEvents(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IDSEvent> newEvents);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/AddIDSEvents", ReplyAction="http://tempuri.org/IInternalWCFService/AddIDSEventsResponse")]
        System.Threading.Tasks.Task AddIDSEventsAsync(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IDSEvent> newEvents);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/AddStatistics", ReplyAction="http://tempuri.org/IInternalWCFService/AddStatisticsResponse")]
        void AddStatistics(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.StatsEvent> newEvents);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/AddStatistics", ReplyAction="http://tempuri.org/IInternalWCFService/AddStatisticsResponse")]
        System.Threading.Tasks.Task AddStatisticsAsync(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.StatsEvent> newEvents);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/PingServer", ReplyAction="http://tempuri.org/IInternalWCFService/PingServerResponse")]
        void PingServer();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/PingServer", ReplyAction="http://tempuri.org/IInternalWCFService/PingServerResponse")]
        System.Threading.Tasks.Task PingServerAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/UpdateVMIPData", ReplyAction="http://tempuri.org/IInternalWCFService/UpdateVMIPDataResponse")]
        void UpdateVMIPData(byte[] ipData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/UpdateVMIPData", ReplyAction="http://tempuri.org/IInternalWCFService/UpdateVMIPDataResponse")]
        System.Threading.Tasks.Task UpdateVMIPDataAsync(byte[] ipData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/RegisterHost", ReplyAction="http://tempuri.org/IInternalWCFService/RegisterHostResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Updater.UpdateType> RegisterHost(System.Guid hostId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/RegisterHost", ReplyAction="http://tempuri.org/IInternalWCFService/RegisterHostResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Updater.UpdateType>> RegisterHostAsync(System.Guid hostId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/UnregisterHost", ReplyAction="http://tempuri.org/IInternalWCFService/UnregisterHostResponse")]
        void UnregisterHost(System.Guid hostId);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/UnregisterHost", ReplyAction="http://tempuri.org/IInternalWCFService/UnregisterHostResponse")]
        System.Threading.Tasks.Task UnregisterHostAsync(System.Guid hostId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllRules", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllRulesResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Rule> GetAllRules();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllRules", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllRulesResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Rule>> GetAllRulesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllRuleGroups", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllRuleGroupsResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.RuleGroup> GetAllRuleGroups();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllRuleGroups", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllRuleGroupsResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.RuleGroup>> GetAllRuleGroupsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllVMSettings", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllVMSettingsResponse")]
        System.Collections.Generic.Dictionary<System.Guid, LorreTro.VirtualFirewall.CommonDataTypes.VMSettings> GetAllVMSettings();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllVMSettings", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllVMSettingsResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<System.Guid, LorreTro.VirtualFirewall.CommonDataTypes.VMSettings>> GetAllVMSettingsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllVMGroups", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllVMGroupsResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VMGroup> GetAllVMGroups();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllVMGroups", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllVMGroupsResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VMGroup>> GetAllVMGroupsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetManagementServersList", ReplyAction="http://tempuri.org/IInternalWCFService/GetManagementServersListResponse")]
        System.Collections.Generic.List<string> GetManagementServersList();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetManagementServersList", ReplyAction="http://tempuri.org/IInternalWCFService/GetManagementServersListResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetManagementServersListAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllTenantsInfo", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllTenantsInfoResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.TenantInfo> GetAllTenantsInfo();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllTenantsInfo", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllTenantsInfoResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.TenantInfo>> GetAllTenantsInfoAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllUsersPermissions", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllUsersPermissionsResponse")]
        System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.UserPermissions>> GetAllUsersPermissions();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllUsersPermissions", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllUsersPermissionsResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.UserPermissions>>> GetAllUsersPermissionsAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllUsersList", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllUsersListResponse")]
        System.Collections.Generic.Dictionary<LorreTro.VirtualFirewall.CommonDataTypes.CustomUser, string> GetAllUsersList();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllUsersList", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllUsersListResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<LorreTro.VirtualFirewall.CommonDataTypes.CustomUser, string>> GetAllUsersListAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetHostsList", ReplyAction="http://tempuri.org/IInternalWCFService/GetHostsListResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings> GetHostsList();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetHostsList", ReplyAction="http://tempuri.org/IInternalWCFService/GetHostsListResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings>> GetHostsListAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetSyslogSettings", ReplyAction="http://tempuri.org/IInternalWCFService/GetSyslogSettingsResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.SyslogSettings GetSyslogSettings();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetSyslogSettings", ReplyAction="http://tempuri.org/IInternalWCFService/GetSyslogSettingsResponse")]
        System.Threading.Tasks.Task<LorreTro.VirtualFirewall.CommonDataTypes.SyslogSettings> GetSyslogSettingsAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAVUpdateSettings", ReplyAction="http://tempuri.org/IInternalWCFService/GetAVUpdateSettingsResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.AVUpdateSettings GetAVUpdateSettings();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAVUpdateSettings", ReplyAction="http://tempuri.org/IInternalWCFService/GetAVUpdateSettingsResponse")]
        System.Threading.Tasks.Task<LorreTro.VirtualFirewall.CommonDataTypes.AVUpdateSettings> GetAVUpdateSettingsAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAVPolicySettings", ReplyAction="http://tempuri.org/IInternalWCFService/GetAVPolicySettingsResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork GetAVPolicySettings();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAVPolicySettings", ReplyAction="http://tempuri.org/IInternalWCFService/GetAVPolicySettingsResponse")]
        System.Threading.Tasks.Task<LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork> GetAVPolicySettingsAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAVSchedules", ReplyAction="http://tempuri.org/IInternalWCFService/GetAVSchedulesResponse")]
        System.Collections.Generic.List<string> GetAVSchedules();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAVSchedules", ReplyAction="http://tempuri.org/IInternalWCFService/GetAVSchedulesResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetAVSchedulesAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/InquireUpdateData", ReplyAction="http://tempuri.org/IInternalWCFService/InquireUpdateDataResponse")]
        void InquireUpdateData(string sourceServerPath, LorreTro.VirtualFirewall.CommonDataTypes.Updater.UpdateType updateType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/InquireUpdateData", ReplyAction="http://tempuri.org/IInternalWCFService/InquireUpdateDataResponse")]
        System.Threading.Tasks.Task InquireUpdateDataAsync(string sourceServerPath, LorreTro.VirtualFirewall.CommonDataTypes.Updater.UpdateType updateType);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllSMTPSettings", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllSMTPSettingsResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.SmtpServerSettings> GetAllSMTPSettings();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInternalWCFService/GetAllSMTPSettings", ReplyAction="http://tempuri.org/IInternalWCFService/GetAllSMTPSettingsResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.SmtpServerSettings>> GetAllSMTPSettingsAsync();
    }
}
