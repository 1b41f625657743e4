/*
 * Converts PSObject results from the firewall's PowerShell cmdlets into typed rule, log record,
 * event and VM settings objects by reading named properties. A value may arrive as its original
 * .NET type or in a reduced form, such as an enum as a string or a list wrapped in a PSObject. The
 * enum and list helpers therefore check the runtime type first and convert only when needed. Guid,
 * DateTime, int and UInt16 properties are unboxed directly, so each must already have exactly that
 * type or InvalidCastException is thrown.
 */
using LorreTro.CommonHelpers.CommonData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management.Automation;
using System.Net;
using Port = LorreTro.VirtualFirewall.CommonDataTypes.Port;

namespace LorreTro.CommonHelpers
{
    public class PSObjectParser
    {
        /// <summary>
        /// Builds a Rule whose Id must be a boxed Guid; a null Description becomes an empty string,
        /// and the remote IP and MAC lists each arrive as a single string handed to the endpoint
        /// parsers.
        /// </summary>
        public static Rule GetRuleFromPSObject(PSObject serializedRule)
        {
            Guid ruleId = (Guid)serializedRule.Properties["Id"].Value;
            Rule rule = new Rule(ruleId);
            rule.Name = serializedRule.Properties["Name"].Value.ToString();
            rule.Description = serializedRule.Properties["Description"].Value != null ? serializedRule.Properties["Description"].Value.ToString() : string.Empty;
            rule.Direction = GetEnumFromProperty<TrafficDirection>(serializedRule.Properties["Direction"]);
            rule.Action = GetEnumFromProperty<RuleAction>(serializedRule.Properties["Action"]);
            rule.TypeOfRule = GetEnumFromProperty<RuleTypeName>(serializedRule.Properties["TypeOfRule"]);
            rule.Protocol = GetEnumFromProperty<CommonNames.ProtocolName>(serializedRule.Properties["Protocol"]);
            rule.SetRemoteIP(IPAddressEndpoint.ParseAddresses((string)serializedRule.Properties["RemoteIPs"].Value));
            // The port lists may be null when the property is absent, whereas RemoteVMs below
            // always gets a list.
            rule.RemotePorts = GetPortsListFromPSObject(serializedRule.Properties["RemotePorts"]);
            rule.LocalPorts = GetPortsListFromPSObject(serializedRule.Properties["LocalPorts"]);
            rule.RemoteVMs = GetGuidsFromPSObject(serializedRule.Properties["RemoteVMs"]);
            rule.SetRemoteMAC(MACAddressEndpoint.ParseMACAddresses((string)serializedRule.Properties["RemoteMACs"].Value));
            rule.Priority = (int)serializedRule.Properties["Priority"].Value;
            return rule;
        }

        /// <summary>
        /// Casts directly when the property's type name equals T's full name; otherwise it treats
        /// the value as a string and parses it by member name or numeric text with Enum.Parse,
        /// which is case-sensitive in this overload and throws on an unknown name or a null value.
        /// </summary>
        private static T GetEnumFromProperty<T>(PSPropertyInfo prop)
        {
            T res = default(T);
            if (prop.TypeNameOfValue == typeof(T).FullName)
            {
                res = (T)prop.Value;
            }
            else
            {
                res = (T)Enum.Parse(typeof(T), (string)prop.Value);
            }
            return res;
        }

        public static AVLogRecord GetAVLogRecordFromPSObject(PSObject serializedRecord)
        {
            AVLogRecord rec = new AVLogRecord();
            rec.VMId = (Guid)serializedRecord.Properties["VMId"].Value;
            // Time must already be a DateTime; no string parsing is attempted for log records.
            rec.Time = (DateTime)serializedRecord.Properties["Time"].Value;
            rec.RecordBody = (string)serializedRecord.Properties["RecordBody"].Value;
            return rec;
        }

        public static VFWEvent GetEventFromPSObject(PSObject serializedEvent)
        {
            VFWEvent evt = new VFWEvent();
            evt.VMId = (Guid)serializedEvent.Properties["VMId"].Value;
            evt.RuleType = GetEnumFromProperty<RuleTypeName>(serializedEvent.Properties["RuleType"]);
            evt.Time = (DateTime)serializedEvent.Properties["Time"].Value;
            // Calling ToString before IPAddress.Parse accepts either an IPAddress or its text
            // form.
            evt.SourceAddress = IPAddress.Parse(serializedEvent.Properties["SourceAddress"].Value.ToString());
            evt.DestAddress = IPAddress.Parse(serializedEvent.Properties["DestAddress"].Value.ToString());
            // Ports unbox only from UInt16; a boxed int here would throw InvalidCastException.
            evt.SourcePort = (UInt16)serializedEvent.Properties["SourcePort"].Value;
            evt.DestPort = (UInt16)serializedEvent.Properties["DestPort"].Value;
            evt.Protocol = GetEnumFromProperty<CommonNames.ProtocolName>(serializedEvent.Properties["Protocol"]);
            evt.Direction = GetEnumFromProperty<TrafficDirection>(serializedEvent.Properties["Direction"]);
            evt.Reason = GetEnumFromProperty<LogReason>(serializedEvent.Properties["Reason"]);
            return evt;
        }

        public static VMSettings GetVMSettingsFromPSObject(PSObject serializedSettings)
        {
            VMSettings sett = new VMSettings();
            sett.LogLevel = GetEnumFromProperty<LogLevel>(serializedSettings.Properties["LogLevel"]);
            // Record count and retention days must be boxed ints, while LogLevel goes through the
            // enum helper.
            sett.LogRecordsCount = (int)serializedSettings.Properties["LogRecordsCount"].Value;
            sett.LogRetentionDays = (int)serializedSettings.Properties["LogRetentionDays"].Value;
            return sett;
        }

        /// <summary>
        /// Returns null for a missing or null property and the same instance when the value is
        /// already a List&lt;Port&gt;. Otherwise it builds a new list by calling Port.Parse on each
        /// element of the wrapped collection, and every element must be a string.
        /// </summary>
        private static List<Port> GetPortsListFromPSObject(PSPropertyInfo propPorts)
        {
            List<Port> ports = null;
            if (propPorts != null && propPorts.Value != null)
            {
                if (propPorts.Value is List<Port>)
                {
                    ports = propPorts.Value as List<Port>;
                }
                else
                {
                    // Here the value is cast to PSObject and its base object is used; a base
                    // object that is not IEnumerable leaves the result null.
                    IEnumerable psPorts = ((PSObject)propPorts.Value).BaseObject as IEnumerable;
                    if (psPorts != null)
                    {
                        ports = new List<Port>();
                        foreach (string s in psPorts)
                        {
                            ports.Add(Port.Parse(s));
                        }
                    }
                }
            }
            return ports;
        }

        /// <summary>
        /// Unlike the ports helper, this starts from an empty list, so callers never get null; the
        /// foreach cast requires each element to be a boxed Guid.
        /// </summary>
        private static List<Guid> GetGuidsFromPSObject(PSPropertyInfo propGuids)
        {
            List<Guid> res = new List<Guid>();
            if (propGuids != null && propGuids.Value != null)
            {
                if (propGuids.Value is List<Guid>)
                {
                    // Returns the property's own list instance, not a copy, so changes to the
                    // result affect that list.
                    res = propGuids.Value as List<Guid>;
                }
                else
                {
                    IEnumerable list = ((PSObject)propGuids.Value).BaseObject as IEnumerable;
                    if (list != null)
                    {
                        foreach (Guid g in list)
                        {
                            res.Add(g);
                        }
                    }
                }
            }
            return res;
        }
    }
}
