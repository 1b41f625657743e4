using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.ButtonPanel;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using log4net;
using log4net.Repository.Hierarchy;
using Microsoft.Win32;
using LorreTro.Helpers;
using LorreTro.Helpers.Logging;
using LorreTro.Manager.Configuration;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugin;
using LorreTro.Manager.Tools;
using LorreTro.Manager.Tools.HttpUtils;
using LorreTro.UI;
using Itenso.Configuration;
using Itenso.Configuration.WindowsForms;
using System.Management.Automation;
using DevExpress.XtraGrid.Views.Grid;
using LorreTro.Manager.Properties;
using LorreTro.Outlook.UI;

namespace LorreTro.Manager
{
    public sealed partial class MainForm : Form
    {
        /// <summary>
        /// Asks for RDP credentials, pushes them to the VM's parent server (through the gateway
        /// when enabled), then opens a resizable RDP control. Any step returning null or a
        /// cancelled dialog ends silently.
        /// </summary>
        private async void connectViaRDPToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var settings = Manager.Configuration.Settings.Instance;
            // The username is reset to Administrator before each dialog, so a name typed last time
            // is not kept as the default.
            settings.RdpManager.Username = @"Administrator"; //set default valudes
            DialogResult result = ShowRdpCreditsDialog(settings);
            if (result != DialogResult.OK)
            {
                return;
            }
            if (result == DialogResult.OK)
            {

                var selectedVm = this.GetSelected<VirtualMachine>();
                if (selectedVm == null)
                {
                    return;
                }

                var selectedServer = selectedVm.ParentServer;
                if (selectedServer == null)
                {
                    return;
                }

                if (settings.RdpManager.RdpUseGateway)
                {
                    // With a gateway, the local Windows user name goes first and the gateway
                    // account fills the other slots; the gateway name and domain are also kept on
                    // the server object.
                    await selectedServer.RdpSetCsaCredentials(System.Net.CredentialCache.DefaultNetworkCredentials.UserName,
                              settings.RdpManager.RdpGatewayUsername, settings.RdpManager.RdpGatewayPassword, settings.RdpManager.RdpGatewayDomain,
                              null);
                    selectedServer.RdpGatewayUsername = settings.RdpManager.RdpGatewayUsername;
                    selectedServer.RdpGatewayDomain = settings.RdpManager.RdpGatewayDomain;
                }
                else
                {
                    // Without a gateway, only the RDP username is passed and every other
                    // credential slot is null.
                    await selectedServer.RdpSetCsaCredentials(settings.RdpManager.Username, null, null, null, null);
                }

                // The window title becomes just the "{0}" placeholder.
                selectedServer.RdpTitleInfo = @"{0}";

                // A null result means there is nothing to connect to, so the method returns before
                // any control is created.
                var machineConnectionInfo = await selectedServer.GetMachineConnectionInfo(selectedVm);


                if (machineConnectionInfo == null)
                {
                    return;
                }
                // The control is shown before Connect is awaited; if Connect throws, it is closed
                // and disposed here, and the using block disposes it again on exit.
                using (var rdpControl = new ConnectRdpControl(this, ConnectRdpType.Resize))
                {
                    rdpControl.MachineConnectionInfo = machineConnectionInfo;
                    rdpControl.Show();
                    try
                    {
                        await rdpControl.Connect();
                    }
                    catch (Exception exi)
                    {
                        rdpControl.Close();
                        rdpControl.Dispose();
                        MessageBox.Show(exi.Message, MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }
    }
}
