using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.CommonData;
using LorreTro.VirtualFirewall.CommonUIItems.RemoteInstaller;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using LorreTro.VirtualFirewall.ManagementConsole.CheckUpdateService;

namespace LorreTro.VirtualFirewall.ManagementConsole.Forms
{
    /// <summary>
    /// Main window: the tree of monitored hosts, kept as host elements of the MonitoredHosts
    /// section of the console's configuration file (with their credentials), each managed through
    /// its host's management service.
    /// </summary>
    public class MainForm : Form
    {
        private const string MonitoredHostsNodeName = "MonitoredHosts";

        private readonly List<MonitoredHostData> _Hosts = new List<MonitoredHostData>();

        private MenuStrip mainMenuStrip;
        private ToolStripMenuItem addHostMenuItem;
        private TreeView hostsTreeView;

        public MainForm()
        {
            InitializeComponent();
            Text = AssemblyProperties.AssemblyProduct + " Management Console";
        }

        private static string ConfigurationFile
        {
            get { return AppDomain.CurrentDomain.SetupInformation.ConfigurationFile; }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                XmlDocument configDoc = new XmlDocument();
                configDoc.Load(ConfigurationFile);
                XmlNode hostsNode = configDoc.DocumentElement[MonitoredHostsNodeName];
                if (hostsNode != null)
                {
                    foreach (XmlNode hostNode in hostsNode.SelectNodes("host"))
                    {
                        AddHostNode(HostConnectionSettings.GetFromXmlNode(hostNode));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
                MessageBox.Show("Failed to read the list of hosts.");
            }

            ThreadPool.QueueUserWorkItem(state => CheckForUpdate());
        }

        internal void AddHostNode(HostConnectionSettings settings)
        {
            MonitoredHostData hostData = new MonitoredHostData(settings);
            _Hosts.Add(hostData);
            hostsTreeView.Nodes.Add(new HostTreeNode(hostData, this));
        }

        private void addHostMenuItem_Click(object sender, EventArgs e)
        {
            AddHostForm form = new AddHostForm();
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // The dialog gives its hosts in the common data types' form of the settings; a
                // host already in the tree is left as it is.
                foreach (var host in form.SelectedHosts.Where(o => !hostsTreeView.Nodes.ContainsKey(o.HostName.ToUpper())))
                {
                    HostConnectionSettings settings = new HostConnectionSettings(host.HostName, host.UserName, host.Password);
                    try
                    {
                        SetServerCredentials(settings);
                    }
                    catch (Exception ex)
                    {
                        ExceptionPolicy.HandleException(ex);
                        MessageBox.Show("Failed to save host " + host.HostName + ".");
                        continue;
                    }
                    AddHostNode(settings);
                }
            }
        }

        /// <summary>
        /// Stores the host with its credentials in the console's configuration file, adding it
        /// when it is not there yet.
        /// </summary>
        public void SetServerCredentials(HostConnectionSettings settings)
        {
            XmlDocument configDoc = new XmlDocument();
            configDoc.Load(ConfigurationFile);
            XmlNode hostsNode = configDoc.DocumentElement[MonitoredHostsNodeName];
            XmlNode hostNode = hostsNode.SelectNodes("host").Cast<XmlNode>()
                .FirstOrDefault(o => string.Compare(o.Attributes["name"].Value, settings.HostName, true) == 0);
            if (hostNode == null)
            {
                hostNode = hostsNode.AppendChild(configDoc.CreateElement("host"));
            }
            HostConnectionSettings.SaveToXMLNode(settings, hostNode);
            configDoc.Save(ConfigurationFile);
        }

        private MonitoredHostData GetHostData(HyperVInformation hvInfo)
        {
            return _Hosts.First(o => o.HVInfo == hvInfo);
        }

        /// <summary>
        /// Sends an antivirus command (Start, Stop, Query, Pause, Resume) for a scan of the host
        /// to its management service and shows the state the antivirus service answers.
        /// </summary>
        public void ProcessAVCommand(HyperVInformation hvInfo, string command)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                string state = GetHostData(hvInfo).ManagementClient.PushAVCommand(hvInfo.ComputerId, true, command, null);
                MessageBox.Show(this, state ?? "The antivirus service did not answer.", "Antivirus on " + hvInfo.Name);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
                MessageBox.Show("Failed to send antivirus command to host.");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Shows the last antivirus log record the host's service holds for the host.
        /// </summary>
        public void GetHostAVLog(HyperVInformation hvInfo)
        {
            try
            {
                AVLogRecord record = GetHostData(hvInfo).ManagementClient.GetAVLog(hvInfo.ComputerId).LastOrDefault();
                MessageBox.Show(this, record == null ? "No scan log." : record.Time + Environment.NewLine + record.RecordBody, "Last scan log of " + hvInfo.Name);
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
                MessageBox.Show("Failed to get scan log from host.");
            }
        }

        /// <summary>
        /// Asks the update service whether a newer version exists and shows where to get it; a
        /// failed check is only logged.
        /// </summary>
        private void CheckForUpdate()
        {
            try
            {
                using (VersionServiceClient client = new VersionServiceClient())
                {
                    XmlElement response = client.UpdateCheck(Constant.ProductCode, AssemblyVersion.ProductVersion);
                    XmlNode node = response?.SelectSingleNode("status");
                    if (node != null && node.InnerText == "1" && response.SelectSingleNode("isNewVersion")?.InnerText == "1")
                    {
                        node = response.SelectSingleNode("updateUrl");
                        if (node != null)
                        {
                            string updateUrl = node.InnerText;
                            BeginInvoke((Action)(() => MessageBox.Show(this, "A new version is available at " + updateUrl, Text)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Update check failed: " + ex.Message, "General", TraceEventType.Verbose);
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            mainMenuStrip = new MenuStrip();
            addHostMenuItem = new ToolStripMenuItem();
            hostsTreeView = new TreeView();
            mainMenuStrip.SuspendLayout();
            SuspendLayout();
            // 
            // mainMenuStrip
            // 
            mainMenuStrip.Items.AddRange(new ToolStripItem[] { addHostMenuItem });
            mainMenuStrip.Location = new System.Drawing.Point(0, 0);
            mainMenuStrip.Name = "mainMenuStrip";
            mainMenuStrip.Size = new System.Drawing.Size(584, 24);
            mainMenuStrip.TabIndex = 0;
            // 
            // addHostMenuItem
            // 
            addHostMenuItem.Name = "addHostMenuItem";
            addHostMenuItem.Size = new System.Drawing.Size(71, 20);
            addHostMenuItem.Text = "Add host...";
            addHostMenuItem.Click += new EventHandler(addHostMenuItem_Click);
            // 
            // hostsTreeView
            // 
            hostsTreeView.Dock = DockStyle.Fill;
            hostsTreeView.Location = new System.Drawing.Point(0, 24);
            hostsTreeView.Name = "hostsTreeView";
            hostsTreeView.Size = new System.Drawing.Size(584, 337);
            hostsTreeView.TabIndex = 1;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(584, 361);
            Controls.Add(hostsTreeView);
            Controls.Add(mainMenuStrip);
            MainMenuStrip = mainMenuStrip;
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Load += new EventHandler(MainForm_Load);
            mainMenuStrip.ResumeLayout(false);
            mainMenuStrip.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
