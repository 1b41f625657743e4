using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonDataTypes.VirtualizationObjectsData;
using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;

namespace LorreTro.VirtualFirewall.WCFClientHelper.ManagementServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "ManagementServiceReference.IManagementWCFService")]
    public interface IManagementWCFService
    {
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetVMRules", ReplyAction = "http://tempuri.org/IManagementWCFService/GetVMRulesResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Rule> GetVMRules(System.Guid vmId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/AddARPRule", ReplyAction = "http://tempuri.org/IManagementWCFService/AddARPRuleResponse")]
        bool AddARPRule(System.Guid vmId, System.Guid ruleId, string ruleName, string ruleDescription, LorreTro.VirtualFirewall.CommonDataTypes.RuleAction action, LorreTro.VirtualFirewall.CommonDataTypes.TrafficDirection direction, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IPAddressEndpoint> ipAddresses, System.Collections.Generic.List<System.Guid> remoteVMIds, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.MACAddressEndpoint> macAddresses, bool applyNow);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/AddIPRule", ReplyAction = "http://tempuri.org/IManagementWCFService/AddIPRuleResponse")]
        bool AddIPRule(System.Guid vmId, System.Guid ruleId, string ruleName, string ruleDescription, LorreTro.VirtualFirewall.CommonDataTypes.RuleAction action, LorreTro.VirtualFirewall.CommonDataTypes.TrafficDirection direction, LorreTro.VirtualFirewall.CommonDataTypes.Protocol protocol, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IPAddressEndpoint> ipAddresses, System.Collections.Generic.List<System.Guid> remoteVMIds, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.MACAddressEndpoint> macAddresses, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Port> localPorts, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Port> remotePorts, LorreTro.VirtualFirewall.CommonDataTypes.TargetAddressType targetAddressType, bool applyNow);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/AddRulesRange", ReplyAction = "http://tempuri.org/IManagementWCFService/AddRulesRangeResponse")]
        bool AddRulesRange(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Rule> rulesRange);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/ChangeRule", ReplyAction = "http://tempuri.org/IManagementWCFService/ChangeRuleResponse")]
        bool ChangeRule(System.Guid ruleId, string ruleName, string ruleDescription, LorreTro.VirtualFirewall.CommonDataTypes.RuleAction? action, LorreTro.VirtualFirewall.CommonDataTypes.TrafficDirection? direction, LorreTro.VirtualFirewall.CommonDataTypes.Protocol? protocol, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IPAddressEndpoint> ipAddresses, System.Collections.Generic.List<System.Guid> remoteVMIds, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.MACAddressEndpoint> macAddresses, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Port> localPorts, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.Port> remotePorts, LorreTro.VirtualFirewall.CommonDataTypes.TargetAddressType? targetAddressType, bool applyNow);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/RemoveRule", ReplyAction = "http://tempuri.org/IManagementWCFService/RemoveRuleResponse")]
        bool RemoveRule(System.Guid ruleId, bool applyNow);

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/RemoveRulesRange", ReplyAction = "http://tempuri.org/IManagementWCFService/RemoveRulesRangeResponse")]
        bool RemoveRulesRange(System.Collections.Generic.List<System.Guid> rulesIdRange, bool applyNow);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetVMSettings", ReplyAction = "http://tempuri.org/IManagementWCFService/GetVMSettingsResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.VMSettings GetVMSettings(System.Guid vmId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SetVMSettings", ReplyAction = "http://tempuri.org/IManagementWCFService/SetVMSettingsResponse")]
        bool SetVMSettings(System.Guid vmId, LorreTro.VirtualFirewall.CommonDataTypes.VMSettings newSettings);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetVMCommonInfo", ReplyAction = "http://tempuri.org/IManagementWCFService/GetVMCommonInfoResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.VMCommonInformation GetVMCommonInfo(System.Guid vmId);

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetVMGroups", ReplyAction = "http://tempuri.org/IManagementWCFService/GetVMGroupsResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VMGroup> GetVMGroups(System.Guid ownerId);

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetVMGroup", ReplyAction = "http://tempuri.org/IManagementWCFService/GetVMGroupResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.VMGroup GetVMGroup(System.Guid groupId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetVMGroupMembers", ReplyAction = "http://tempuri.org/IManagementWCFService/GetVMGroupMembersResponse")]
        System.Collections.Generic.List<System.Guid> GetVMGroupMembers(System.Guid groupId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/AddVMGroup", ReplyAction = "http://tempuri.org/IManagementWCFService/AddVMGroupResponse")]
        void AddVMGroup(string name, System.Guid owner, string description);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/ChangeVMGroup", ReplyAction = "http://tempuri.org/IManagementWCFService/ChangeVMGroupResponse")]
        void ChangeVMGroup(System.Guid groupId, string name, string description);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/RemoveVMGroup", ReplyAction = "http://tempuri.org/IManagementWCFService/RemoveVMGroupResponse")]
        void RemoveVMGroup(System.Guid groupId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetVMGroupList", ReplyAction = "http://tempuri.org/IManagementWCFService/GetVMGroupListResponse")]
        System.Collections.Generic.List<System.Guid> GetVMGroupList(System.Guid vmId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SetVMGroupList", ReplyAction = "http://tempuri.org/IManagementWCFService/SetVMGroupListResponse")]
        void SetVMGroupList(System.Guid vmId, System.Collections.Generic.List<System.Guid> groupList);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetRuleGroups", ReplyAction = "http://tempuri.org/IManagementWCFService/GetRuleGroupsResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.RuleGroup> GetRuleGroups(System.Guid ownerId, LorreTro.VirtualFirewall.CommonDataTypes.RuleGroup.RuleGroupType groupType);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetRuleGroup", ReplyAction = "http://tempuri.org/IManagementWCFService/GetRuleGroupResponse")]
        [ServiceKnownType(typeof(LorreTro.VirtualFirewall.CommonDataTypes.VMGroup))]
        LorreTro.VirtualFirewall.CommonDataTypes.RuleGroup GetRuleGroup(System.Guid Id);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/AddRuleGroup", ReplyAction = "http://tempuri.org/IManagementWCFService/AddRuleGroupResponse")]
        void AddRuleGroup(string name, string description, System.Guid owner, LorreTro.VirtualFirewall.CommonDataTypes.RuleGroup.RuleGroupType groupType);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/ChangeRuleGroup", ReplyAction = "http://tempuri.org/IManagementWCFService/ChangeRuleGroupResponse")]
        void ChangeRuleGroup(System.Guid Id, string name, string description);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/RemoveRuleGroup", ReplyAction = "http://tempuri.org/IManagementWCFService/RemoveRuleGroupResponse")]
        void RemoveRuleGroup(System.Guid Id);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetVMState", ReplyAction = "http://tempuri.org/IManagementWCFService/GetVMStateResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.VMState GetVMState(System.Guid vmId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetVMStates", ReplyAction = "http://tempuri.org/IManagementWCFService/GetVMStatesResponse")]
        System.Collections.Generic.Dictionary<System.Guid, LorreTro.VirtualFirewall.CommonDataTypes.VMState> GetVMStates(System.Collections.Generic.List<System.Guid> vmIDs);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SetVMRangeState", ReplyAction = "http://tempuri.org/IManagementWCFService/SetVMRangeStateResponse")]
        void SetVMRangeState(System.Collections.Generic.Dictionary<System.Guid, bool> states, LorreTro.VirtualFirewall.CommonDataTypes.VMStates stateType);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SetVMAVState", ReplyAction = "http://tempuri.org/IManagementWCFService/SetVMAVStateResponse")]
        bool SetVMAVState(System.Guid vmId, bool newState);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SetVMMonitoringState", ReplyAction = "http://tempuri.org/IManagementWCFService/SetVMMonitoringStateResponse")]
        bool SetVMMonitoringState(System.Guid vmId, bool newState);

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetFilteringEvents", ReplyAction = "http://tempuri.org/IManagementWCFService/GetFilteringEventsResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VFWEvent> GetFilteringEvents(System.Guid vmId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetFilteringEventsWithParameters", ReplyAction = "http://tempuri.org/IManagementWCFService/GetFilteringEventsWithParametersResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VFWEvent> GetFilteringEventsWithParameters(System.Guid vmId, System.DateTime startDate, int maxCount);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetIDSLog", ReplyAction = "http://tempuri.org/IManagementWCFService/GetIDSLogResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IDSEvent> GetIDSLog(System.Guid vmId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetIDSLogWithFilter", ReplyAction = "http://tempuri.org/IManagementWCFService/GetIDSLogWithFilterResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.IDSEvent> GetIDSLogWithFilter(System.Guid vmId, System.DateTime startDate, System.DateTime endDate, int priority, int maxCount);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetMonitoredHostsList", ReplyAction = "http://tempuri.org/IManagementWCFService/GetMonitoredHostsListResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings> GetMonitoredHostsList();
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/AddHostsToMonitoring", ReplyAction = "http://tempuri.org/IManagementWCFService/AddHostsToMonitoringResponse")]
        void AddHostsToMonitoring(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings> newHostSettings);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SetMonitoredHostsList", ReplyAction = "http://tempuri.org/IManagementWCFService/SetMonitoredHostsListResponse")]
        void SetMonitoredHostsList(System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.HostConnectionSettings> newHostsList);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/RemoveMonitoredHost", ReplyAction = "http://tempuri.org/IManagementWCFService/RemoveMonitoredHostResponse")]
        void RemoveMonitoredHost(System.Guid hostId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/LoginCustomUser", ReplyAction = "http://tempuri.org/IManagementWCFService/LoginCustomUserResponse")]
        bool LoginCustomUser(string userName, string tenantName, string pswdHash);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetAllTenants", ReplyAction = "http://tempuri.org/IManagementWCFService/GetAllTenantsResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.TenantInfo> GetAllTenants();
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/AddTenant", ReplyAction = "http://tempuri.org/IManagementWCFService/AddTenantResponse")]
        void AddTenant(string tenantName, System.Guid id, System.Collections.Generic.List<System.Guid> tenantMembers);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/ChangeTenant", ReplyAction = "http://tempuri.org/IManagementWCFService/ChangeTenantResponse")]
        void ChangeTenant(LorreTro.VirtualFirewall.CommonDataTypes.TenantInfo tenant);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/RemoveTenant", ReplyAction = "http://tempuri.org/IManagementWCFService/RemoveTenantResponse")]
        void RemoveTenant(System.Guid tenantId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetTenantUsers", ReplyAction = "http://tempuri.org/IManagementWCFService/GetTenantUsersResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.UserPermissions> GetTenantUsers(System.Guid tenantId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetAllUsers", ReplyAction = "http://tempuri.org/IManagementWCFService/GetAllUsersResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.CustomUser> GetAllUsers();
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SetUserPermissions", ReplyAction = "http://tempuri.org/IManagementWCFService/SetUserPermissionsResponse")]
        void SetUserPermissions(System.Guid tenantId, System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.UserPermissions> permissions);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetUserPermissions", ReplyAction = "http://tempuri.org/IManagementWCFService/GetUserPermissionsResponse")]
        System.Collections.Generic.Dictionary<System.Guid, LorreTro.VirtualFirewall.CommonDataTypes.UserPermissions> GetUserPermissions();
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetTenantInfo", ReplyAction = "http://tempuri.org/IManagementWCFService/GetTenantInfoResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.TenantInfo GetTenantInfo(System.Guid tenantId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/AddUser", ReplyAction = "http://tempuri.org/IManagementWCFService/AddUserResponse")]
        void AddUser(LorreTro.VirtualFirewall.CommonDataTypes.CustomUser newUser, string pswdHash);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/RemoveUser", ReplyAction = "http://tempuri.org/IManagementWCFService/RemoveUserResponse")]
        void RemoveUser(System.Guid userId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SetUserPassword", ReplyAction = "http://tempuri.org/IManagementWCFService/SetUserPasswordResponse")]
        void SetUserPassword(System.Guid userId, string pswdHash);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetSchedules", ReplyAction = "http://tempuri.org/IManagementWCFService/GetSchedulesResponse")]
        System.Collections.Generic.List<string> GetSchedules(System.Guid vmId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/RemoveSchedule", ReplyAction = "http://tempuri.org/IManagementWCFService/RemoveScheduleResponse")]
        bool RemoveSchedule(System.Guid scheduleId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SetSchedule", ReplyAction = "http://tempuri.org/IManagementWCFService/SetScheduleResponse")]
        bool SetSchedule(string scheduleSerialized);

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetAVLogs", ReplyAction = "http://tempuri.org/IManagementWCFService/GetAVLogsResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.AVLogRecord> GetAVLogs(System.Guid targetId, int count);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetAPLog", ReplyAction = "http://tempuri.org/IManagementWCFService/GetAPLogResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.QuarantineStorageRecord> GetAPLog(System.Guid targetId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/PushAVCommand", ReplyAction = "http://tempuri.org/IManagementWCFService/PushAVCommandResponse")]
        string PushAVCommand(System.Guid targetId, bool isHost, LorreTro.VirtualFirewall.CommonDataTypes.AVActionType avCommand);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetHostDefinitionsInfo", ReplyAction = "http://tempuri.org/IManagementWCFService/GetHostDefinitionsInfoResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.HostDefinitionsInfo GetHostDefinitionsInfo(System.Guid targetId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetAVUpdateSettings", ReplyAction = "http://tempuri.org/IManagementWCFService/GetAVUpdateSettingsResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.AVUpdateSettings GetAVUpdateSettings();
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SetAVUpdateSettings", ReplyAction = "http://tempuri.org/IManagementWCFService/SetAVUpdateSettingsResponse")]
        void SetAVUpdateSettings(LorreTro.VirtualFirewall.CommonDataTypes.AVUpdateSettings avSettings);

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/InstallApAgent", ReplyAction = "http://tempuri.org/IManagementWCFService/InstallApAgentResponse")]
        void InstallApAgent(System.Guid vmId, bool install);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetApStatus", ReplyAction = "http://tempuri.org/IManagementWCFService/GetApStatusResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.ApStatus GetApStatus(System.Guid vmId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetAPStatusRecords", ReplyAction = "http://tempuri.org/IManagementWCFService/GetAPStatusRecordsResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.APStatusRecord> GetAPStatusRecords(System.Guid vmId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/QuarantineAction", ReplyAction = "http://tempuri.org/IManagementWCFService/QuarantineActionResponse")]
        void QuarantineAction(LorreTro.VirtualFirewall.CommonDataTypes.QuarantineStorageRecord record, int typeId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SetAVPolicy", ReplyAction = "http://tempuri.org/IManagementWCFService/SetAVPolicyResponse")]
        void SetAVPolicy(LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork policy);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetPolicy", ReplyAction = "http://tempuri.org/IManagementWCFService/GetPolicyResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes.UpdatePolicyDeferredWork GetPolicy();
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetRebootScheduler", ReplyAction = "http://tempuri.org/IManagementWCFService/GetRebootSchedulerResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.VMRebootScheduler GetRebootScheduler(System.Guid vmId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/AddRebootSchedulers", ReplyAction = "http://tempuri.org/IManagementWCFService/AddRebootSchedulersResponse")]
        bool AddRebootSchedulers(LorreTro.VirtualFirewall.CommonDataTypes.VMRebootScheduler scheduler);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/UpdateRebootStatus", ReplyAction = "http://tempuri.org/IManagementWCFService/UpdateRebootStatusResponse")]
        void UpdateRebootStatus(System.Guid vmId, LorreTro.VirtualFirewall.CommonDataTypes.RebootRequired? rebootStatus, System.DateTime? dateTime);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetVMStatus", ReplyAction = "http://tempuri.org/IManagementWCFService/GetVMStatusResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.VMStatusEnum GetVMStatus(System.Guid vmId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/PingServer", ReplyAction = "http://tempuri.org/IManagementWCFService/PingServerResponse")]
        void PingServer();

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetVMs", ReplyAction = "http://tempuri.org/IManagementWCFService/GetVMsResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VMInformationDto> GetVMs(System.Guid hostId, int timeout);

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetHostsList", ReplyAction = "http://tempuri.org/IManagementWCFService/GetHostsListResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VirtualizationObjectsData.HostData> GetHostsList();

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetVMEndpointInfo", ReplyAction = "http://tempuri.org/IManagementWCFService/GetVMEndpointInfoResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.VMLanEndpointInformation GetVMEndpointInfo(System.Guid vmId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetVirtualMachineStatusList", ReplyAction = "http://tempuri.org/IManagementWCFService/GetVirtualMachineStatusListResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.VirtualizationObjectsData.VirtualMachineStatus> GetVirtualMachineStatusList(System.Guid hostId);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SetSyslogSettings", ReplyAction = "http://tempuri.org/IManagementWCFService/SetSyslogSettingsResponse")]
        void SetSyslogSettings(LorreTro.VirtualFirewall.CommonDataTypes.SyslogSettings settings);

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetSyslogSettings", ReplyAction = "http://tempuri.org/IManagementWCFService/GetSyslogSettingsResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.SyslogSettings GetSyslogSettings();
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetLicenseInformation", ReplyAction = "http://tempuri.org/IManagementWCFService/GetLicenseInformationResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.LicenseSummaryInformation GetLicenseInformation();
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetInstalledLicenses", ReplyAction = "http://tempuri.org/IManagementWCFService/GetInstalledLicensesResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.LicensePublicInformation> GetInstalledLicenses();
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/InstallLicense", ReplyAction = "http://tempuri.org/IManagementWCFService/InstallLicenseResponse")]
        bool InstallLicense(string licenseContent);

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SetManagementServersList", ReplyAction = "http://tempuri.org/IManagementWCFService/SetManagementServersListResponse")]
        void SetManagementServersList(System.Collections.Generic.List<string> hostList);

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetManagementServersList", ReplyAction = "http://tempuri.org/IManagementWCFService/GetManagementServersListResponse")]
        System.Collections.Generic.List<string> GetManagementServersList();

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/QueryConnections", ReplyAction = "http://tempuri.org/IManagementWCFService/QueryConnectionsResponse")]
        byte[] QueryConnections(LorreTro.VirtualFirewall.CommonDataTypes.ConnectionsTableRequest request, int maxConnections);

        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetAuditEvents", ReplyAction = "http://tempuri.org/IManagementWCFService/GetAuditEventsResponse")]
        System.Collections.Generic.List<LorreTro.VirtualFirewall.CommonDataTypes.AuditEvent> GetAuditEvents(System.DateTime startDate, System.DateTime endDate);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/GetSmtpServerSettings", ReplyAction = "http://tempuri.org/IManagementWCFService/GetSmtpServerSettingsResponse")]
        LorreTro.VirtualFirewall.CommonDataTypes.SmtpServerSettings GetSmtpServerSettings(System.Guid id);
    
        [OperationContract(Action = "http://tempuri.org/IManagementWCFService/SaveSmtpServerSettings", ReplyAction = "http://tempuri.org/IManagementWCFService/SaveSmtpServerSettingsResponse")]
        void SaveSmtpServerSettings(LorreTro.VirtualFirewall.CommonDataTypes.SmtpServerSettings data);
    }
}
