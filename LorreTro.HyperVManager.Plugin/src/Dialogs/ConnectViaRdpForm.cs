using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using LorreTro.Manager.Tools;
using log4net;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Picks the address a Remote Desktop connection is opened to and opens it with the system's
    /// Remote Desktop client (mstsc /v:address).
    /// </summary>
    public class ConnectViaRdpForm : SelectItemForm
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ConnectViaRdpForm(string[] endpoints)
            : base("Connect via RDP", "Connect to:", endpoints)
        {
            buttonOk.Text = "Connect";
            FormClosed += ConnectViaRdpForm_FormClosed;
        }

        public string SelectedEndpoint => (string)SelectedItem;

        private void ConnectViaRdpForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (DialogResult != DialogResult.OK || SelectedEndpoint == null)
                return;
            try
            {
                Process.Start("mstsc", "/v:" + SelectedEndpoint);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(string.Format("Remote Desktop connection to {0} cannot be opened. Error: {1}", SelectedEndpoint, ex.Message),
                    ProductInfo.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
    }
}
