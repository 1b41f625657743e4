/*
 * Watches the Security event log of the host named by HVInfo for events with ID 5152 from the
 * Microsoft-Windows-Security-Auditing provider, and turns each one into a VFWEvent for the
 * callback given at construction. StartWatcher opens an EventLogSession to that host and
 * subscribes. Each incoming record is converted to XML; events without a numeric FilterRTID are
 * dropped, and the rest are parsed into addresses, ports, protocol and time. StopWatcher and
 * Dispose both release the subscription through the same method, which can run more than once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using LorreTro.VirtualFirewall.Helpers;
using System.Xml;
using LorreTro.CommonHelpers.CommonData;
using static LorreTro.CommonHelpers.CommonNames;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.Watchers;
using System.Net;
using LorreTro.VirtualFirewall.Diagnostic.Logging;

namespace LorreTro.VirtualFirewall.Watchers
{
    internal class VFWEventLogWatcher : IWatcher, IDisposable
    {
        /// <summary>
        /// The callback runs on whichever thread the EventLogWatcher raises EventRecordWritten on.
        /// </summary>
        internal delegate void VFWEventLogEventAccepted(VFWEventLogEventAcceptedInfo changes);
        public class VFWEventLogEventAcceptedInfo
        {
            public VFWEventLogEventAcceptedInfo(VFWEvent evnt)
            {
                NewEvent = evnt;
            }
            public VFWEvent NewEvent { get; private set; }
        }

        private EventLogWatcher InternalWatcher;
        private HyperVInformationEx HVInfo;
        private Dictionary<Guid, List<ulong>> VMsFilters;
        private VFWEventLogEventAccepted Callback;

        public VFWEventLogWatcher(HyperVInformationEx hvInfo, VFWEventLogEventAccepted callback)
        {
            HVInfo = hvInfo;
            Callback = callback;

            VMsFilters = new Dictionary<Guid, List<ulong>>();
        }

        #region IWatcher Implementation


        public void StartWatcher()
        {
            // The event log service applies this filter, so only matching records reach the
            // handler.
            string QueryString = @"<QueryList>"+
                                  @"<Query Id=""0"" Path=""Security""><Select Path=""Security"">*[System[Provider[@Name='Microsoft-Windows-Security-Auditing'] and (EventID=5152)]]</Select></Query>"+
                                  @"</QueryList>";
           
            EventLogQuery query = new EventLogQuery("Security", PathType.LogName, QueryString);
            // The session targets HVInfo.Name, so records come from that host's Security log.
            query.Session = new EventLogSession(HVInfo.Name);
            InternalWatcher = new EventLogWatcher(query);
            // The handler is attached before Enabled is set, so records delivered as soon as the
            // subscription starts are not missed.
            InternalWatcher.EventRecordWritten += new EventHandler<EventRecordWrittenEventArgs>(InternalWatcher_EventRecordWritten);
            InternalWatcher.Enabled = true;
        }

        void InternalWatcher_EventRecordWritten(object sender, EventRecordWrittenEventArgs e)
        {
            // Records that arrive with an EventException are ignored without logging.
            if (e.EventException == null)
            {
                EventRecord eventRecord = e.EventRecord;
                
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver stops LoadXml from fetching any external DTD or entity named in
                // the record XML.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(eventRecord.ToXml());

                string filterIdString = GetXMLEventDataFieldValue(xmlDoc, "FilterRTID");
                ulong filterId = 0;

                // Only events whose FilterRTID parses as an unsigned 64-bit number are forwarded.
                // The id is set after ParseEvent because ParseEvent does not read it.
                if (!String.IsNullOrEmpty(filterIdString) && UInt64.TryParse(filterIdString, out filterId))
                {
                    VFWEvent evnt = ParseEvent(xmlDoc);
                    evnt.FilterId = filterId;
                    RiseEventAccepted(evnt);
                }
            }
        }

        private void RiseEventAccepted(VFWEvent evnt)
        {
            // With no callback, the parsed event is discarded.
            if (Callback != null)
            {
                VFWEventLogEventAcceptedInfo args = new VFWEventLogEventAcceptedInfo(evnt);
                Callback(args);
            }
        }

        private static string GetXMLEventDataFieldValue(XmlDocument xmlEvent, string fieldName)
        {
            string result = null;

            // Matches the first element anywhere in the document whose Name attribute equals
            // fieldName, such as a Data element named SourcePort. The name is inserted into the
            // XPath unescaped, so it must not contain a single quote. Returns null when nothing
            // matches.
            XmlNode sourceAddressNode = xmlEvent.DocumentElement.SelectSingleNode(String.Format("//*[@Name='{0}']", fieldName));
            if (sourceAddressNode != null)
            {
                result = sourceAddressNode.InnerText;
            }

            return result;
        }

        private static string GetXMLEventDateTimeString(XmlDocument xmlEvent)
        {
            string result = null;

            // Reads the SystemTime attribute of the first element that has one; in event record
            // XML that is TimeCreated.
            XmlNode systemTimeNode = xmlEvent.DocumentElement.SelectSingleNode("//*[@SystemTime]");
            if (systemTimeNode != null)
            {
                result = systemTimeNode.Attributes["SystemTime"].InnerText;
            }

            return result;
        }

        private static VFWEvent ParseEvent(XmlDocument eventXML)
        {
            //SourceAddress
            string sourceIPString = GetXMLEventDataFieldValue(eventXML, "SourceAddress");
            string destIPString = GetXMLEventDataFieldValue(eventXML, "DestAddress");
            
            string sourcePortString = GetXMLEventDataFieldValue(eventXML, "SourcePort");
            string destPortString = GetXMLEventDataFieldValue(eventXML, "DestPort");
            string transportProtocolString = GetXMLEventDataFieldValue(eventXML, "Protocol");

            string timeString = GetXMLEventDateTimeString(eventXML);

#region TryParse

            IPAddress sourceAddress;
            // Each field falls back to a neutral value instead of failing: IPAddress.None for
            // addresses, and 0 for ports and protocol. For example, a port text of 70000 overflows
            // UInt16 and becomes 0.
            if (String.IsNullOrEmpty(sourceIPString) || !IPAddress.TryParse(sourceIPString, out sourceAddress))
            {
                sourceAddress = IPAddress.None;
            }
            
            IPAddress destAddress;
            if (String.IsNullOrEmpty(destIPString) || !IPAddress.TryParse(destIPString, out destAddress))
            {
                destAddress = IPAddress.None;
            }

            UInt16 sourcePort;
            if (String.IsNullOrEmpty(sourcePortString) || !UInt16.TryParse(sourcePortString, out sourcePort))
            {
                sourcePort = 0;
            }

            UInt16 destPort;
            if (String.IsNullOrEmpty(destPortString) || !UInt16.TryParse(destPortString, out destPort))
            {
                destPort = 0;
            }

            UInt16 parsedTransportProtocol;
            if (String.IsNullOrEmpty(transportProtocolString) || !UInt16.TryParse(transportProtocolString, out parsedTransportProtocol))
            {
                parsedTransportProtocol = 0;
            }

            DateTime time = DateTime.MinValue;
            // DateTime.TryParse uses the current culture and turns a UTC-marked timestamp into
            // local time. A missing or unreadable time is replaced by the moment of parsing.
            if (String.IsNullOrEmpty(timeString) || !DateTime.TryParse(timeString, out time))
            {
                time = DateTime.Now;
            }

            #endregion

            // The protocol number is cast directly to ProtocolName, so numbers with no named
            // member are kept as raw values. Reason, rule type and direction get fixed values
            // because the record is not read for them, and FilterId is left for the caller to set.
            VFWEvent evnt = new VFWEvent { 
                                        Time = time,
                                        SourceAddress = sourceAddress,
                                        SourcePort = sourcePort,
                                        DestAddress = destAddress,
                                        DestPort = destPort,
                                        Protocol = (ProtocolName)parsedTransportProtocol,
                                        Reason = LogReason.PacketIsMatched,
                                        RuleType = RuleTypeName.Invalid,
                                        Direction = TrafficDirection.Invalid
            };

            return evnt;
        }

        public void StopWatcher()
        {
            StopAndDisposeWatcher();
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            StopAndDisposeWatcher();
        }

        #endregion

        private void StopAndDisposeWatcher()
        {
            // The null check and reset make repeated calls harmless, so StopWatcher followed by
            // Dispose releases the watcher only once, and StartWatcher can build a new one
            // afterwards.
            if (InternalWatcher != null)
            {
                InternalWatcher.Enabled = false;
                InternalWatcher.Dispose();
                InternalWatcher = null;
            }
        }
    }
}
