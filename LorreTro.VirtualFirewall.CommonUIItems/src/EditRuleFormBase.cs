/*
 * Base Windows Forms dialog holding one firewall rule's fields as virtual auto-properties, so a
 * subclass can replace their storage. A list-view flag is fixed when the form is constructed.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using LorreTro.VirtualFirewall.CommonDataTypes;
using System;

namespace LorreTro.VirtualFirewall.CommonUIItems
{
  public class EditRuleFormBase : Form, IEditRuleForm
  {
    public EditRuleFormBase(Boolean useListView)
    {
      UseListView = useListView;
    }
    /// <summary>
    /// Chains with false, so UseListView stays off unless a caller asks for it.
    /// </summary>
    public EditRuleFormBase()
      : this( false )
    {
    }
    
    virtual public String RuleName { get; set; }
    virtual public String Description { get; set; }
    virtual public RuleAction Action { get; set; }
    virtual public Protocol Protocol { get; set; }
    virtual public TrafficDirection Type { get; set; }
    virtual public TargetAddressType TargetAddressType { get; set; }
    /// <summary>
    /// The list properties stay null until assigned; nothing here creates them.
    /// </summary>
    virtual public List< Port > LocalPorts { get; set; }
    virtual public List< Port > RemotePorts { get; set; }
    virtual public List< IPAddressEndpoint > RemoteIPs { get; set; }
    virtual public List< MACAddressEndpoint > RemoteMACs { get; set; }
    virtual public List< Guid > RemoteVMs { get; set; }
    protected Boolean UseListView;
  }
}
