/*
 * Binds one NetworkAdapterSetting to the tabbed controls and edits it in place. Init copies the
 * setting into the controls while _changedByUser is false, so the change handlers it sets off do
 * not write back. Afterwards each handler copies its control's value into Settings and calls
 * ButtonsControl, which raises ButtonsControlEventHandler. The MAC, VLAN and bandwidth checks set
 * Blocked when input is invalid, and the advanced options are only filled in when IsV2 is true.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class NetworkAdapterSettingsControl : UserControl
    {
        /// <summary>
        /// Holds a level: above 0 makes IsV2 true and above 1 makes IsR2 true as well, so 2 turns
        /// on both and 0 turns on neither.
        /// </summary>
        public int IsV2R2;
        public EventHandler ButtonsControlEventHandler;
        public NetworkAdapterSetting Settings;
        /// <summary>
        /// False while Init fills the controls, so handlers that test it return before touching
        /// Settings; the finally block in Init sets it back to true.
        /// </summary>
        private bool _changedByUser;
        /// <summary>
        /// Set by whichever validation ran last (MAC, VLAN or bandwidth), and cleared when the MAC
        /// goes dynamic or the VLAN is turned off.
        /// </summary>
        public bool Blocked { get; private set; }


        public NetworkAdapterSettingsControl()
        {
            InitializeComponent();
        }

        public bool IsV2
        {
            get { return IsV2R2 > 0; }
        }

        public bool IsR2
        {
            get { return IsV2R2 > 1; }
        }

        /// <summary>
        /// Must run before any user edit, because the handlers write into Settings. Address needs
        /// at least 12 characters or Substring throws; _changedByUser still becomes true through
        /// finally.
        /// </summary>
        public void Init(int isV2R2, NetworkAdapterSetting settings)
        {
            IsV2R2 = isV2R2;
            Settings = settings;
            try
            {
                _changedByUser = false;
                // Checking a radio button raises radioMac_CheckedChanged, which enables or
                // disables the MAC boxes even now, because that step comes before its guard.
                if (Settings.IsStatic)
                    radioMacStatic.Checked = true;
                else
                    radioMacDynamic.Checked = true;

                // The address is read as six two-character pairs: "00155D010203" fills the boxes
                // with 00, 15, 5D, 01, 02 and 03.
                textBoxMac1.Text = Settings.Address.Substring(0, 2);
                textBoxMac2.Text = Settings.Address.Substring(2, 2);
                textBoxMac3.Text = Settings.Address.Substring(4, 2);
                textBoxMac4.Text = Settings.Address.Substring(6, 2);
                textBoxMac5.Text = Settings.Address.Substring(8, 2);
                textBoxMac6.Text = Settings.Address.Substring(10, 2);

                checkBoxMacSpoofing.Enabled = IsV2;
                checkBoxMacSpoofing.Checked = Settings.SpoofingEnabled;

                checkBoxVlan.Enabled = true;
                // A VLAN ID of 0 means VLAN is off, so the checkbox and the group's enabled state
                // both follow VlanId != 0.
                groupBoxVlan.Enabled = checkBoxVlan.Checked = Settings.VlanId != 0;
                textBoxVlan.Text = Settings.VlanId.ToString(System.Globalization.CultureInfo.InvariantCulture);

                if (!IsV2) tabPageAdvanced.Visible = false;
                else
                {
                    checkBoxNicTeaming.Checked = Settings.NicTeamingEnabled;
                    checkBoxDhcpGuard.Checked = Settings.DhcpGuardEnabled;
                    checkBoxRouterGuard.Checked = Settings.RouterGuardEnabled;
                    checkBoxClusterMonitored.Visible = IsR2;
                    checkBoxClusterMonitored.Checked = Settings.ClusterMonitored;
                    comboBoxMirroring.Items.Clear();
                    comboBoxMirroring.Items.Add(MonitorMode.None);
                    comboBoxMirroring.Items.Add(MonitorMode.Destination);
                    comboBoxMirroring.Items.Add(MonitorMode.Source);
                    // The items are boxed MonitorMode values, so the stored value selects the
                    // matching entry.
                    comboBoxMirroring.SelectedItem = Settings.Monitoring;
                    checkBoxVmq.Checked = Settings.VmqEnabled;
                    checkBoxSrIov.Checked = Settings.IovOffloadingEnabled;
                    numericUpDownExtTaskOffloading.Value = Settings.OffloadLimit;
                    // Bandwidth is filled through FillBandwidth, which detaches its own handlers
                    // instead of relying on _changedByUser.
                    FillBandwidth(Settings);
                }
            }
            finally
            {
                _changedByUser = true;
            }
        }

        private void ButtonsControl()
        {
            // With no subscriber the notification is skipped.
            if (ButtonsControlEventHandler != null) ButtonsControlEventHandler(this, EventArgs.Empty);
        }

        private void textBoxMac_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only hex digits and backspace (code 8) reach the box; TextChanged uppercases
            // whatever arrives.
            e.Handled = !(Uri.IsHexDigit(e.KeyChar) || e.KeyChar == 8);
        }

        private void radioMac_CheckedChanged(object sender, EventArgs e)
        {            
            // Runs before the guard so the boxes are only editable for a static address, during
            // Init as well.
            textBoxMac1.Enabled = textBoxMac2.Enabled = textBoxMac3.Enabled = textBoxMac4.Enabled = textBoxMac5.Enabled = textBoxMac6.Enabled =
                radioMacStatic.Checked;
            if (!_changedByUser) return;
            // Going dynamic clears Blocked without looking at the MAC boxes.
            if (radioMacStatic.Checked) CheckMac();
            else Blocked = false;
            Settings.IsStatic = radioMacStatic.Checked;
            ButtonsControl();
        }

        private void CheckMac()
        {
            // Valid only when all six boxes hold exactly two characters; otherwise
            // Settings.Address keeps its last valid value.
            Blocked = !(textBoxMac1.Text.Length == 2 && textBoxMac2.Text.Length == 2 && textBoxMac3.Text.Length == 2 && textBoxMac4.Text.Length == 2 &&
                       textBoxMac5.Text.Length == 2 && textBoxMac6.Text.Length == 2);
            if (!Blocked) Settings.Address = textBoxMac1.Text + textBoxMac2.Text + textBoxMac3.Text + textBoxMac4.Text + textBoxMac5.Text + textBoxMac6.Text;
        }

        private void textBoxMac_TextChanged(object sender, EventArgs e)
        {
            if (!_changedByUser) return;
            var source = sender as TextBox;
            if (source == null) return;
            source.Text = source.Text.ToUpper();
            // Puts the caret back at the end after the text is reassigned.
            source.SelectionStart = source.Text.Length;
            if (source.Text.Length == 2)
            {
                // Moves focus to the box with the next TabIndex: textBoxMac1 (4) hands on to
                // textBoxMac2 (5), while textBoxMac6 (9) finds no box with index 10 and keeps
                // focus.
                var nextIndex = source.TabIndex + 1;
                foreach (var control in groupBoxMac.Controls.OfType<TextBox>().Where(control => control.TabIndex == nextIndex))
                    control.Focus();
            }
            CheckMac();
            ButtonsControl();
        }

        private void checkBoxMacSpoofing_CheckedChanged(object sender, EventArgs e)
        {
            if (!_changedByUser) return;
            Settings.SpoofingEnabled = checkBoxMacSpoofing.Checked;
            ButtonsControl();
        }

        private void checkBoxVlan_CheckedChanged(object sender, EventArgs e)
        {
            // Placed before the guard so the group follows the checkbox during Init too.
            groupBoxVlan.Enabled = checkBoxVlan.Checked;
            if (!_changedByUser) return;
            if (!checkBoxVlan.Checked)
            {
                // Turning VLAN off stores 0 and clears Blocked whatever the text box holds.
                Settings.VlanId = 0;
                Blocked = false;
            }
            else
                CheckVlan();
            
            ButtonsControl();
        }

        private void CheckVlan()
        {
            ushort vlan;
            // Accepts 1 to 4094: "4095", "0" and an empty box all set Blocked and leave VlanId
            // unchanged.
            if (ushort.TryParse(textBoxVlan.Text, out vlan) && vlan>0 && vlan<=4094)
            {
                Blocked = false;
                Settings.VlanId = vlan;
            }
            else
                Blocked = true;
        }

        private void textBoxVlan_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Digits and control keys such as backspace pass, and any other key is dropped; the
            // box also caps the length at four characters.
            if (char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar)) return;
            e.Handled = true;
        }

        private void textBoxVlan_TextChanged(object sender, EventArgs e)
        {
            if (!_changedByUser) return;
            CheckVlan();
            ButtonsControl();
        }

        private void checkBoxNicTeaming_CheckedChanged(object sender, EventArgs e)
        {
            if (!_changedByUser) return;
            Settings.NicTeamingEnabled = checkBoxNicTeaming.Checked;
            ButtonsControl();
        }

        private void checkBoxDhcpGuard_CheckedChanged(object sender, EventArgs e)
        {
            if (!_changedByUser) return;
            Settings.DhcpGuardEnabled = checkBoxDhcpGuard.Checked;
            ButtonsControl();
        }

        private void checkBoxRouterGuard_CheckedChanged(object sender, EventArgs e)
        {
            if (!_changedByUser) return;
            Settings.RouterGuardEnabled = checkBoxRouterGuard.Checked;
            ButtonsControl();
        }

        private void checkBoxClusterMonitored_CheckedChanged(object sender, EventArgs e)
        {
            if (!_changedByUser) return;
            Settings.ClusterMonitored = checkBoxClusterMonitored.Checked;
            ButtonsControl();
        }

        private void comboBoxMirroring_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_changedByUser) return;
            Settings.Monitoring = (MonitorMode)comboBoxMirroring.SelectedItem;
            ButtonsControl();
        }

        private void checkBoxVmq_CheckedChanged(object sender, EventArgs e)
        {
            if (!_changedByUser) return;
            Settings.VmqEnabled = checkBoxVmq.Checked;
            ButtonsControl();
        }

        private void checkBoxSrIov_CheckedChanged(object sender, EventArgs e)
        {
            if (!_changedByUser) return;
            Settings.IovOffloadingEnabled = checkBoxSrIov.Checked;
            ButtonsControl();
        }

        private void numericUpDownExtTaskOffloading_ValueChanged(object sender, EventArgs e)
        {
            if (!_changedByUser) return;
            // The control's IntValue is cast to uint and stored as the offload limit.
            Settings.OffloadLimit = (uint)numericUpDownExtTaskOffloading.IntValue;
            ButtonsControl();
        }

        /// <summary>
        /// Converts bits per second to Mbps, so 1500000 shows as 1.5. The handlers are detached so
        /// loading values does not run SetBandwidth.
        /// </summary>
        private void FillBandwidth(NetworkAdapterSetting setting)
        {
            //Bandwidth in bps -> in Mbps
            numericUpDownBandwidthMax.ValueChanged -= numericUpDownBandwidthMax_ValueChanged;
            numericUpDownBandwidthMin.ValueChanged -= numericUpDownBandwidthMin_ValueChanged;
            numericUpDownBandwidthMax.Value = (decimal)setting.BandwidthMax/1000000;
            numericUpDownBandwidthMin.Value = (decimal)setting.BandwidthMin / 1000000;
            numericUpDownBandwidthMax.ValueChanged += numericUpDownBandwidthMax_ValueChanged;
            numericUpDownBandwidthMin.ValueChanged += numericUpDownBandwidthMin_ValueChanged;
        }

        private void SetBandwidth()
        {
            //Bandwidth in Mbps -> in bps
            numericUpDownBandwidthMax.ValueChanged -= numericUpDownBandwidthMax_ValueChanged;
            numericUpDownBandwidthMin.ValueChanged -= numericUpDownBandwidthMin_ValueChanged;

            // Mbps back to bits per second with rounding: 1.5 becomes 1500000.
            var min = (UInt64)Math.Round(numericUpDownBandwidthMin.Value*1000000);
            var max = (UInt64)Math.Round(numericUpDownBandwidthMax.Value * 1000000);
            // A maximum of 0 means unrestricted, so it is not compared. Min 10.0 with max 5.0 sets
            // Blocked and leaves both Settings values unchanged.
            if (max != 0 && max < min) Blocked = true;
            else
            {
                Blocked = false;
                Settings.BandwidthMin = min;
                Settings.BandwidthMax = max;
            }
            numericUpDownBandwidthMax.ValueChanged += numericUpDownBandwidthMax_ValueChanged;
            numericUpDownBandwidthMin.ValueChanged += numericUpDownBandwidthMin_ValueChanged;
        }

        private void numericUpDownBandwidthMax_ValueChanged(object sender, EventArgs e)
        {
            // These bandwidth handlers have no _changedByUser guard; FillBandwidth detaches them
            // while loading, which keeps Init from writing to Settings.
            SetBandwidth();
            ButtonsControl();
        }

        private void numericUpDownBandwidthMin_ValueChanged(object sender, EventArgs e)
        {
            SetBandwidth();
            ButtonsControl();
        }
    }
}
