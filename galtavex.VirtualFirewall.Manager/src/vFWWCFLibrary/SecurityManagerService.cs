using System;
using System.Collections.Generic;
using System.Linq;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.CommonData;
using LorreTro.RulesManagement;
using static LorreTro.CommonHelpers.CommonNames;
using Port = LorreTro.VirtualFirewall.CommonDataTypes.Port;

namespace LorreTro.VirtualFirewall.vFWWCFLibrary
{
    /// <summary>
    /// Serves the contract from the rules database and the service's configuration file.
    /// </summary>
    public class SecurityManagerService : ISecurityManagerService
    {
        public List<Rule> GetRules(Guid vmId, Guid ruleId)
        {
            return RulesManagementAPI.GetRules(vmId, ruleId);
        }

        public Rule AddRule(RuleTypeName typeOfRule, Guid vmId, Guid ruleId, string name, string description, TrafficDirection direction,
            RuleAction action, ProtocolName protocol, List<Port> localPorts, List<Port> remotePorts, List<IPAddressEndpoint> ipAddresses,
            List<Guid> remoteVMs, List<MACAddressEndpoint> macAddresses, int priority, bool applyNow)
        {
            return RulesManagementAPI.AddRule(typeOfRule, vmId, ruleId, name, description, direction, action, protocol,
                localPorts, remotePorts, ipAddresses, remoteVMs, macAddresses, priority, applyNow);
        }

        public Rule ChangeRule(Guid ruleId, string name, string description, TrafficDirection? direction, RuleAction? action,
            ProtocolName? protocol, List<Port> localPorts, List<Port> remotePorts, List<IPAddressEndpoint> ipAddresses,
            List<Guid> remoteVMs, List<MACAddressEndpoint> macAddresses, int priority, bool applyNow)
        {
            return RulesManagementAPI.ChangeRule(ruleId, name, description, direction, action, protocol,
                localPorts, remotePorts, ipAddresses, remoteVMs, macAddresses, priority, applyNow);
        }

        public bool RemoveRule(Guid ruleId, bool applyNow)
        {
            return RulesManagementAPI.RemoveRule(ruleId, applyNow);
        }

        public string GetConfigParameter(string name)
        {
            return RulesManagementAPI.GetServiceParameter(name);
        }

        public void SetConfigParameter(string name, string value, bool applyNow)
        {
            RulesManagementAPI.SetServiceParameters(new Dictionary<string, string> { { name, value } });
            if (applyNow)
            {
                RulesManagementAPI.SendGlobalSettingsChangedNotification();
            }
        }

        public void SetMonitoredHosts(List<string> monitoredHosts)
        {
            RulesManagementAPI.SetServiceHosts(monitoredHosts);
        }

        public Dictionary<Guid, VMState> GetStates(Guid vmId)
        {
            return RulesManagementAPI.GetVMStates(vmId);
        }

        public Dictionary<Guid, bool> GetVMMonitoring()
        {
            return RulesManagementAPI.GetCheckState(Constant.AllMachinesId, VMStates.MonitoringState);
        }

        public void SetVMMonitoring(List<Guid> vmIds, bool enable)
        {
            RulesManagementAPI.SetState(vmIds.ToArray(), enable, VMStates.MonitoringState);
        }

        public Dictionary<Guid, bool> GetAVCheckState()
        {
            return RulesManagementAPI.GetCheckState(Constant.AllMachinesId, VMStates.AVCheckState);
        }

        public void SetAVCheckState(Guid vmId, bool enable)
        {
            RulesManagementAPI.SetState(vmId, enable, VMStates.AVCheckState);
        }

        public VMSettings GetVMSettings(Guid vmId)
        {
            return RulesManagementAPI.GetVMSetting(vmId);
        }

        public VMSettings SetVMSettings(Guid vmId, LogLevel? logLevel, int? logRetentionDays, int? logRecordsCount)
        {
            return RulesManagementAPI.SetVMSettings(vmId, logRetentionDays, logRecordsCount, logLevel);
        }

        public List<VFWEvent> GetLogRecords(Guid vmId)
        {
            return RulesManagementAPI.GetLogEvents(vmId);
        }

        public List<Schedule> GetSchedules()
        {
            return RulesManagementAPI.GetSchedules(Constant.AllMachinesId);
        }

        public void SetSchedule(Schedule schedule)
        {
            RulesManagementAPI.SetSchedule(schedule);
        }

        public void RemoveSchedules(Guid scheduleId)
        {
            RulesManagementAPI.RemoveSchedules(scheduleId);
        }

        public string PushAVCommand(Guid objectId, bool host, string command, string[] settings)
        {
            return host ? RulesManagementAPI.PerformHostAVAction(objectId, command, settings)
                : RulesManagementAPI.PerformAVAction(objectId, command, settings);
        }

        public List<AVLogRecord> GetAVLog(Guid objectId)
        {
            return RulesManagementAPI.GetAVLogRecord(objectId);
        }
    }
}
