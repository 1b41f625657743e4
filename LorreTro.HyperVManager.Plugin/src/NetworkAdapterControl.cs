/*
 * Lets the user pick the switch for one network adapter and edit its settings. The constructor
 * fills the list and preselects the switch whose ElementName matches ignoring case, or else the
 * first one. It then stores the adapter settings. UpdateSelectedSwitchSettings shows the VLAN ID
 * and enables the settings button only when the manager reports the chosen switch as connected.
 * The host reads Checked, SwitchId and AdapterSettings back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;

namespace LorreTro.HyperVManager.Plugin
{
  public partial class NetworkAdapterControl : UserControl
  {
    private readonly IHyperVManager _hyperVManager;
    /// <summary>
    /// Passed through unchanged to the settings dialog.
    /// </summary>
    private readonly int _isV2R2;

    public NetworkAdapterControl(IHyperVManager hyperVManager, int isV2R2, IList<NetworkSwitchId> switches, NetworkSwitchId switchId, NetworkAdapterSetting adapterSettings)
    {
      // ReSharper disable DoNotCallOverridableMethodsInConstructor
      InitializeComponent();
      // ReSharper restore DoNotCallOverridableMethodsInConstructor
      _hyperVManager = hyperVManager;
      _isV2R2 = isV2R2;

      foreach(var network in switches)
        comboBoxSwitch.Items.Add(network);

      var selectedSwitch = comboBoxSwitch.Items.Cast<NetworkSwitchId>().FirstOrDefault(p => String.Compare(p.ElementName, switchId.ElementName, StringComparison.OrdinalIgnoreCase) == 0);

      if(selectedSwitch != null)
        comboBoxSwitch.SelectedItem = selectedSwitch;
      else if(comboBoxSwitch.Items.Count > 0)
        comboBoxSwitch.SelectedIndex = 0;

      AdapterSettings = adapterSettings;
      // Selecting an item above raises SelectedIndexChanged while AdapterSettings is still unset,
      // so this second refresh is needed for the VLAN label to reflect the given settings.
      UpdateSelectedSwitchSettings();
    }

    public bool Checked
    {
      get { return checkBoxUseAdapter.Checked; }
    }

    public NetworkSwitchId SwitchId
    {
      // Null when the list was empty and nothing is selected.
      get { return (NetworkSwitchId) comboBoxSwitch.SelectedItem; }
    }

    public NetworkAdapterSetting AdapterSettings { get; private set; }

    private void buttonNetworkSettings_Click(object sender, EventArgs e)
    {
      using(var dlg = new NetworkAdapterSettingsDialog(_isV2R2, AdapterSettings))
      {
        // Settings are replaced only on OK; cancelling keeps the previous ones.
        if(dlg.ShowDialog() == DialogResult.OK)
        {
          AdapterSettings = dlg.Settings;
          UpdateSelectedSwitchSettings();
        }
      }
    }

    private void comboBoxSwitch_MouseHover(object sender, EventArgs e)
    {
      toolTipConnection.ToolTipTitle = "Network Adapter Connection";
      toolTipConnection.UseFading = true;
      toolTipConnection.UseAnimation = true;
      toolTipConnection.IsBalloon = true;
      toolTipConnection.ShowAlways = true;
      // Delays are in milliseconds: the tip appears after one second and hides after five.
      toolTipConnection.AutoPopDelay = 5000;
      toolTipConnection.InitialDelay = 1000;
      toolTipConnection.ReshowDelay = 0;

      toolTipConnection.SetToolTip(comboBoxSwitch, comboBoxSwitch.Text);
    }

    private void comboBoxSwitch_SelectedIndexChanged(object sender, EventArgs e)
    {
      UpdateSelectedSwitchSettings();
    }

    private void UpdateSelectedSwitchSettings()
    {
      if(comboBoxSwitch.SelectedItem == null)
      {
        labelInformation.Text = string.Empty;
        labelInformation.Visible = false;
        buttonNetworkSettings.Enabled = false;
      }
      else
      {
        var selectedSwitchInfo = _hyperVManager.IsNotConnected((NetworkSwitchId) comboBoxSwitch.SelectedItem);
        var connected = !selectedSwitchInfo;
        // For example, VlanId 12 on a connected switch shows "VLAN ID: 12", while a VlanId of 0
        // hides the label.
        if(connected && AdapterSettings != null && AdapterSettings.VlanId != 0)
        {
          labelInformation.Text = $"VLAN ID: {AdapterSettings.VlanId}";
          labelInformation.Visible = true;
        }
        else
        {
          labelInformation.Text = string.Empty;
          labelInformation.Visible = false;
        }

        buttonNetworkSettings.Enabled = connected;
      }
    }
  }
}
