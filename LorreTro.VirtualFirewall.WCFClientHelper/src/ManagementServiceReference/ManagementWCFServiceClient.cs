namespace LorreTro.VirtualFirewall.WCFClientHelper.ManagementServiceReference {
    using System.Diagnostics;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System;
    using System.Collections.Generic;
    using LorreTro.VirtualFirewall.CommonDataTypes;
    using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;
    using LorreTro.VirtualFirewall.CommonDataTypes.VirtualizationObjectsData;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ManagementWCFServiceClient : System.ServiceModel.ClientBase<IManagementWCFService>, IManagementWCFService {
        public ManagementWCFServiceClient() {
        }
        
        public ManagementWCFServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ManagementWCFServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ManagementWCFServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ManagementWCFServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Rule> GetVMRules(System.Guid vmId) {
            return base.Channel.GetVMRules(vmId);
        }
        
        public bool AddARPRule(System.Guid vmId, System.Guid ruleId, string ruleName, string ruleDescription, LorreTro.VirtualFirewall.CommonDataTypes.RuleAction action, LorreTro.VirtualFirewall.CommonDataTypes.TrafficDirection direction, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IPAddressEndpoint> ipAddresses, System.Collections.Generic.List<System.Guid> remoteVMIds, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.MACAddressEndpoint> macAddresses, bool applyNow) {
            return base.Channel.AddARPRule(vmId, ruleId, ruleName, ruleDescription, action, direction, ipAddresses, remoteVMIds, macAddresses, applyNow);
        }
        
        public bool AddIPRule(System.Guid vmId, System.Guid ruleId, string ruleName, string ruleDescription, LorreTro.VirtualFirewall.CommonDataTypes.RuleAction action, LorreTro.VirtualFirewall.CommonDataTypes.TrafficDirection direction, 
                              LorreTro.VirtualFirewall.CommonDataTypes.Protocol protocol, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IPAddressEndpoint> ipAddresses, System.Collections.Generic.List<System.Guid> remoteVMIds, 
                              System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.MACAddressEndpoint> macAddresses, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Port> localPorts, 
                              System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Port> remotePorts, LorreTro.VirtualFirewall.CommonDataTypes.TargetAddressType targetAddressType, bool applyNow) {
            return base.Channel.AddIPRule(vmId, ruleId, ruleName, ruleDescription, action, direction, protocol, ipAddresses, remoteVMIds, macAddresses, localPorts, remotePorts, targetAddressType, applyNow);
        }
        
        public bool AddRulesRange(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Rule> rulesRange) {
            return base.Channel.AddRulesRange(rulesRange);
        }
        
        public bool ChangeRule(System.Guid ruleId, string ruleName, string ruleDescription, System.Nullable<LorreTro.VirtualFirewall.CommonDataTypes.RuleAction> action, System.Nullable<LorreTro.VirtualFirewall.CommonDataTypes.TrafficDirection> direction, 
                               System.Nullable<LorreTro.VirtualFirewall.CommonDataTypes.Protocol> protocol, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IPAddressEndpoint> ipAddresses, System.Collections.Generic.List<System.Guid> remoteVMIds, 
                               System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.MACAddressEndpoint> macAddresses, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Port> localPorts, 
                               System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Port> remotePorts, System.Nullable<LorreTro.VirtualFirewall.CommonDataTypes.TargetAddressType> targetAddressType, bool applyNow) {
            return base.Channel.ChangeRule(ruleId, ruleName, ruleDescription, action, direction, protocol, ipAddresses, remoteVMIds, macAddresses, localPorts, remotePorts, targetAddressType, applyNow);
        }
        
        public bool RemoveRule(System.Guid ruleId, bool applyNow) {
            return base.Channel.RemoveRule(ruleId, applyNow);
        }
        
        public bool RemoveRulesRange(System.Collections.Generic.List<System.Guid> rulesIdRange, bool applyNow) {
            return base.Channel.RemoveRulesRange(rulesIdRange, applyNow);
        }
        
        public LorreTro.VirtualFirewall.CommonDataTypes.VMSettings GetVMSettings(System.Guid vmId) {
            return base.Channel.GetVMSettings(vmId);
        }
        
        public bool SetVMSettings(System.Guid vmId, LorreTro.VirtualFirewall.CommonDataTypes.VMSettings newSettings) {
            return base.Channel.SetVMSettings(vmId, newSettings);
        }
        
        public LorreTro.VirtualFirewall.CommonDataTypes.VMCommonInformation GetVMCommonInfo(System.Guid vmId) {
            return base.Channel.GetVMCommonInfo(vmId);
        }
        
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VMGroup> GetVMGroups(System.Guid ownerId) {
            return base.Channel.GetVMGroups(ownerId);
        }
        
        public LorreTro.VirtualFirewall.CommonDataTypes.VMGroup GetVMGroup(System.Guid groupId) {
            return base.Channel.GetVMGroup(groupId);
        }
        
        public System.Collections.Generic.List<System.Guid> GetVMGroupMembers(System.Guid groupId) {
            return base.Channel.GetVMGroupMembers(groupId);
        }
        
        public void AddVMGroup(string name, System.Guid owner, string description) {
            base.Channel.AddVMGroup(name, owner, description);
        }
        
        public void ChangeVMGroup(System.Guid groupId, string name, string description) {
            base.Channel.ChangeVMGroup(groupId, name, description);
        }
        
        public void RemoveVMGroup(System.Guid groupId) {
            base.Channel.RemoveVMGroup(groupId);
        }
        
        public System.Collections.Generic.List<System.Guid> GetVMGroupList(System.Guid vmId) {
            return base.Channel.GetVMGroupList(vmId);
        }
        
        public void SetVMGroupList(System.Guid vmId, System.Collections.Generic.List<System.Guid> groupList) {
            base.Channel.SetVMGroupList(vmId, groupList);
        }

        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.RuleGroup> GetRuleGroups(System.Guid ownerId, LorreTro.VirtualFirewall.CommonDataTypes.RuleGroup.RuleGroupType groupType) {
            return base.Channel.GetRuleGroups(ownerId, groupType);
        }
        
        public LorreTro.VirtualFirewall.CommonDataTypes.RuleGroup GetRuleGroup(System.Guid Id) {
            return base.Channel.GetRuleGroup(Id);
        }
        
        public void AddRuleGroup(string name, string description, System.Guid owner, LorreTro.VirtualFirewall.CommonDataTypes.RuleGroup.RuleGroupType groupType) {
            base.Channel.AddRuleGroup(name, description, owner, groupType);
        }
        
        public void ChangeRuleGroup(System.Guid Id, string name, string description) {
            base.Channel.ChangeRuleGroup(Id, name, description);
        }
        
        public void RemoveRuleGroup(System.Guid Id) {
            base.Channel.RemoveRuleGroup(Id);
        }
        
        public LorreTro.VirtualFirewall.CommonDataTypes.VMState GetVMState(System.Guid vmId) {
            return base.Channel.GetVMState(vmId);
        }
        
        public System.Collections.Generic.Dictionary<System.Guid, LorreTro.VirtualFirewall.CommonDataTypes.VMState> GetVMStates(System.Collections.Generic.List<System.Guid> vmIDs) {
            return base.Channel.GetVMStates(vmIDs);
        }
        
        public void SetVMRangeState(System.Collections.Generic.Dictionary<System.Guid, bool> states, LorreTro.VirtualFirewall.CommonDataTypes.VMStates stateType) {
            base.Channel.SetVMRangeState(states, stateType);
        }
        
        public bool SetVMAVState(System.Guid vmId, bool newState) {
            return base.Channel.SetVMAVState(vmId, newState);
        }
        
        public bool SetVMMonitoringState(System.Guid vmId, bool newState) {
            return base.Channel.SetVMMonitoringState(vmId, newState);
        }
        
        #region FilteringEvents
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VFWEvent> GetFilteringEvents(System.Guid vmId) {
            return base.Channel.GetFilteringEvents(vmId);
        }
        
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VFWEvent> GetFilteringEventsWithParameters(System.Guid vmId, System.DateTime startDate, int maxCount) {
            return base.Channel.GetFilteringEventsWithParameters(vmId, startDate, maxCount);
        }
        #endregion FilteringEvents
        
        #region IDSLog
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IDSEvent> GetIDSLog(System.Guid vmId) {
            return base.Channel.GetIDSLog(vmId);
        }
        
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IDSEvent> GetIDSLogWithFilter(System.Guid vmId, System.DateTime startDate, System.DateTime endDate, int priority, int maxCount) {
            return base.Channel.GetIDSLogWithFilter(vmId, startDate, endDate, priority, maxCount);
        }
        #endregion IDSLog
        
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings> GetMonitoredHostsList() {
            return base.Channel.GetMonitoredHostsList();
        }
        
        public void AddHostsToMonitoring(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings> newHostSettings) {
            base.Channel.AddHostsToMonitoring(newHostSettings);
        }
        
        public void SetMonitoredHostsList(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings> newHostsList) {
            base.Channel.SetMonitoredHostsList(newHostsList);
        }
        
        public void RemoveMonitoredHost(System.Guid hostId) {
            base.Channel.RemoveMonitoredHost(hostId);
        }
        
        #region Users & Tenants
        public bool LoginCustomUser(string userName, string tenantName, string pswdHash) {
            return base.Channel.LoginCustomUser(userName, tenantName, pswdHash);
        }
        
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.TenantInfo> GetAllTenants() {
            return base.Channel.GetAllTenants();
        }
        
        public void AddTenant(string tenantName, System.Guid id, System.Collections.Generic.List<System.Guid> tenantMembers) {
            base.Channel.AddTenant(tenantName, id, tenantMembers);
        }
        
        public void ChangeTenant(LorreTro.VirtualFirewall.CommonDataTypes.TenantInfo tenant) {
            base.Channel.ChangeTenant(tenant);
        }
        
        public void RemoveTenant(System.Guid tenantId) {
            base.Channel.RemoveTenant(tenantId);
        }
        
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.UserPermissions> GetTenantUsers(System.Guid tenantId) {
            return base.Channel.GetTenantUsers(tenantId);
        }
        
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.CustomUser> GetAllUsers() {
            return base.Channel.GetAllUsers();
        }
        
        public void SetUserPermissions(System.Guid tenantId, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.UserPermissions> permissions) {
            base.Channel.SetUserPermissions(tenantId, permissions);
        }
        
        public System.Collections.Generic.Dictionary<System.Guid, LorreTro.VirtualFirewall.CommonDataTypes.UserPermissions> GetUserPermissions() {
            return base.Channel.GetUserPermissions();
        }
        
        public LorreTro.VirtualFirewall.CommonDataTypes.TenantInfo GetTenantInfo(System.Guid tenantId) {
            return base.Channel.GetTenantInfo(tenantId);
        }
        
        public void AddUser(LorreTro.VirtualFirewall.CommonDataTypes.CustomUser newUser, string pswdHash) {
            base.Channel.AddUser(newUser, pswdHash);
        }
        
        public void RemoveUser(System.Guid userId) {
            base.Channel.RemoveUser(userId);
        }
        
        public void SetUserPassword(System.Guid userId, string pswdHash) {
            base.Channel.SetUserPassword(userId, pswdHash);
        }
        #endregion Users & Tenants
        
        public System.Collections.Generic.List<string> GetSchedules(System.Guid vmId) {
            return base.Channel.GetSchedules(vmId);
        }
        
        public bool RemoveSchedule(System.Guid scheduleId) {
            return base.Channel.RemoveSchedule(scheduleId);
        }
        
        public bool SetSchedule(string scheduleSerialized) {
            return base.Channel.SetSchedule(scheduleSerialized);
        }

        #region Antivirus
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.AVLogRecord> GetAVLogs(System.Guid targetId, int count) {
            return base.Channel.GetAVLogs(targetId, count);
        }
        
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.QuarantineStorageRecord> GetAPLog(System.Guid targetId) {
            return base.Channel.GetAPLog(targetId);
        }
        
        public string PushAVCommand(System.Guid targetId, bool isHost, LorreTro.VirtualFirewall.CommonDataTypes.AVActionType avCommand) {
            return base.Channel.PushAVCommand(targetId, isHost, avCommand);
        }
        
        public LorreTro.VirtualFirewall.CommonDataTypes.HostDefinitionsInfo GetHostDefinitionsInfo(System.Guid targetId) {
            return base.Channel.GetHostDefinitionsInfo(targetId);
        }
        
        public LorreTro.VirtualFirewall.CommonDataTypes.AVUpdateSettings GetAVUpdateSettings() {
            return base.Channel.GetAVUpdateSettings();
        }
        
        public void SetAVUpdateSettings(LorreTro.VirtualFirewall.CommonDataTypes.AVUpdateSettings avSettings) {
            base.Channel.SetAVUpdateSettings(avSettings);
        }
        
        public void InstallApAgent(System.Guid vmId, bool install) {
            base.Channel.InstallApAgent(vmId, install);
        }
        
        public LorreTro.VirtualFirewall.CommonDataTypes.ApStatus GetApStatus(System.Guid vmId) {
            return base.Channel.GetApStatus(vmId);
        }
        
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.APStatusRecord> GetAPStatusRecords(System.Guid vmId) {
            return base.Channel.GetAPStatusRecords(vmId);
        }
        
        public void QuarantineAction(LorreTro.VirtualFirewall.CommonDataTypes.QuarantineStorageRecord record, int typeId) {
            base.Channel.QuarantineAction(record, typeId);
        }
        
        public void SetAVPolicy(LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork policy) {
            base.Channel.SetAVPolicy(policy);
        }
        
        public LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork GetPolicy() {
            return base.Channel.GetPolicy();
        }
        #endregion Antivirus
        
        #region RebootManager
        public LorreTro.VirtualFirewall.CommonDataTypes.VMRebootScheduler GetRebootScheduler(System.Guid vmId) {
            return base.Channel.GetRebootScheduler(vmId);
        }
        
        public bool AddRebootSchedulers(LorreTro.VirtualFirewall.CommonDataTypes.VMRebootScheduler scheduler) {
            return base.Channel.AddRebootSchedulers(scheduler);
        }
        
        public void UpdateRebootStatus(System.Guid vmId, System.Nullable<LorreTro.VirtualFirewall.CommonDataTypes.RebootRequired> rebootStatus, System.Nullable<System.DateTime> dateTime) {
            base.Channel.UpdateRebootStatus(vmId, rebootStatus, dateTime);
        }
        #endregion RebootManager
        
        public LorreTro.VirtualFirewall.CommonDataTypes.VMStatusEnum GetVMStatus(System.Guid vmId) {
            return base.Channel.GetVMStatus(vmId);
        }
        
        public void PingServer() {
            base.Channel.PingServer();
        }
        
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VMInformationDto> GetVMs(System.Guid hostId, int timeout) {
            return base.Channel.GetVMs(hostId, timeout);
        }

        #region HostsAndVMsFunctions
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VirtualizationObjectsData.HostData> GetHostsList() {
            return base.Channel.GetHostsList();
        }
        
        public LorreTro.VirtualFirewall.CommonDataTypes.VMLanEndpointInformation GetVMEndpointInfo(System.Guid vmId) {
            return base.Channel.GetVMEndpointInfo(vmId);
        }
        
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VirtualizationObjectsData.VirtualMachineStatus> GetVirtualMachineStatusList(System.Guid hostId) {
            return base.Channel.GetVirtualMachineStatusList(hostId);
        }
        #endregion HostsAndVMsFunctions
        
        #region Syslog
        public void SetSyslogSettings(LorreTro.VirtualFirewall.CommonDataTypes.SyslogSettings settings) {
            base.Channel.SetSyslogSettings(settings);
        }
        
        public LorreTro.VirtualFirewall.CommonDataTypes.SyslogSettings GetSyslogSettings() {
            return base.Channel.GetSyslogSettings();
        }
        #endregion Syslog
        
        #region License
        public LorreTro.VirtualFirewall.CommonDataTypes.LicenseSummaryInformation GetLicenseInformation() {
            return base.Channel.GetLicenseInformation();
        }
        
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.LicensePublicInformation> GetInstalledLicenses() {
            return base.Channel.GetInstalledLicenses();
        }
        
        public bool InstallLicense(string licenseContent) {
            return base.Channel.InstallLicense(licenseContent);
        }
        #endregion License
        
        public void SetManagementServersList(System.Collections.Generic.List<string> hostList) {
            base.Channel.SetManagementServersList(hostList);
        }
        
        public System.Collections.Generic.List<string> GetManagementServersList() {
            return base.Channel.GetManagementServersList();
        }
        
        public byte[] QueryConnections(LorreTro.VirtualFirewall.CommonDataTypes.ConnectionsTableRequest request, int maxConnections) {
            return base.Channel.QueryConnections(request, maxConnections);
        }

        #region Audit
        public System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.AuditEvent> GetAuditEvents(System.DateTime startDate, System.DateTime endDate) {
            return base.Channel.GetAuditEvents(startDate, endDate);
        }
        #endregion Audit
        
        public LorreTro.VirtualFirewall.CommonDataTypes.SmtpServerSettings GetSmtpServerSettings(System.Guid id) {
            return base.Channel.GetSmtpServerSettings(id);
        }
        
        public void SaveSmtpServerSettings(LorreTro.VirtualFirewall.CommonDataTypes.SmtpServerSettings data) {
            base.Channel.SaveSmtpServerSettings(data);
        }
    }
}

namespace LorreTro.VirtualFirewall.WCFClientHelper {
    public interface IRebootManagerConsole {
        LorreTro.VirtualFirewall.CommonDataTypes.VMRebootScheduler GetRebootScheduler(System.Guid vmId);
        void UpdateRebootStatus(System.Guid vmId, System.Nullable<LorreTro.VirtualFirewall.CommonDataTypes.RebootRequired> rebootStatus, System.Nullable<System.DateTime> dateTime);
    }

    public interface IScheduleManager {
        bool SetSchedule(LorreTro.VirtualFirewall.CommonDataTypes.Schedule schedule);
        
        bool RemoveSchedule(System.Guid scheduleId);
        
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Schedule> GetSchedules();
    }
}
