using System;
using System.Collections.Generic;
using System.ServiceModel;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.CommonData;
using static LorreTro.CommonHelpers.CommonNames;
using Port = LorreTro.VirtualFirewall.CommonDataTypes.Port;

namespace LorreTro.VirtualFirewall.vFWWCFLibrary
{
    /// <summary>
    /// The manager service's contract for the management console and the "vFirewall" commands:
    /// rules, configuration, machine states and settings, logs, scan schedules and antivirus
    /// commands of the host it runs on.
    /// </summary>
    [ServiceContract]
    public interface ISecurityManagerService
    {
        /// <summary>Guid.Empty for either id means no filter on it (Get-Rules).</summary>
        [OperationContract]
        List<Rule> GetRules(Guid vmId, Guid ruleId);

        /// <summary>Add-Ip-Rule, Add-ARP-Rule, Add-BroadcastIP-Rule; priority -1 puts it last.</summary>
        [OperationContract]
        Rule AddRule(RuleTypeName typeOfRule, Guid vmId, Guid ruleId, string name, string description, TrafficDirection direction,
            RuleAction action, ProtocolName protocol, List<Port> localPorts, List<Port> remotePorts, List<IPAddressEndpoint> ipAddresses,
            List<Guid> remoteVMs, List<MACAddressEndpoint> macAddresses, int priority, bool applyNow);

        /// <summary>Set-Rule: null values keep what the rule has; priority -1 keeps its place.</summary>
        [OperationContract]
        Rule ChangeRule(Guid ruleId, string name, string description, TrafficDirection? direction, RuleAction? action,
            ProtocolName? protocol, List<Port> localPorts, List<Port> remotePorts, List<IPAddressEndpoint> ipAddresses,
            List<Guid> remoteVMs, List<MACAddressEndpoint> macAddresses, int priority, bool applyNow);

        [OperationContract]
        bool RemoveRule(Guid ruleId, bool applyNow);

        /// <summary>A value of the service's appSettings; null if it has none.</summary>
        [OperationContract]
        string GetConfigParameter(string name);

        /// <summary>applyNow makes the service reload its settings.</summary>
        [OperationContract]
        void SetConfigParameter(string name, string value, bool applyNow);

        [OperationContract]
        void SetMonitoredHosts(List<string> monitoredHosts);

        /// <summary>Constant.AllMachinesId for every machine of the host.</summary>
        [OperationContract]
        Dictionary<Guid, VMState> GetStates(Guid vmId);

        [OperationContract]
        Dictionary<Guid, bool> GetVMMonitoring();

        [OperationContract]
        void SetVMMonitoring(List<Guid> vmIds, bool enable);

        [OperationContract]
        Dictionary<Guid, bool> GetAVCheckState();

        [OperationContract]
        void SetAVCheckState(Guid vmId, bool enable);

        [OperationContract]
        VMSettings GetVMSettings(Guid vmId);

        /// <summary>Null values keep the machine's setting.</summary>
        [OperationContract]
        VMSettings SetVMSettings(Guid vmId, LogLevel? logLevel, int? logRetentionDays, int? logRecordsCount);

        [OperationContract]
        List<VFWEvent> GetLogRecords(Guid vmId);

        [OperationContract]
        List<Schedule> GetSchedules();

        [OperationContract]
        void SetSchedule(Schedule schedule);

        [OperationContract]
        void RemoveSchedules(Guid scheduleId);

        /// <summary>
        /// Start, Stop, Pause, Resume or Query a scan of a machine, or of the host; returns the
        /// antivirus service's state, null if it did not answer.
        /// </summary>
        [OperationContract]
        string PushAVCommand(Guid objectId, bool host, string command, string[] settings);

        [OperationContract]
        List<AVLogRecord> GetAVLog(Guid objectId);
    }
}
