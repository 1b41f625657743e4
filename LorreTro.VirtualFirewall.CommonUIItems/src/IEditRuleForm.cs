/*
 * Declares the values a rule editing form exposes for reading and filling in a rule: its name,
 * description, action, protocol, traffic direction, local and remote ports, remote IP and MAC
 * endpoints, and RemoteVMs ids.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LorreTro.VirtualFirewall.CommonUIItems.Components;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.WCFClientHelper;
using System.Net.NetworkInformation;

namespace LorreTro.VirtualFirewall.CommonUIItems
{
    internal interface IEditRuleForm
    {
        String RuleName { get; set; }

        String Description { get; set; }

        RuleAction Action { get; set; }

        Protocol Protocol { get; set; }

        TrafficDirection Type { get; set; }

        List<Port> LocalPorts { get; set; }

        List<Port> RemotePorts { get; set; }

        List<IPAddressEndpoint> RemoteIPs { get; set; }

        /// <summary>
        /// Unlike the others this is read-only, so MAC entries can only be changed through the
        /// returned list, never by replacing it.
        /// </summary>
        List<MACAddressEndpoint> RemoteMACs { get; }

        List<Guid> RemoteVMs { get; set; }
    }
}
