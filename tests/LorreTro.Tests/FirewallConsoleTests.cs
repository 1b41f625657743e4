using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Windows.Forms;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.CommonData;
using LorreTro.CommonHelpers.Watchers;
using LorreTro.VirtualFirewall.CommonUIItems;
using LorreTro.VirtualFirewall.ManagementConsole;
using LorreTro.VirtualFirewall.ManagementConsole.Forms;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The console's host nodes over the manager service installed and started as
    /// FirewallServiceTests has it, on this machine (localhost).
    /// </summary>
    [Collection("Firewall service")]
    public class FirewallConsoleTests
    {
        public FirewallConsoleTests(FirewallServiceInstall install)
        {
        }

        /// <summary>
        /// Runs body (which opens modal dialogs) while a timer drives the dialogs that open:
        /// message boxes are closed and their captions returned, others are given to drive.
        /// </summary>
        static List<string> WithDialogs(Action body, Action<Form> drive)
        {
            var boxes = new List<string>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                        if (open.GetType().Name == "MessageBoxForm")
                        {
                            boxes.Add(open.Text);
                            open.Close();
                        }
                        else
                            drive(open);
                };
                timer.Start();
                body();
            }
            return boxes;
        }

        [Fact]
        public void HostSettingsShowAndStoreTheServicesDefaultMonitoringState()
        {
            var host = new MonitoredHostData(new HostConnectionSettings("localhost", "", ""));
            Transaction found = Transaction.Current;
            bool? shown = null;
            var channel = typeof(ManagementServiceClient).GetField("_Channel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            using (var form = new MainForm())
            {
                var node = new HostTreeNode(host, form);
                // The node connects on a thread of its own, replacing any channel opened before.
                for (int i = 0; i < 300 && channel.GetValue(host.ManagementClient) == null; i++)
                    System.Threading.Thread.Sleep(100);
                List<string> boxes = WithDialogs(() => node.ContextMenuStrip.Items[0].PerformClick(), open =>
                {
                    var dialog = open as ServerPropertiesForm;
                    if (dialog == null || shown != null)
                        return;
                    shown = dialog.DefaultMonitoringState;
                    dialog.DefaultMonitoringState = false;
                    dialog.AcceptButton.PerformClick();
                });
                Assert.Empty(boxes);
            }

            Assert.True(shown);
            Assert.Equal("False", host.ManagementClient.GetConfigParameter("DefaultMonitoringState"));
            host.ManagementClient.SetConfigParameter("DefaultMonitoringState", "True", false);
            // A reconnect on this thread (when the node's own failed) left the channel factory's
            // transaction scope as its ambient transaction; aborting the channel would complete it.
            Transaction.Current = found;
            ((System.ServiceModel.ICommunicationObject)channel.GetValue(host.ManagementClient)).Abort();
        }

        [Fact]
        public void HostTreeShowsAHostWhoseServiceCannotBeReached()
        {
            using (var form = new MainForm())
            {
                var tree = (TreeView)form.Controls["hostsTreeView"];
                form.AddHostNode(new HostConnectionSettings("localhost"));
                // The service listens on 127.0.0.1 only.
                form.AddHostNode(new HostConnectionSettings("127.0.0.2"));

                Assert.True(InstalledService.Until(() => tree.Nodes["127.0.0.2"].Text.StartsWith("127.0.0.2 (Connection to management service failed.")));
                Assert.Equal("localhost", tree.Nodes["LOCALHOST"].Text);
            }
        }

        [Fact]
        public void HostScanCommandsReachTheAntivirusServiceForTheHost()
        {
            var queries = new List<string>();
            // The antivirus service's end of the pipes.
            using (var antivirus = new PipeWatcher<PipeMessageData>("vFW_AVQuery_570B93A8-2023-4412-8340-6927A5560098", data =>
            {
                var query = (PipeMessageData)data;
                lock (queries)
                    queries.Add(query.VMId + "|" + query.Information);
                PipeHelper<PipeMessageData>.SendMessage("vFW_AVResponse_" + query.Id,
                    new PipeMessageData(PipeMessageData.TypeOfData.ResponseData) { Id = query.Id, Information = "Running" });
            }))
            using (var form = new MainForm())
            {
                form.AddHostNode(new HostConnectionSettings("localhost"));
                var node = (HostTreeNode)((TreeView)form.Controls["hostsTreeView"]).Nodes["LOCALHOST"];
                var query = ((ToolStripMenuItem)node.ContextMenuStrip.Items[1]).DropDownItems[2];
                antivirus.StartWatcher();
                List<string> boxes = WithDialogs(() => query.PerformClick(), open => { });
                antivirus.StopWatcher();

                Assert.Equal(new[] { "Antivirus on localhost" }, boxes);
                Assert.Equal(new[] { node.HVInfo.ComputerId + "|Query||True|True|False" }, queries);
            }
        }
    }
}
