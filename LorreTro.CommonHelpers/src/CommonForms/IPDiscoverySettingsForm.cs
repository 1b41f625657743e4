using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using LorreTro.CommonHelpers.CommonData;

namespace LorreTro.CommonHelpers.CommonForms
{
    /// <summary>
    /// Asks which addresses IP discovery scans: one address, a range "first - last" or a network
    /// "address/mask". It starts with this machine's network from the route table.
    /// </summary>
    public class IPDiscoverySettingsForm : Form
    {
        private Label labelBand;
        private TextBox textBoxBand;
        private Button buttonOk;
        private Button buttonCancel;

        public IPDiscoverySettingsForm()
        {
            this.labelBand = new Label();
            this.textBoxBand = new TextBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.labelBand.Location = new Point(12, 9);
            this.labelBand.Size = new Size(306, 30);
            this.labelBand.Text = "IP address, range (first - last) or network (address/mask) to scan:";

            this.textBoxBand.Location = new Point(12, 42);
            this.textBoxBand.Size = new Size(306, 20);

            this.buttonOk.Location = new Point(162, 76);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.Text = "OK";
            this.buttonOk.Click += new EventHandler(this.buttonOk_Click);

            this.buttonCancel.Location = new Point(243, 76);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.DialogResult = DialogResult.Cancel;

            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(330, 111);
            this.Controls.Add(this.labelBand);
            this.Controls.Add(this.textBoxBand);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "IP Discovery";
            this.ResumeLayout(false);

            IPAddress address;
            IPAddress mask;
            Misc.GetDefaultNetwork(out address, out mask);
            this.textBoxBand.Text = address.ToString() + "/" + mask.ToString();
        }

        /// <summary>
        /// Set when the dialog closes with OK; its type is single, range or mask.
        /// </summary>
        public IPAddressEndpoint IPDiscoverySettings { get; private set; }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            IPAddressEndpoint endpoint;
            // IPBandDiscovery scans single addresses, ranges and networks given with a mask, not
            // prefix lengths.
            if (!IPAddressEndpoint.TryParseIP(textBoxBand.Text.Trim(), out endpoint) || endpoint.addrType == AddressType.ipprefix)
            {
                MessageBox.Show(this, "Please enter an IP address, a range (first - last) or a network with its mask (address/mask).",
                    AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            IPDiscoverySettings = endpoint;
            DialogResult = DialogResult.OK;
        }
    }
}
