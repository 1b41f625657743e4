/*
 * Shows one virtual machine's replication statistics in a two-tab dialog. The constructor stores
 * the replication info, the VM and the manager, fills the title, and removes the Extended tab
 * unless the VM is extending its replica. The Load handler then fetches statistics through the
 * manager, first for the main replication and then, under the same condition, for the extended
 * replica. It formats the first statistics record into the labels, and the Close button ends the
 * dialog with Cancel.
 */
using System;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;
using LorreTro.Helpers;
using LorreTro.UI;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class ReplicationStatistics : Form
    {
        #region Init

        /// <summary>
        /// Replication info
        /// </summary>
        private readonly VmReplicationInfo _info;

        /// <summary>
        /// VMInfo
        /// </summary>
        private readonly VMInfo _vm;

        /// <summary>
        /// Hyper-V Manager
        /// </summary>
        readonly IHyperVManager _hyperVManager;

        #endregion

        /// <summary>
        /// The three arguments are dereferenced without checks, so the constructor and Load need
        /// all of them to be non-null.
        /// </summary>
        public ReplicationStatistics(VmReplicationInfo info, VMInfo vm, IHyperVManager hyperVManager)
        {
            // Must run first: it creates the controls, and it sets Text to a template with {0} and
            // {1} placeholders that the next lines fill.
            InitializeComponent();
            _info = info;
            _vm = vm;
            _hyperVManager = hyperVManager;

            // Fills the title template with the VM name and its host's object name.
            Text = string.Format(Text, _vm.VmName, _vm.Host.ObjectName);
            Icon = ProductInfo.GetMainIcon();

            // Uses the same test as the early return in Load. If the two tests diverge, the page
            // can show empty labels, or it can be filled while removed.
            if (_info.ReplicaExtendedType != ReplicaExtended.Extending || _info.ExtendedReplica == null)
                tabControl.TabPages.Remove(tabPageExtended);
        }

        /// <summary>
        /// Sealing the override means the constructor's assignment to Text cannot call into a
        /// derived class.
        /// </summary>
        public sealed override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        /// <summary>
        /// Wired to buttonClose. That button is also the form's CancelButton, so Esc ends the
        /// dialog the same way.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void ReplicationStatistics_Load(object sender, EventArgs e)
        {
            // The wait cursor stays up while the statistics calls block the UI thread, and it is
            // restored when the block ends, even on an exception.
            using (new WaitCursor())
            {
                // The false flag asks for the main replication's statistics. Only the first entry
                // of Item1 is read below, so the result must hold at least one.
                var replicationStatistics = _hyperVManager.GetReplicationStatisticsAsync(_info, _vm, false).GetResult();
                
                // Counts and times are formatted with the invariant culture, so their text does
                // not vary with the user's locale.
                labelVssSnapshotFailureCount.Text =
                    replicationStatistics.Item1[0].ApplicationConsistentSnapshotFailureCount.ToString(
                        System.Globalization.CultureInfo.InvariantCulture);
                labelEndStatisticTime.Text =
                    replicationStatistics.Item1[0].EndStatisticTime.ToString(
                        System.Globalization.CultureInfo.InvariantCulture);

                // A value equal to file time zero, in local time, is treated as having no test
                // failover. The row's value label and its caption are then both hidden.
                if (replicationStatistics.Item1[0].LastTestFailoverTime !=
                    DateTime.FromFileTime(0).ToLocalTime())
                {
                    labelLastTestFailoverTime.Text =
                        replicationStatistics.Item1[0].LastTestFailoverTime.ToString(
                            System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    labelLastTestFailoverTime.Visible = false;
                    labelLastTestFailoverTimeText.Visible = false;
                }
                
                // Latency is a count of seconds. For example, 3725 becomes 01:02:05.
                labelMaxReplicationLatency.Text =
                    TimeSpan.FromSeconds(
                        replicationStatistics.Item1[0].MaxReplicationLatency).ToString();
                // Byte sizes go through ToPrettySize with an argument of 0, the same for every
                // size on both tabs.
                labelMaxReplicationSize.Text = replicationStatistics.Item1[0].MaxReplicationSize.ToPrettySize(0);
                labelNetworkFailureCount.Text =
                    replicationStatistics.Item1[0].NetworkFailureCount.ToString(
                        System.Globalization.CultureInfo.InvariantCulture);
                labelPendingReplicationSize.Text = replicationStatistics.Item1[0].PendingReplicationSize.ToPrettySize(0);
                labelReplicationFailureCount.Text =
                    replicationStatistics.Item1[0].ReplicationFailureCount.ToString(
                        System.Globalization.CultureInfo.InvariantCulture);
                // Health and state are shown through AsString rather than ToString, while Mode
                // below uses ToString.
                labelReplicationHealth.Text = replicationStatistics.Item1[0].ReplicationHealth.AsString();
                labelReplicationLatency.Text =
                    TimeSpan.FromSeconds(
                        replicationStatistics.Item1[0].ReplicationLatency).ToString();
                labelReplicationMissCount.Text =
                    replicationStatistics.Item1[0].ReplicationMissCount.ToString(
                        System.Globalization.CultureInfo.InvariantCulture);
                labelReplicationSize.Text =
                    replicationStatistics.Item1[0].ReplicationSize.ToPrettySize(0);
                labelReplicationSuccessCount.Text =
                    replicationStatistics.Item1[0].ReplicationSuccessCount.ToString(
                        System.Globalization.CultureInfo.InvariantCulture);
                labelStartStatisticTime.Text =
                    replicationStatistics.Item1[0].StartStatisticTime.ToString(
                        System.Globalization.CultureInfo.InvariantCulture);

                // These four rows come from the stored replication info, not from the fetched
                // statistics.
                labelReplicationState.Text = _info.ReplicationState.AsString();
                labelReplicationMode.Text = _info.Mode.ToString();
                labelPrimaryConnectionPoint.Text = _info.Settings.PrimaryConnectionPoint;
                labelRecoveryConnectionPoint.Text = _info.Settings.RecoveryConnectionPoint;

                // Returns early when there is no extended replica. The tab was already removed in
                // the constructor, so its labels stay empty.
                if (_info.ReplicaExtendedType != ReplicaExtended.Extending || _info.ExtendedReplica == null) return;
                {
                    // The true flag asks for the extended replica's statistics. This is a second
                    // blocking call under the same wait cursor.
                    var tuple = _hyperVManager.GetReplicationStatisticsAsync(_info, _vm, true).GetResult();

                    labelExtVssSnapshotFailureCount.Text =
                        tuple.Item1[0].ApplicationConsistentSnapshotFailureCount.ToString(
                            System.Globalization.CultureInfo.InvariantCulture);
                    labelExtEndStatisticTime.Text =
                        tuple.Item1[0].EndStatisticTime.ToString(
                            System.Globalization.CultureInfo.InvariantCulture);

                    // Uses the same file-time-zero test as the main tab, hiding both labels of
                    // this row.
                    if (tuple.Item1[0].LastTestFailoverTime !=
                        DateTime.FromFileTime(0).ToLocalTime())
                    {
                        labelExtLastTestFailoverTime.Text =
                            tuple.Item1[0].LastTestFailoverTime.ToString(
                                System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        labelExtLastTestFailoverTime.Visible = false;
                        labelExtLastTestFailoverTimeText.Visible = false;
                    }

                    // Converts seconds to a TimeSpan in the same way as the main tab.
                    labelExtMaxReplicationLatency.Text =
                        TimeSpan.FromSeconds(
                            tuple.Item1[0].MaxReplicationLatency).ToString();
                    labelExtMaxReplicationSize.Text = tuple.Item1[0].MaxReplicationSize.ToPrettySize(0);
                    labelExtNetworkFailureCount.Text =
                        tuple.Item1[0].NetworkFailureCount.ToString(
                            System.Globalization.CultureInfo.InvariantCulture);
                    labelExtPendingReplicationSize.Text =
                        tuple.Item1[0].PendingReplicationSize.ToPrettySize(0);
                    labelExtReplicationFailureCount.Text =
                        tuple.Item1[0].ReplicationFailureCount.ToString(
                            System.Globalization.CultureInfo.InvariantCulture);
                    labelExtReplicationHealth.Text = tuple.Item1[0].ReplicationHealth.AsString();
                    labelExtReplicationLatency.Text =
                        TimeSpan.FromSeconds(
                            tuple.Item1[0].ReplicationLatency).ToString();
                    labelExtReplicationMissCount.Text =
                        tuple.Item1[0].ReplicationMissCount.ToString(
                            System.Globalization.CultureInfo.InvariantCulture);
                    labelExtReplicationSize.Text =
                        tuple.Item1[0].ReplicationSize.ToPrettySize(0);
                    labelExtReplicationSuccessCount.Text =
                        tuple.Item1[0].ReplicationSuccessCount.ToString(
                            System.Globalization.CultureInfo.InvariantCulture);
                    labelExtStartStatisticTime.Text =
                        tuple.Item1[0].StartStatisticTime.ToString(
                            System.Globalization.CultureInfo.InvariantCulture);

                    // State, mode and connection points here come from ExtendedReplica, not from
                    // the main replication info.
                    labelExtReplicationState.Text = _info.ExtendedReplica.ReplicationState.AsString();
                    labelExtReplicationMode.Text = _info.ExtendedReplica.Mode.ToString();

                    labelExtPrimaryConnectionPoint.Text = _info.ExtendedReplica.Settings.PrimaryConnectionPoint;
                    labelExtRecoveryConnectionPoint.Text = _info.ExtendedReplica.Settings.RecoveryConnectionPoint;
                }
            }
        }
    }
}
