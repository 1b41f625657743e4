/*
 * Exposes static entry points for managing per-VM firewall rules, VM monitoring state and
 * settings, event and antivirus logs, trend data, schedules and the service's XML configuration.
 * Most database methods open their own short-lived data context (RulesModel, VMStateModel,
 * LogModel, AVLogModel or MonitoringModel) in a using block and dispose it before returning, so
 * nothing is kept between calls. Changes that running components must pick up are followed by a
 * message on a named pipe through PipeHelper. Antivirus actions go the other way: a query is sent
 * and the caller blocks until a reply arrives on a pipe opened just for that call. Configuration
 * edits load the service config file that sits beside this assembly, change it as an XmlDocument
 * and write it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.Xml;
using System.Net;

using LorreTro.CommonHelpers;
using static LorreTro.CommonHelpers.CommonNames;
using LorreTro.CommonHelpers.CommonData;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using Port = LorreTro.VirtualFirewall.CommonDataTypes.Port;

namespace LorreTro.RulesManagement
{
    /// <summary>
    /// Every member is static and no field holds changeable data, so callers never create an
    /// instance and calls share nothing but the database, the config file and the pipes.
    /// </summary>
    public class RulesManagementAPI
    {
        #region oldRulesManagemen
        /// <summary>
        /// Numeric values, traced from the declarations: Invalid and Unknown are -1, Ready is 0,
        /// Running 1, Paused 2, Completed and Stopped both 3, and Disabled follows Stopped, so it
        /// is 4.
        /// </summary>
        public enum VFAVState
        {
            Invalid = -1,
            Ready = 0,
            Running, 
            Paused,
            Completed,
            // Names the antivirus scheduler reads: no reply, and a scan that was stopped or ran to
            // its end (the engine reports both as Completed). Nothing replies Disabled.
            Unknown = Invalid,
            Stopped = Completed,
            Disabled
        }

        private const String All = "All";
        /// <summary>
        /// Matched case-insensitively in ParseRuleType as the text that means both directions.
        /// </summary>
        private const String Any = "Any";
        private const String Auto = "Auto";

        /// <summary>
        /// This is an API used to Add a Rule to the Database stored in Virtual Firewall.
        /// </summary>
        /// <param name="TypeOfRule">Type of Rule, can be "Performance" or "Security".</param>
        /// <param name="VMId">This is a valid already defined Virtual Machine ID.</param>
        /// <param name="Name">A user friendly name. Accepted strings are ^[\w\s\\\!\(\)-]*$</param>
        /// <param name="Description">Accepted strings are ^[\w\s\\\!\(\)-]*$</param>
        /// <param name="RuleDirection">Direction of Rule: inbound, outbound or both (TrafficDirection.Inbound, TrafficDirection.Outbound, TrafficDirection.Any)</param>
        /// <param name="Action">Action to take when traffic is detected, i.e.: Allow, Deny or Auditory</param>
        /// <param name="Protocol">Protocol to set rule against, i.e. TCP, UDP, ICMP, IGMP, or All</param>
        /// <param name="LocalPorts">Local ports to associate the rule with.</param>
        /// <param name="RemotePorts">Remote ports to associate the rule with.</param>
        /// <param name="IPAddresses">IP Addresses to associate the rule with.</param>
        /// <param name="RemoteVMs">Remote VMs (within the Virtual Firewall structure VMList) to associate the rule with (can be an empty array)</param>
        /// <param name="MACAddresses">MAC Addresses to associate the rule with (can be an empty array).</param>
        /// <param name="Priority">A counting priority to a rule, can be from 1 to int.MaxValue</param>
        /// <returns>returns the rule, after verification successful.</returns>
        public static Rule AddRule(
            RuleTypeName TypeOfRule,
            Guid VMId,
            Guid ruleId,
            String Name,
            String Description,
            TrafficDirection RuleDirection,
            RuleAction Action,
            ProtocolName Protocol,
            IEnumerable<Port> LocalPorts,
            IEnumerable<Port> RemotePorts,
            IEnumerable<IPAddressEndpoint> IPAddresses,
            IEnumerable<Guid> RemoteVMs,
            IEnumerable<MACAddressEndpoint> MACAddresses,
            int Priority,
            bool ApplyNow)
        {
            // Guid.Empty asks for a fresh identifier; any other value is kept, so a caller can
            // re-add a rule under a known id.
            Guid id = ruleId == Guid.Empty ? Guid.NewGuid() : ruleId;
            Rule newRule = new Rule(id);
            newRule.TypeOfRule = TypeOfRule;
            newRule.VMId = VMId;
            newRule.Name = Name;
            newRule.Description = Description;
            newRule.Direction = RuleDirection;
            newRule.Action = Action;
            newRule.Protocol = Protocol;
            // A null collection leaves whatever the new Rule starts with, while a non-null one,
            // even an empty one, is copied into a new list so later changes to the caller's
            // sequence do not reach the rule.
            if (LocalPorts != null)
            {
                newRule.LocalPorts = new List<Port>(LocalPorts);
            }
            if (RemotePorts != null)
            {
                newRule.RemotePorts = new List<Port>(RemotePorts);
            }
            if (IPAddresses != null)
            {
                newRule.SetRemoteIP(IPAddresses);
            }
            if (MACAddresses != null)
            {
                newRule.SetRemoteMAC(MACAddresses);
            }
            if (RemoteVMs != null)
            {
                newRule.RemoteVMs = new List<Guid>(RemoteVMs);
            }

            // add/update rule in to database
            using (var service = new RulesModel())
            {
                // The rule's Priority is taken from the value RulesModel.AddRule returns, not from
                // the Priority argument, so the returned Rule reflects what was stored.
                newRule.Priority = service.AddRule(VMId, newRule, Priority, ApplyNow);
            }
            return newRule;
        }

        /// <summary>
        /// Deletes everything stored for one VM: its rules, its state and settings rows, and its
        /// event log, then tells listeners once that the rules changed.
        /// </summary>
        public static void RemoveVMData(Guid vmId)
        {
            try
            {
                // remove all rules
                List<Rule> rules = GetRules(vmId, Guid.Empty);
                // Each rule is removed with ApplyNow false, so deletion does not push an update
                // per rule; the single notification after the state removal covers them all.
                if (rules.Count > 0)
                {
                    foreach (Rule rule in rules)
                    {
                        RemoveRule(rule.Id, false);
                    }
                }

                using (var stateCntx = new VMStateModel())
                {
                    // remove VM state from database
                    stateCntx.RemoveState(vmId);
                    // remove VM settings from database
                    stateCntx.RemoveVMSettings(vmId);
                    // The state and settings removals are committed together here, before the
                    // notification, so a listener that reacts to it no longer finds the VM's
                    // state.
                    stateCntx.SubmitChanges();
                }

                // Guid.Empty is passed as the rule id here, the same way LoadSavedVMSettings
                // signals a change to all of a VM's rules at once.
                RulesModel.SendUpdateRulesNotification(vmId, Guid.Empty);

                using (var logCntx = new LogModel())
                {
                    logCntx.ClearVMLog(vmId);
                }
            }
            catch (Exception ex)
            {
                // Every failure is passed to the exception policy and then rethrown, so a partial
                // removal still surfaces to the caller.
                ExceptionPolicy.HandleException(ex);
                throw;
            }
        }


        /// <summary>
        /// This is an API used to remove a rule from the Database stored in Virtual Firewall.
        /// </summary>
        /// <param name="RuleId">This is a valid already defined Rule ID.</param>
        /// <returns>Return a Boolean value when the rule is removed from the database without error.</returns>
        public static bool RemoveRule(Guid RuleId, bool ApplyNow)
        {
            // The flag only stays false if DeleteRule throws, and that path rethrows, so a value
            // that is returned is always true.
            bool success = false;
            try
            {
                using (var service = new RulesModel())
                {
                    service.DeleteRule(RuleId, ApplyNow);
                }
                success = true;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
                throw;
            }

            return success;
        }

        /// <summary>
        /// Partial update: a null string, a nullable enum without a value or a null collection
        /// leaves that field unchanged, while an empty collection clears it. Priority is not
        /// nullable and is always passed to RulesModel.ChangeRule.
        /// </summary>
        public static Rule ChangeRule(Guid RuleId, string Name, string Description,
            TrafficDirection? RuleType, RuleAction? Action, ProtocolName? Protocol,
            IEnumerable<Port> LocalPorts, IEnumerable<Port> RemotePorts,
            IEnumerable<IPAddressEndpoint> IPAddresses, IEnumerable<Guid> RemoteVMs,
            IEnumerable<MACAddressEndpoint> MacAddresses, int Priority,
            bool ApplyNow)
        {
            using (var service = new RulesModel())
            {
                Rule rule = service.GetRule(RuleId);
                // An unknown id throws ArgumentException with the id's text as the parameter name,
                // before any field is touched.
                if (rule == null)
                    throw new ArgumentException("Rule not found", RuleId.ToString());

                if (Name != null)
                    rule.Name = Name;

                if (Description != null)
                    rule.Description = Description;

                if (RuleType.HasValue)
                    rule.Direction = RuleType.Value;

                if (Action.HasValue)
                    rule.Action = Action.Value;

                if (Protocol.HasValue)
                    rule.Protocol = Protocol.Value;

                if (LocalPorts != null)
                {
                    rule.LocalPorts = new List<Port>(LocalPorts);
                }

                if (RemotePorts != null)
                {
                    rule.RemotePorts = new List<Port>(RemotePorts);
                }

                if (IPAddresses != null)
                {
                    rule.SetRemoteIP(IPAddresses);
                }

                if (MacAddresses != null)
                {
                    rule.SetRemoteMAC(MacAddresses);
                }

                if (RemoteVMs != null)
                {
                    rule.RemoteVMs = new List<Guid>(RemoteVMs);
                }

                // The rule is saved through the same context it was read from, and its Priority is
                // replaced by the value ChangeRule returns.
                rule.Priority = service.ChangeRule(rule, Priority, ApplyNow);
                return rule;
            }
        }

        /// <summary>
        /// This is an API to use to log an event in the database stored within Virtual Firewall
        /// </summary>
        /// <param name="newEvent"></param>
        public static void AddLogEvent(VFWEvent newEvent)
        {
            // Failures go to the exception policy and are not rethrown, so logging never stops the
            // caller; a lost event is not reported back.
            try
            {
                using (LogModel logModel = new LogModel())
                {
                    logModel.AddLogEvent(newEvent);
                }

            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
            }
        }

        /// <summary>
        /// Same behaviour as AddLogEvent, but the whole list is handed to one LogModel call inside
        /// a single context.
        /// </summary>
        public static void AddLogEventList(List<VFWEvent> newEvents)
        {
            try
            {
                using (LogModel logModel = new LogModel())
                {
                    logModel.AddLogEventList(newEvents);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
            }
        }

        /// <summary>
        /// Antivirus records use their own AVLogModel store; failures are handled by the policy and
        /// swallowed, as with the event log.
        /// </summary>
        public static void AddAVLogRecord(AVLogRecord newRecord)
        {
            try
            {
                using (AVLogModel logModel = new AVLogModel())
                {
                    logModel.AddLogRecord(newRecord);
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
            }
        }

        /// <summary>
        /// Returns all of the AV log records stored for the given VM
        /// </summary>
        /// <param name="vmId">VM ID</param>
        /// <returns></returns>
        public static List<AVLogRecord> GetAVLogRecord(Guid vmId)
        {
            using (AVLogModel db = new AVLogModel())
            {
                IEnumerable<AVLogRecord> records = db.GetLogRecords(vmId);
                // The query is materialised with ToList before the context is disposed; returning
                // the lazy sequence would leave it bound to a disposed context.
                return records.ToList();
            }
        }

        /// <summary>
        /// Returns all of the log events stored for the given VM
        /// </summary>
        /// <param name="vmId">VM ID</param>
        /// <returns></returns>
        public static List<VFWEvent> GetLogEvents(Guid vmId)
        {
            using (LogModel db = new LogModel())
            {
                // ToList runs the query while the LogModel is still open, for the same reason as
                // GetAVLogRecord.
                return db.GetEvents(vmId).ToList();
            }
        }

        /// <summary>
        /// Returns Rules from the Virtual Firewall's Database.
        /// </summary>
        /// <param name="VMId">Could be a VM ID or Guid.Empty for all rules</param>
        /// <param name="RuleId">Could be a Rule Id or Guid.Empty for all rules</param>
        /// <returns>This returns the list of rules found in the database with given VM ID or all rules of you pass an empty GUID</returns>
        public static List<Rule> GetRules(Guid VMId, Guid RuleId)
        {
            using (RulesModel service = new RulesModel())
            {
                // Guid.Empty in either argument widens the search, so (Guid.Empty, Guid.Empty)
                // returns every stored rule.
                return service.GetRules(VMId, RuleId).ToList();
            }
        }

        /// <summary>
        /// Returns rules that apply now: those bound to Constant.AllMachinesId, and those of VMs
        /// that have a stored state marked IsMonitored and are on this host, since GetVMStates with
        /// AllMachinesId keeps only VMs on the local host.
        /// </summary>
        public static IEnumerable<Rule> GetActualRules()
        {
            Dictionary<Guid, VMState> VMsStates = GetVMStates(Constant.AllMachinesId);
            List<Rule> rules = GetRules(Guid.Empty, Guid.Empty);
            // Where is lazy, but the states dictionary and the rule list are already loaded, so
            // enumerating the result again reruns only the in-memory filter.
            return rules
                .Where(o => o.VMId == Constant.AllMachinesId
                    || (VMsStates.ContainsKey(o.VMId) && VMsStates[o.VMId].IsMonitored));
        }

        /// <summary>
        /// Turns text such as "Incoming, Outgoing" into a TrafficDirection flag value. Null, empty
        /// or "Any" gives Any, and so does any part equal to Any.
        /// </summary>
        private static TrafficDirection ParseRuleType(string ruleTypeStr)
        {
            if (String.IsNullOrEmpty(ruleTypeStr) || String.Compare(ruleTypeStr, Any, StringComparison.OrdinalIgnoreCase) == 0)
                return TrafficDirection.Any;
            // Splitting on ", " and "," accepts both spacing styles; for "incoming,Outgoing" the
            // parts are "incoming" and "Outgoing" and the result is Incoming | Outgoing.
            string[] parts = ruleTypeStr.Split(new string[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return TrafficDirection.Any;
            TrafficDirection res = TrafficDirection.None;
            // Parts that match no name are skipped, so "Outgoing, foo" gives Outgoing; only when
            // nothing matched does the check below throw.
            foreach (string part in parts)
            {
                if (String.Compare(part, TrafficDirection.Any.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    res = TrafficDirection.Any;
                    break;
                }
                else if (String.Compare(part, TrafficDirection.Incoming.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    res |= TrafficDirection.Incoming;
                else if (String.Compare(part, TrafficDirection.Outgoing.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    res |= TrafficDirection.Outgoing;
            }
            if (res == TrafficDirection.None)
                throw new ArgumentException("Type");
            return res;
        }

        /// <summary>
        /// The file name comes from CommonNames.ServiceConfigFile through the static using, and the
        /// folder is the one this assembly was loaded from.
        /// </summary>
        private static string GetServiceConfigPath()
        {
            string assemblyPath = Path.GetDirectoryName(typeof(RulesManagementAPI).Assembly.Location);
            return Path.Combine(assemblyPath, ServiceConfigFile);
        }

        private static XmlDocument LoadServiceConfigurationFile(string configPath)
        {
            XmlDocument document = new System.Xml.XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file refers
            // to.
            document.XmlResolver = null;
            document.Load(configPath);
            return document;
        }

        /// <summary>
        /// Looks only at top-level children for a node named exactly "configuration", then at its
        /// direct children for nodeName, with case-sensitive matching. It never returns null: a
        /// missing node of either level throws an Exception whose message names the file and the
        /// missing node.
        /// </summary>
        private static XmlNode GetServiceConfigurationNode(XmlDocument configurationFile, string nodeName)
        {
            XmlNode configuration = null;
            foreach (XmlNode node in configurationFile.ChildNodes)
            {
                if (node.Name == "configuration")
                {
                    configuration = node;
                    break;
                }
            }
            if (configuration != null)
            {
                XmlNode configNode = null;
                foreach (XmlNode node in configuration.ChildNodes)
                {
                    if (node.Name == nodeName)
                    {
                        configNode = node;
                        break;
                    }
                }
                if (configNode != null)
                {
                    return configNode;
                }
                throw new Exception(string.Format("Invalid configuration file {0} (\"{1}\" node not found).", GetServiceConfigPath(), nodeName));
            }
            throw new Exception(string.Format("Invalid configuration file {0} (\"{1}\" node not found).", GetServiceConfigPath(), "configuration"));
        }

        /// <summary>
        /// Reads every child of appSettings that has both a key and a value attribute into a
        /// dictionary. The file is read again on each call.
        /// </summary>
        public static Dictionary<string, string> GetServiceParameters()
        {
            Dictionary<string, string> KVP = new Dictionary<string, string>();
            try
            {
                string configPath = GetServiceConfigPath();
                XmlDocument document = LoadServiceConfigurationFile(configPath);
                XmlNode root = GetServiceConfigurationNode(document, "appSettings");
                if (root != null)
                {
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        // Comments and text nodes under appSettings have no attribute collection
                        // and are skipped here.
                        if (node.Attributes == null)
                            continue;
                        XmlAttribute key = node.Attributes["key"];
                        XmlAttribute value = node.Attributes["value"];
                        if (key != null && value != null)
                        {
                            // A key that appears twice makes Add throw; that goes to the catch
                            // below, and if the policy does not ask for a rethrow, the pairs read
                            // so far are returned.
                            KVP.Add(key.Value, value.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The policy decides: when HandleException returns true the exception propagates,
                // otherwise the method returns whatever was collected, possibly an empty
                // dictionary.
                if (ExceptionPolicy.HandleException(ex))
                {
                    throw;
                }
            }
            return KVP;
        }

        /// <summary>
        /// Replaces the content of the MonitoredHosts section with one host element per entry, each
        /// holding the name in a name attribute, then saves the file.
        /// </summary>
        public static void SetServiceHosts(List<string> monitoredHosts)
        {
            try
            {
                string configPath = GetServiceConfigPath();
                XmlDocument document = LoadServiceConfigurationFile(configPath);
                XmlNode configurationRoot = GetServiceConfigurationNode(document, "MonitoredHosts");
                // RemoveAll clears the node's attributes as well as its children, so the section
                // is rebuilt from monitoredHosts alone; an empty list leaves it empty.
                configurationRoot.RemoveAll();
                foreach (string host in monitoredHosts)
                {
                    XmlElement newNode = document.CreateElement("host");
                    newNode.SetAttribute("name", host);
                    configurationRoot.AppendChild(newNode);
                }
                document.Save(configPath);
            }
            catch (Exception ex)
            {
                if (ExceptionPolicy.HandleException(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Upserts each pair into appSettings: a key already present gets its value attribute
        /// overwritten, any other key gets a new add element. Everything is written in one Save, so
        /// a failure before it leaves the file unchanged on disk.
        /// </summary>
        public static bool SetServiceParameters(Dictionary<string, string> KVP)
        {
            bool success = false;
            try
            {
                string configPath = GetServiceConfigPath();
                XmlDocument document = LoadServiceConfigurationFile(configPath);
                XmlNode root = GetServiceConfigurationNode(document, "appSettings");
                if (root != null)
                {
                    foreach (string key in KVP.Keys)
                    {
                        XmlNode element = null;
                        // Linear search by key attribute, repeated for every key, so the cost
                        // grows with the number of keys times the number of entries.
                        foreach (XmlNode node in root.ChildNodes)
                        {
                            if (node.Attributes == null)
                                continue;
                            XmlAttribute nodeKey = node.Attributes["key"];
                            if (nodeKey != null && nodeKey.Value == key)
                            {
                                element = node;
                                break;
                            }
                        }
                        if (element == null)
                        {
                            XmlElement newNode = document.CreateElement("add");
                            newNode.SetAttribute("key", key);
                            newNode.SetAttribute("value", KVP[key]);
                            root.AppendChild(newNode);
                        }
                        else
                        {
                            element.Attributes["value"].Value = KVP[key];
                        }
                    }
                }
                document.Save(configPath);
                success = true;
            }
            catch (Exception ex)
            {
                // False is returned only when the policy chose not to rethrow.
                success = false;
                if (ExceptionPolicy.HandleException(ex))
                {
                    throw;
                }
            }
            return success;
        }

        /// <summary>
        /// Loads the whole file through GetServiceParameters for a single lookup and returns null
        /// for a missing name, which is also what callers get if loading failed and was swallowed.
        /// </summary>
        public static string GetServiceParameter(string Name)
        {
            Dictionary<string, string> KVP = GetServiceParameters();
            if (!KVP.ContainsKey(Name))
            {
                return null;
            }
            else
            {
                return KVP[Name];
            }
        }

        #endregion

        #region commonService
        /// <summary>
        /// Tells listeners that general settings changed; each message carries a new random Id.
        /// </summary>
        public static void SendGlobalSettingsChangedNotification()
        {
            PipeMessageData Msg = new PipeMessageData(PipeMessageData.TypeOfData.GeneralSettings);
            Msg.Id = Guid.NewGuid();
            PipeHelper <PipeMessageData>.SendMessage("vFW_SettingsChanged_6FF4E633-C422-44C3-B4AA-315DC6119176", Msg);
        }

        /// <summary>
        /// The state is committed before the pipe message is sent, so a listener that reloads on
        /// the message reads the new value. The VM id is used as both the message Id and its VMId.
        /// </summary>
        public static void SetState(Guid VMId, bool enable, VMStates checkState)
        {
            using (VMStateModel model = new VMStateModel())
            {
                model.SetState(VMId, enable, checkState);
                model.SubmitChanges();
            }
            PipeMessageData Msg = new PipeMessageData(PipeMessageData.TypeOfData.RulesModificatioin);
            Msg.Id = VMId;
            Msg.VMId = VMId;
            PipeHelper<PipeMessageData>.SendMessage("vFW_RulesModification_24B9E8D3-20A3-4e0d-8BD4-EA25249E1ADC", Msg);
        }

        /// <summary>
        /// All changes are committed in one SubmitChanges, then one rules-modification message is
        /// sent per id, in the order of the array.
        /// </summary>
        public static void SetState(Guid[] ids, bool enable, VMStates checkState)
        {
            using (VMStateModel model = new VMStateModel())
            {
                foreach (Guid id in ids)
                {
                    model.SetState(id, enable, checkState);
                }
                model.SubmitChanges();
            }
            foreach (Guid id in ids)
            {
                PipeMessageData Msg = new PipeMessageData(PipeMessageData.TypeOfData.RulesModificatioin);
                Msg.Id = id;
                Msg.VMId = id;
                PipeHelper<PipeMessageData>.SendMessage("vFW_RulesModification_24B9E8D3-20A3-4e0d-8BD4-EA25249E1ADC", Msg);
            }
        }


        /// <summary>
        /// Asks Hyper-V on the local host, found by resolving "localhost", for its VMs and returns
        /// their ids.
        /// </summary>
        private static List<Guid> GetCurrentHostVMs()
        {
            string hostName = Dns.GetHostEntry("localhost").HostName;
            HyperVInformation hyperv = new HyperVInformation(hostName);
            List<VMInformation> vmAllList = hyperv.GetVMList(10000);
            return vmAllList.Select(o => o.Id).ToList();
        }

        /// <summary>
        /// For Constant.AllMachinesId, returns stored states only for VMs that are also present on
        /// the local host; host VMs without a stored state are left out. For any other id, returns
        /// one entry or an empty dictionary.
        /// </summary>
        public static Dictionary<Guid, VMState> GetVMStates(Guid id)
        {
            Dictionary<Guid, VMState> Res = new Dictionary<Guid, VMState>();
            using (VMStateModel model = new VMStateModel())
            {
                if (id == Constant.AllMachinesId)
                {
                    List<Guid> ids = GetCurrentHostVMs();
                    Dictionary<Guid, VMState> all = model.GetAllVMState();
                    Dictionary<Guid, VMState> current = new Dictionary<Guid, VMState>();
                    // ids is a list, so each Contains is a linear scan over the host's VMs.
                    foreach (var pair in all)
                        if (ids.Contains(pair.Key))
                            current.Add(pair.Key, pair.Value);
                    Res = current;
                }
                else
                {
                    VMState state = model.GetVMState(id);
                    if (state != null)
                        Res.Add(id, state);
                }
            }
            return Res;
        }
        
        /// <summary>
        /// Returns null when no state is stored for the id.
        /// </summary>
        public static VMState GetVMState(Guid id)
        {
            VMState state = null;
            using (VMStateModel model = new VMStateModel())
            {
                state = model.GetVMState(id);             
            }
            return state;
        }

        public static Dictionary<Guid, bool> GetCheckState(Guid id, VMStates checkState)
        {
            Dictionary<Guid, bool> Res = null;
            using (VMStateModel model = new VMStateModel())
            {
                Res = GetCheckState(model, id, checkState);
            }
            return Res;
        }

        /// <summary>
        /// Unlike GetVMStates, the AllMachinesId case here reports every stored state without
        /// checking which VMs are on this host. The caller owns the model and its lifetime.
        /// </summary>
        public static Dictionary<Guid, bool> GetCheckState(VMStateModel model, Guid vmId, VMStates checkState)
        {
            Dictionary<Guid, bool> Res = new Dictionary<Guid, bool>();            
            if (vmId == Constant.AllMachinesId)
            {
                Dictionary<Guid, VMState> all = model.GetAllVMState();
                foreach (var pair in all)
                    Res.Add(pair.Key, pair.Value.IsChecked(checkState));
            }
            else
            {
                VMState state = model.GetVMState(vmId);
                if (state != null)
                    Res[vmId] = state.IsChecked(checkState);
            }

            return Res;
        }
        #endregion

        #region Schedule
        /// <summary>
        /// Builds, per computer, the trend value for each resource type at time dt. Guid.Empty
        /// selects every computer that has rows in MonitoringTrendData.
        /// </summary>
        public static Dictionary<Guid, Dictionary<ResourceType, int>> GetTrends(Guid id, DateTime dt)
        {
            Dictionary<Guid, Dictionary<ResourceType, int>> Results = new Dictionary<Guid, Dictionary<ResourceType, int>>();
            using (MonitoringModel model = new MonitoringModel())
            {
                ShortTermTrendBuilder builder = new ShortTermTrendBuilder(model);
                List<Guid> ids;
                if (id != Guid.Empty)
                {
                    ids = new List<Guid>();
                    ids.Add(id);
                }
                else
                    ids = model.GetTable<MonitoringTrendData>()
                        .Select(trend => trend.idComputer).Distinct().ToList();
                // Every ResourceType value is tried for each computer; types with no trend are
                // left out, and a computer gets an entry only once one of its types has a trend.
                foreach (Guid computerId in ids)
                    foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
                    {
                        ITrend value = builder.GetTrend(computerId, type);
                        if (value != null)
                        {
                            if (!Results.ContainsKey(computerId))
                                Results.Add(computerId, new Dictionary<ResourceType, int>());
                            // The trend value is cast to int, which drops any fractional part, so
                            // 12.9 becomes 12 and -0.5 becomes 0.
                            Results[computerId].Add(type, (int)value.GetValue(dt));
                        }
                    }

                return Results;
            }
        }

        /// <summary>
        /// Guid.Empty selects the whole table, so RemoveTrends(Guid.Empty) deletes every trend row;
        /// the deletes are committed by SubmitChanges.
        /// </summary>
        public static void RemoveTrends(Guid id)
        {
            using (MonitoringModel model = new MonitoringModel())
            {                
                var table = model.GetTable<MonitoringTrendData>();
                var trends = id != Guid.Empty ? table.Where(trend => trend.idComputer == id) : table.Select(trend => trend);
                table.DeleteAllOnSubmit(trends);
                model.SubmitChanges();
            }
        }

        public static void UpdateVMSetting(Guid vmId)
        {
            VMStateModel.UpdateVMSettings(vmId);
        }

        public static Dictionary<Guid, VMSettings> GetAllVMSettings()
        {
            using (VMStateModel model = new VMStateModel())
            {
                return model.GetAllVMSettings();
            }
        }

        /// <summary>
        /// Returns one entry for each requested id, using a default VMSettings where none is
        /// stored; a repeated id in VMIds makes Add throw.
        /// </summary>
        public static Dictionary<Guid, VMSettings> GetVMsSettings(IEnumerable<Guid> VMIds)
        {
            Dictionary<Guid, VMSettings> result = new Dictionary<Guid, VMSettings>();
            using (VMStateModel model = new VMStateModel())
            {
                Dictionary<Guid, VMSettings> source = model.GetAllVMSettings();
                foreach (Guid id in VMIds)
                {
                    if (source.ContainsKey(id))
                        result.Add(id, source[id]);
                    else
                        result.Add(id, new VMSettings());
                }
            }
            return result;
        }

        public static VMSettings GetVMSetting(Guid VMId)
        {
            VMSettings settings = null;
            using (VMStateModel model = new VMStateModel())
            {
                settings = model.GetVMSettings(VMId);
            }
            return settings;
        }

        /// <summary>
        /// Only the values that are given overwrite the stored settings. The result is saved
        /// through VMStateModel first and then applied to the log store, so log retention follows
        /// the saved values.
        /// </summary>
        public static VMSettings SetVMSettings(Guid VMId, int? LogRetentionDays, int? LogRecordsCount, LogLevel ? LogLevel)
        {
            VMSettings settings = null;
            using (VMStateModel model = new VMStateModel())
            {
                settings = model.GetVMSettings(VMId);

                if (LogRetentionDays != null)
                    settings.LogRetentionDays = LogRetentionDays.Value;

                if (LogRecordsCount != null)
                    settings.LogRecordsCount = LogRecordsCount.Value;

                if (LogLevel != null)
                    settings.LogLevel = LogLevel.Value;

                model.SetVMSettings(VMId, settings);
            }
            using (LogModel model = new LogModel())
            {
                model.ApplyVMSettings(VMId, settings);
            }
            return settings;

        }

        /// <summary>
        /// Stores the whole settings object without merging, then applies it to the log store, in
        /// the same order as the other overload.
        /// </summary>
        public static void SetVMSettings(Guid VMId, VMSettings settings)
        {
            using (VMStateModel model = new VMStateModel())
            {
                model.SetVMSettings(VMId, settings);
            }
            using (LogModel model = new LogModel())
            {
                model.ApplyVMSettings(VMId, settings);
            }
        }        

        public static List<Schedule> GetSchedules(Guid id)
        {
            using (VMStateModel model = new VMStateModel())
            {
                return model.GetSchedules(id).ToList();
            }
        }

        public static void SetSchedule(Schedule schedule)
        {
            using (VMStateModel model = new VMStateModel())
            {
                model.UpdateSchedule(schedule);
            }
        }

        public static void RemoveSchedules(Guid id)
        {
            using (VMStateModel model = new VMStateModel())
            {
                model.RemoveSchedules(id);
            }
        }

        public static List<VMScheduleActivity> GetVMSchedules(Guid id)
        {
            using (VMStateModel model = new VMStateModel())
            {
                return model.GetAllVMSchedules(id).ToList();
            }
        }

        #endregion

        #region AV
        public static string PerformAVAction(Guid objId, String action, String[] settings)
        {
            return PerformAVAction(objId, false, action, settings);
        }

        public static string PerformHostAVAction(Guid objId, String action, String[] settings)
        {
            return PerformAVAction(objId, true, action, settings);
        }

        /// <summary>
        /// Sends an antivirus query and waits for the answer on a pipe whose name is unique to this
        /// call. Returns the reply's Information text, or null if no reply came in time.
        /// </summary>
        private static string PerformAVAction(Guid objId, bool host, String action, String[] settings)
        {
            Guid Id = Guid.NewGuid();
            // Without settings, a four-element default is used. Only indexes 0, 1 and 3 are read,
            // so a caller's array needs at least four entries.
            if (settings == null)
                settings = new string[] { string.Empty, Boolean.TrueString, Boolean.FalseString, Boolean.FalseString };
            string Setting1 = settings[0];
            string Setting2 = settings[1];
            string Setting3 = settings[3];
            string state = null;
            PipeHelper<PipeMessageData> pipe = new PipeHelper<PipeMessageData>("vFW_AVResponse_" + Id.ToString());
            try
            {
                var queryEvent = new System.Threading.ManualResetEvent(false);

                // The reply listener is started before the query goes out, so a fast answer is not
                // missed; the callback stores the text and releases the wait.
                pipe.Start(delegate(PipeMessageData response)
                {
                    state = response.Information;
                    queryEvent.Set();
                });
                PipeMessageData msgData = new PipeMessageData();
                msgData.Id = Id;
                msgData.VMId = objId;
                // The payload is action|s0|s1|host|s3 with host as "True" or "False". With
                // settings null and host false, action A becomes "A||True|False|False".
                msgData.Information = action + "|" + Setting1;
                msgData.Information += "|" + Setting2;
                msgData.Information += "|" + host;
                msgData.Information += "|" + Setting3;
                msgData.DataType = PipeMessageData.TypeOfData.AVQuery;
                PipeHelper<PipeMessageData>.SendMessage("vFW_AVQuery_570B93A8-2023-4412-8340-6927A5560098", msgData);
                // Waits at most 40 seconds; the result of WaitOne is not checked, so a timeout
                // returns whatever state holds, null if no reply arrived.
                queryEvent.WaitOne(40000);
                return state;
            }
            finally
            {
                // The reply pipe is closed on every path, including a timeout or an exception from
                // SendMessage.
                pipe.Close();
            }
        }
        #endregion

        #region Saved Virtual Machine Settings
        /// <summary>
        /// Restores a VM's saved backup: monitoring and antivirus state and VM settings when
        /// Settings is present, then the saved rules. Returns true whenever a non-empty settings
        /// string was found, even if parts were skipped.
        /// </summary>
        public static bool LoadSavedVMSettings(VMInformation vmInfo)
        {
            bool isLoaded = false;
            string settingsString = vmInfo.GetSavedVMSettings();

            if (!String.IsNullOrEmpty(settingsString))
            {
                var settingsBackup = EncodedObjectBase<VMSettingsBackup>.Deserialize(settingsString);
                if (settingsBackup.Settings != null)
                {
                    using (var stateCntx = new VMStateModel())
                    {
                        if (settingsBackup.VMState != null)
                        {
                            // Each flag is set and committed in its own step, antivirus state
                            // first, then monitoring.
                            stateCntx.SetState(vmInfo.Id, settingsBackup.VMState.AVCheckEnabled, VMStates.AVState);
                            stateCntx.SubmitChanges();
                            stateCntx.SetState(vmInfo.Id, settingsBackup.VMState.IsMonitored, VMStates.IsMonitored);
                            stateCntx.SubmitChanges();
                        }
                        stateCntx.SetVMSettings(vmInfo.Id, settingsBackup.Settings);
                    }
                }
                // restore rules settings
                if (settingsBackup.RulesList.Count > 0)
                {
                    using (var rulesCntx = new RulesModel())
                    {
                        foreach (var savedRule in settingsBackup.RulesList)
                            rulesCntx.AddRule(vmInfo.Id, savedRule, savedRule.Priority, false);
                    }
                    RulesModel.SendUpdateRulesNotification(vmInfo.Id, Guid.Empty);
                }
                isLoaded = true;
            }

            return isLoaded;
        }
        #endregion
    }
}
