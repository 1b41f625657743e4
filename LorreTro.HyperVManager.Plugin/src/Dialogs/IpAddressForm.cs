using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// The IPv4 settings of a guest network adapter, filled from its current configuration:
    /// an address from DHCP or a static address, mask and gateway, and DNS servers given or
    /// obtained automatically. An empty gateway or DNS field reads as 0.0.0.0.
    /// </summary>
    public class IpAddressForm : Form
    {
        private RadioButton radioButtonIpAuto;
        private RadioButton radioButtonIpStatic;
        private Label labelIpAddress;
        private Label labelSubnetMask;
        private Label labelDefaultGateway;
        private TextBox textBoxIpAddress;
        private TextBox textBoxSubnetMask;
        private TextBox textBoxDefaultGateway;
        private RadioButton radioButtonDnsAuto;
        private RadioButton radioButtonDnsStatic;
        private Label labelDnsPreferred;
        private Label labelDnsAlternate;
        private TextBox textBoxDnsPreferred;
        private TextBox textBoxDnsAlternate;
        private Button buttonOk;
        private Button buttonCancel;

        public IpAddressForm(GuestNetworkAdapterConfiguration configuration)
        {
            InitializeComponent();
            radioButtonIpAuto.Checked = configuration.DHCPEnabled;
            radioButtonIpStatic.Checked = !configuration.DHCPEnabled;
            textBoxIpAddress.Text = First(configuration.IPAddresses);
            textBoxSubnetMask.Text = First(configuration.Subnets);
            textBoxDefaultGateway.Text = First(configuration.DefaultGateways);
            var dns = configuration.DNSServers ?? new string[0];
            radioButtonDnsStatic.Checked = dns.Length > 0;
            radioButtonDnsAuto.Checked = dns.Length == 0;
            textBoxDnsPreferred.Text = dns.FirstOrDefault() ?? string.Empty;
            textBoxDnsAlternate.Text = dns.Skip(1).FirstOrDefault() ?? string.Empty;
            UpdateControls();
        }

        public bool IpAuto => radioButtonIpAuto.Checked;

        public IPAddress IpAddress => Parse(textBoxIpAddress.Text);

        public IPAddress SubnetMask => Parse(textBoxSubnetMask.Text);

        public IPAddress DefaultGateway => Parse(textBoxDefaultGateway.Text);

        public bool DnsAuto => radioButtonDnsAuto.Checked;

        public IPAddress DnsPreferred => Parse(textBoxDnsPreferred.Text);

        public IPAddress DnsAlternate => Parse(textBoxDnsAlternate.Text);

        private static string First(string[] values)
        {
            return values?.FirstOrDefault(v => IPAddress.TryParse(v, out var a) && a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) ?? string.Empty;
        }

        private static IPAddress Parse(string text)
        {
            return IPAddress.TryParse(text.Trim(), out var address) ? address : new IPAddress(0);
        }

        private static bool IsValid(TextBox textBox, bool required)
        {
            var text = textBox.Text.Trim();
            return text.Length == 0 ? !required : IPAddress.TryParse(text, out var address) && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork;
        }

        private void UpdateControls()
        {
            textBoxIpAddress.Enabled = textBoxSubnetMask.Enabled = textBoxDefaultGateway.Enabled = radioButtonIpStatic.Checked;
            // Static addresses need static DNS servers.
            radioButtonDnsAuto.Enabled = radioButtonIpAuto.Checked;
            if (radioButtonIpStatic.Checked)
                radioButtonDnsStatic.Checked = true;
            textBoxDnsPreferred.Enabled = textBoxDnsAlternate.Enabled = radioButtonDnsStatic.Checked;
        }

        private void Radio_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            var valid = radioButtonIpAuto.Checked ||
                        IsValid(textBoxIpAddress, true) && IsValid(textBoxSubnetMask, true) && IsValid(textBoxDefaultGateway, false);
            valid &= radioButtonDnsAuto.Checked || IsValid(textBoxDnsPreferred, false) && IsValid(textBoxDnsAlternate, false);
            if (valid)
            {
                DialogResult = DialogResult.OK;
                return;
            }
            MessageBox.Show("Please enter valid IPv4 addresses.", ProductInfo.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.radioButtonIpAuto = new RadioButton { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(360, 20), Name = "radioButtonIpAuto", Text = "Obtain an IP address automatically", TabIndex = 0 };
            this.radioButtonIpStatic = new RadioButton { Location = new System.Drawing.Point(12, 36), Size = new System.Drawing.Size(360, 20), Name = "radioButtonIpStatic", Text = "Use the following IP address:", TabIndex = 1 };
            this.labelIpAddress = new Label { Location = new System.Drawing.Point(30, 63), Size = new System.Drawing.Size(120, 20), Name = "labelIpAddress", Text = "IP address:" };
            this.textBoxIpAddress = new TextBox { Location = new System.Drawing.Point(160, 60), Size = new System.Drawing.Size(212, 20), Name = "textBoxIpAddress", TabIndex = 2 };
            this.labelSubnetMask = new Label { Location = new System.Drawing.Point(30, 89), Size = new System.Drawing.Size(120, 20), Name = "labelSubnetMask", Text = "Subnet mask:" };
            this.textBoxSubnetMask = new TextBox { Location = new System.Drawing.Point(160, 86), Size = new System.Drawing.Size(212, 20), Name = "textBoxSubnetMask", TabIndex = 3 };
            this.labelDefaultGateway = new Label { Location = new System.Drawing.Point(30, 115), Size = new System.Drawing.Size(120, 20), Name = "labelDefaultGateway", Text = "Default gateway:" };
            this.textBoxDefaultGateway = new TextBox { Location = new System.Drawing.Point(160, 112), Size = new System.Drawing.Size(212, 20), Name = "textBoxDefaultGateway", TabIndex = 4 };
            this.radioButtonDnsAuto = new RadioButton { Location = new System.Drawing.Point(12, 8), Size = new System.Drawing.Size(360, 20), Name = "radioButtonDnsAuto", Text = "Obtain DNS server address automatically", TabIndex = 5 };
            this.radioButtonDnsStatic = new RadioButton { Location = new System.Drawing.Point(12, 32), Size = new System.Drawing.Size(360, 20), Name = "radioButtonDnsStatic", Text = "Use the following DNS server addresses:", TabIndex = 6 };
            this.labelDnsPreferred = new Label { Location = new System.Drawing.Point(30, 59), Size = new System.Drawing.Size(120, 20), Name = "labelDnsPreferred", Text = "Preferred DNS server:" };
            this.textBoxDnsPreferred = new TextBox { Location = new System.Drawing.Point(160, 56), Size = new System.Drawing.Size(212, 20), Name = "textBoxDnsPreferred", TabIndex = 7 };
            this.labelDnsAlternate = new Label { Location = new System.Drawing.Point(30, 85), Size = new System.Drawing.Size(120, 20), Name = "labelDnsAlternate", Text = "Alternate DNS server:" };
            this.textBoxDnsAlternate = new TextBox { Location = new System.Drawing.Point(160, 82), Size = new System.Drawing.Size(212, 20), Name = "textBoxDnsAlternate", TabIndex = 8 };
            this.buttonOk = new Button { Location = new System.Drawing.Point(216, 256), Size = new System.Drawing.Size(75, 23), Name = "buttonOk", Text = "OK", TabIndex = 9 };
            this.buttonCancel = new Button { Location = new System.Drawing.Point(297, 256), Size = new System.Drawing.Size(75, 23), Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, TabIndex = 10 };
            this.radioButtonIpAuto.CheckedChanged += new EventHandler(this.Radio_CheckedChanged);
            this.radioButtonIpStatic.CheckedChanged += new EventHandler(this.Radio_CheckedChanged);
            this.radioButtonDnsAuto.CheckedChanged += new EventHandler(this.Radio_CheckedChanged);
            this.radioButtonDnsStatic.CheckedChanged += new EventHandler(this.Radio_CheckedChanged);
            this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
            var groupIp = new Panel { Location = new System.Drawing.Point(0, 0), Size = new System.Drawing.Size(384, 140), Name = "panelIp" };
            groupIp.Controls.AddRange(new Control[] { this.radioButtonIpAuto, this.radioButtonIpStatic, this.labelIpAddress, this.textBoxIpAddress, this.labelSubnetMask, this.textBoxSubnetMask, this.labelDefaultGateway, this.textBoxDefaultGateway });
            var groupDns = new Panel { Location = new System.Drawing.Point(0, 140), Size = new System.Drawing.Size(384, 110), Name = "panelDns" };
            groupDns.Controls.AddRange(new Control[] { this.radioButtonDnsAuto, this.radioButtonDnsStatic, this.labelDnsPreferred, this.textBoxDnsPreferred, this.labelDnsAlternate, this.textBoxDnsAlternate });
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 291);
            this.Controls.AddRange(new Control[] { groupIp, groupDns, this.buttonOk, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IpAddressForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Set IP Address";
        }

        #endregion
    }
}
