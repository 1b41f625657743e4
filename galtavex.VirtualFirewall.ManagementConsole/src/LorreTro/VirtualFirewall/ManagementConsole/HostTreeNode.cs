/*
 * Shows one monitored host as a node in the console's tree. It builds a context menu whose items
 * send settings edits and antivirus commands to the owning main form, and it starts a background
 * connection to the host's management service when the node is created. The node keeps the host's
 * data object and reads the host name, credentials and HVInfo from it. A credential change saved
 * through the settings dialog replaces those stored settings, so later menu actions and the
 * HostName property use the new values.
 */
using System;
using System.Linq;

using System.Windows.Forms;
using LorreTro.VirtualFirewall.ManagementConsole.Forms;
using LorreTro.VirtualFirewall.Diagnostic;
using System.Threading;
using LorreTro.VirtualFirewall.CommonUIItems;
using ExceptionHandling = LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;

namespace LorreTro.VirtualFirewall.ManagementConsole
{
    class HostTreeNode : TreeNode
    {
        /// <summary>
        /// Owning form: menu clicks are sent to it, and errors from the worker thread are passed
        /// through it to the UI thread.
        /// </summary>
        private MainForm _ParentForm;

        private MonitoredHostData _HostData;

        public HostTreeNode(MonitoredHostData hostData, MainForm parentForm)
            : base(hostData.Settings.HostName)
        {
            _ParentForm = parentForm;
            _HostData = hostData;
            // Name gets the upper-cased host name, while the base constructor has already set Text
            // to the name as given; for example, host "srv01" shows as "srv01" with Name "SRV01".
            Name = hostData.Settings.HostName.ToUpper();
            
            // Both image indexes are the same, so selecting the node does not change its icon.
            ImageIndex = SelectedImageIndex = 1;

            ToolStripMenuItem miSettings = new ToolStripMenuItem("Settings", null, new EventHandler(EditSettingsItem_Click));

            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Items.Add(miSettings);

            //Antivirus item
            ToolStripMenuItem miAVService = new ToolStripMenuItem("Antivirus", null);
            ContextMenuStrip.Items.Add(miAVService);



            // Each of these items has its own handler that passes the matching command word, such
            // as "Start" or "Pause", to ProcessAVCommand.
            ToolStripMenuItem miStartAV = new ToolStripMenuItem("Start", null, new EventHandler(AVMenuItemStart_Click));
            ToolStripMenuItem miStopAV = new ToolStripMenuItem("Stop", null, new EventHandler(AVMenuItemStop_Click));
            ToolStripMenuItem miQueryAV = new ToolStripMenuItem("Query", null, new EventHandler(AVMenuItemQuery_Click));
            ToolStripMenuItem miPauseAV = new ToolStripMenuItem("Pause", null, new EventHandler(AVMenuItemPause_Click));
            ToolStripMenuItem miResumeAV = new ToolStripMenuItem("Resume", null, new EventHandler(AVMenuItemResume_Click));

            miAVService.DropDownItems.Add(miStartAV);
            miAVService.DropDownItems.Add(miStopAV);
            miAVService.DropDownItems.Add(miQueryAV);
            miAVService.DropDownItems.Add(miPauseAV);
            miAVService.DropDownItems.Add(miResumeAV);

            ToolStripMenuItem miLastLog = new ToolStripMenuItem("Last scan log", null, new EventHandler(AVMenuItemLog_Click));
            miAVService.DropDownItems.Add(miLastLog);

            // Connecting on a separate thread means the constructor does not wait on the
            // management service; a failure shows up later as extra text on the node.
            Thread t = new Thread(new ThreadStart(InitConnection));
            t.Start();
        }

        private void InitConnection() 
        {
            try
            {
                //Force client initialization
                _HostData.ManagementClient.InitConnectionForced();

            }
            catch (Exception ex)
            {
                // This runs on the worker thread, so once the form has a window the failure text is
                // appended to the node label on the UI thread.
                string message = ex.Message;
                MethodInvoker appendError = delegate
                {
                    Text += string.Format(" (Connection to management service failed. Error message: {0})", message);
                };
                if (_ParentForm.InvokeRequired)
                    _ParentForm.BeginInvoke(appendError);
                else
                    appendError();
            }
        }

        private void AVMenuItemStart_Click(object sender, EventArgs e) 
        {
            _ParentForm.ProcessAVCommand(_HostData.HVInfo, "Start");
        }

        private void AVMenuItemLog_Click(object sender, EventArgs e)
        {
            // The log request goes to GetHostAVLog rather than through ProcessAVCommand.
            _ParentForm.GetHostAVLog(_HostData.HVInfo);
        }

        private void AVMenuItemStop_Click(object sender, EventArgs e)
        {
            _ParentForm.ProcessAVCommand(_HostData.HVInfo, "Stop");
        }

        private void AVMenuItemQuery_Click(object sender, EventArgs e)
        {
            _ParentForm.ProcessAVCommand(_HostData.HVInfo, "Query");
        }

        private void AVMenuItemPause_Click(object sender, EventArgs e)
        {
            _ParentForm.ProcessAVCommand(_HostData.HVInfo, "Pause");
        }

        private void AVMenuItemResume_Click(object sender, EventArgs e)
        {
            _ParentForm.ProcessAVCommand(_HostData.HVInfo, "Resume");
        }

        private void EditSettingsItem_Click(object sender, EventArgs e)
        {
            // This stays false if the host query fails, so the dialog still opens and shows
            // monitoring as off.
            bool isDefaultMonitoringOn = false;

            try
            {
                isDefaultMonitoringOn = GetDefaultMonitoringState();

            }
            catch (Exception ex)
            {
                ExceptionHandling.ExceptionPolicy.HandleException(ex);
                MessageBox.Show("Failed to get settings from host.");
            }

            // The dialog takes the common data types' form of the settings.
            ServerPropertiesForm srvForm = new ServerPropertiesForm(new CommonDataTypes.HostConnectionSettings(_HostData.Settings.HostName, _HostData.Settings.UserName, _HostData.Settings.Password), isDefaultMonitoringOn);

            if (srvForm.ShowDialog(_ParentForm) == DialogResult.OK) 
            {
                try
                {
                    // The host name is kept from the stored settings; only the user name and
                    // password come from the dialog.
                    CommonHelpers.CommonData.HostConnectionSettings newSettings = new CommonHelpers.CommonData.HostConnectionSettings(this._HostData.Settings.HostName, srvForm.UserName, srvForm.Password);
                    
                    // Credentials are sent only when one of them changed. SetServerCredentials
                    // runs before the stored settings are replaced, so if it throws, the old
                    // settings remain.
                    if (newSettings.UserName != _HostData.Settings.UserName ||
                          newSettings.Password != _HostData.Settings.Password) 
                    {
                        _ParentForm.SetServerCredentials(newSettings);
                        _HostData.Settings = newSettings;
                    } 
                }
                catch (Exception ex) 
                {
                    ExceptionHandling.ExceptionPolicy.HandleException(ex);
                    MessageBox.Show("Failed to save custom credentials for host.");
                    // Returning here skips saving the monitoring state after a credential failure.
                    return;
                }

                try 
                {
                    // This is saved on every OK, even when unchanged; bool.ToString gives "True"
                    // or "False", which bool.Parse in GetDefaultMonitoringState reads back.
                    _HostData.ManagementClient.SetConfigParameter("DefaultMonitoringState", srvForm.DefaultMonitoringState.ToString(), true);
                }
                catch (Exception ex)
                {
                    ExceptionHandling.ExceptionPolicy.HandleException(ex);
                    MessageBox.Show("Failed to save settings for host.");
                }
            }
        }

        
        /// <summary>
        /// Parses the stored text with bool.Parse, which accepts "True" or "false" in any letter
        /// case but throws on null or on text such as "1"; the caller catches that.
        /// </summary>
        private bool GetDefaultMonitoringState() 
        {
            bool defaultMonitoringState = false;
            string stateStr = _HostData.ManagementClient.GetConfigParameter("DefaultMonitoringState");

            defaultMonitoringState = bool.Parse(stateStr);

            return defaultMonitoringState;
        }

        /// <summary>
        /// Read through the host data, so it follows any replacement of the settings.
        /// </summary>
        public string HostName
        {
            get { return _HostData.Settings.HostName; }
        }

        public CommonHelpers.HyperVInformation HVInfo 
        {
            get { return _HostData.HVInfo; }
        }
    }
}
