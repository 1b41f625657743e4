/*
 * Shows cluster validation tests, grouped by category, in a checkable tree, runs the checked ones
 * through ClusterHelper and offers the resulting report file for opening. Loading fills the tree
 * from a thread-pool query, and Run Tests builds an include list from the checked nodes, then runs
 * TestCluster off the UI thread. Progress and results go back to the UI thread through _uiFactory.
 * One CancellationTokenSource, cancelled when the form closes, is shared by both paths, and any
 * exception seen after cancellation is dropped silently. _reportFile carries the renamed report
 * path to the Open Report button and the link label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.PSAdapter;
using LorreTro.UI;
using log4net;
using Task = System.Threading.Tasks.Task;
using TaskFactory = System.Threading.Tasks.TaskFactory;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;
using TaskContinuationOptions = System.Threading.Tasks.TaskContinuationOptions;
using CancellationTokenSource = System.Threading.CancellationTokenSource;

namespace LorreTro.Manager
{
    public partial class TestClusterForm : Form
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Schedules work on the synchronization context captured in the constructor, so every task
        /// started here touches controls on the UI thread.
        /// </summary>
        private readonly TaskFactory _uiFactory;
        /// <summary>
        /// Only one of _clusterName and _nodes is set, depending on the public constructor. Code
        /// chooses the cluster path when _clusterName is not null or empty.
        /// </summary>
        private readonly string _clusterName;
        private readonly string[] _nodes;
        /// <summary>
        /// Stays empty until a run returns a report, then holds the path of the renamed .mht file.
        /// </summary>
        private string _reportFile;

        private TestClusterForm(IHyperVManager hvManager)
        {
            InitializeComponent();

            Icon = ProductInfo.GetMainIcon();
            // This must come after InitializeComponent, because creating the first control
            // installs the WinForms synchronization context. FromCurrentSynchronizationContext
            // throws if there is no context on this thread.
            _uiFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
            // The Open Report button is only shown when the local system has a full GUI.
            buttonOpen.Visible = hvManager.LocalOperatingSystem.IsFullGui;
        }

        public TestClusterForm(IHyperVManager hvManager, string clusterName)
            : this(hvManager)
        {
            _clusterName = clusterName;
            // For example, cluster "C1" gives the title "Validate a cluster 'C1'".
            Text = !string.IsNullOrEmpty(_clusterName)
                ? string.Format("Validate a cluster '{0}'", _clusterName)
                : "Validate cluster configuration";
        }

        /// <summary>
        /// Sealed, so setting Text in the constructor cannot dispatch to an override in a derived
        /// class.
        /// </summary>
        public override sealed string Text { get { return base.Text; } set { base.Text = value; } }

        public TestClusterForm(IHyperVManager hvManager, string[] nodes)
            : this(hvManager)
        {
            // The title keeps the designer text in this case.
            _nodes = nodes;
        }

        private void TestClusterForm_Load(object sender, EventArgs e)
        {
            buttonRunTests.Enabled = buttonOpen.Enabled = treeViewTests.Enabled = false;
            labelInfo.Text = Loading;
            // The lambda starts on the UI thread, so code after each await resumes there and can
            // touch the tree. Exceptions are caught inside because the returned task is never
            // observed.
            Task taskfactory = _uiFactory.StartNew(async () =>
            {
                try
                {
                    SetInfoText("Loading tests list ...");
                    // The query runs on the thread pool so the form stays responsive while tests
                    // are listed.
                    var groups = await Task.Run(GetTesterlist);
                    // ATTENTION: check execution here for cancel option!
                    _cts.Token.ThrowIfCancellationRequested();
                    foreach (var kvp in groups)
                    {
                        var groupNode = new TreeNode(kvp.Key);
                        foreach (var tuples in kvp.Value)
                        {
                            // Each test becomes a child node, and its description becomes the
                            // tooltip.
                            var node = new TreeNode(tuples.Item1) { ToolTipText = tuples.Item2 };
                            groupNode.Nodes.Add(node);                          
                        }
                        treeViewTests.Nodes.Add(groupNode);
                    }
                    treeViewTests.Enabled = true;
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Once closing has started, errors such as those from disposed controls are
                    // neither shown nor logged.
                    if (_cts.Token.IsCancellationRequested)
                        return;
                    SetInfoText(string.Format("{0}. Error: {1}", "Get test cluster list failed", ex.Message));
                    Log.Error("Get test cluster list failed", ex);
                }
                // This runs after success, after a failure already reported, and after a plain
                // cancellation. It clears the info text in each case.
                buttonRunTests.Enabled = true;
                SetInfoText(string.Empty);
            });
        }

        /// <summary>
        /// Gets (group, name, description) triples and groups them by the first item. For example,
        /// ("G","t1","d1") and ("G","t2","d2") become "G" mapped to [("t1","d1"),("t2","d2")].
        /// </summary>
        private async System.Threading.Tasks.Task<Dictionary<string, List<Tuple<string, string>>>> GetTesterlist()
        {
            using (var clusterHelper = new ClusterHelper(useLocal: true))
            {
                var testlist =  string.IsNullOrEmpty(_clusterName)
                    ? await clusterHelper.TestClusterListTests(_nodes, _cts.Token)
                    : await clusterHelper.TestClusterListTests(_clusterName, _cts.Token);

                return testlist
                    .GroupBy(t => t.Item1)
                    .ToDictionary(
                        t => t.Key, 
                        t => t.Select(g => new Tuple<string, string>(g.Item2, g.Item3)).ToList());
            }
        }

        private static string QuoteString(string text)
        {
            // For example, "Storage" becomes "\"Storage\"". Inner quotes are not escaped.
            return string.Format("\"{0}\"", text);
        }

        /// <summary>
        /// This is the handler for Run Tests. It builds the include list, runs the validation,
        /// renames the report files and re-enables the controls.
        /// </summary>
        private async void buttonOk_Click(object sender, EventArgs e)
        {
            EventHandler<System.Management.Automation.ProgressRecord> progressEventAction = null;
            var ct = _cts.Token;
            try
            {
                // ReSharper disable PossibleNullReferenceException
                buttonRunTests.Enabled = buttonOpen.Enabled = treeViewTests.Enabled = false;
                // ReSharper restore PossibleNullReferenceException
                SetInfoText(string.Empty);
                _reportFile = string.Empty;
                var includeTests = new StringBuilder();
                // A group counts only with all its tests checked. All() is also true for an empty
                // tree. In that case includeTests stays empty and null is passed as the test list.
                // Below, only checked group nodes are considered.
                var allChecked = treeViewTests.Nodes.Cast<TreeNode>().All(n => n.Checked && n.Nodes.Cast<TreeNode>().All(c => c.Checked));
                if (!allChecked)
                {
                    var groupedNodesAll = treeViewTests.Nodes
                        .Cast<TreeNode>()
                        .Where(n => n.Checked && n.Nodes.Cast<TreeNode>().All(c => c.Checked))
                        .ToArray();

                    // These are checked groups that still have an unchecked child. From them, only
                    // the checked children are listed by name.
                    var groupedNodesPartially = treeViewTests.Nodes
                        .Cast<TreeNode>()
                        .Where(n => n.Checked && n.Nodes.Cast<TreeNode>().Any(c => !c.Checked))
                        .ToArray();

                    // Example: group A is fully checked, and group B is checked with only b1 of b1
                    // and b2 checked. The result is "\"A\", \"b1\"". Groups left unchecked add
                    // nothing, even if some of their children are checked.
                    includeTests.Append(string.Join(", ", groupedNodesAll.Select(n => QuoteString(n.Text))));
                    var partiallyTests =
                    string.Join(", ", groupedNodesPartially
                            .SelectMany(n => n.Nodes
                                .Cast<TreeNode>()
                                .Where(c => c.Checked)
                                .Select(c => QuoteString(c.Text))));
                    if (!string.IsNullOrEmpty(partiallyTests))
                    {
                        if (includeTests.Length > 0)
                            includeTests.Append(", ");
                        includeTests.Append(partiallyTests);
                    }
                }
                using (var clusterHelper = new ClusterHelper(useLocal: true))
                {
                    progressBarTestCluster.Value = 0;
                    progressBarTestCluster.Visible = true;
                    clusterHelper.ProgressEventHandler = progressEventAction = (o, record) =>
                    {
                        // Progress records may come on any thread, so each update is posted to the
                        // UI. Passing ct means updates still queued when the form closes are never
                        // run.
                        _uiFactory.StartNew(() =>
                        {
                            SetInfoText(record.StatusDescription);
                            // PercentComplete can be -1 for unknown progress, and setting Value
                            // outside Minimum..Maximum would throw.
                            if (record.PercentComplete >= progressBarTestCluster.Minimum 
                                && record.PercentComplete <= progressBarTestCluster.Maximum)
                                progressBarTestCluster.Value = record.PercentComplete;
                        }, ct); 
                    };
                    var productName = ProductInfo.GetProductName();
                    var clusterInfo = !string.IsNullOrEmpty(_clusterName)
                        ? string.Format(" Cluster '{0}'", _clusterName)
                        : string.Empty;
                    var reportNameBase = productName + clusterInfo + " validation report";

                    // The timestamp (yyyyMMdd_HHmmss) gives each run's report files a different
                    // base name.
                    var reportName = string.Format("{0} generated at {1}", reportNameBase, DateTime.Now.ToString("yyyyMMdd_HHmmss"));

                    // The include list is passed as null when no filter was built, which happens
                    // when everything is checked or the tree is empty.
                    _reportFile = await Task.Run(
                        () => !string.IsNullOrEmpty(_clusterName)
                            ? clusterHelper.TestCluster(_clusterName,
                                includeTests.Length > 0 ? includeTests.ToString() : null, null, null, ct)
                            : clusterHelper.TestCluster(_nodes,
                                includeTests.Length > 0 ? includeTests.ToString() : null, null, null, ct), ct);

                    Log.Debug(_reportFile);

                    // If no report path comes back, no link is shown, and the controls are only
                    // re-enabled below.
                    if (!string.IsNullOrEmpty(_reportFile))
                    {
                        try
                        {
                            // The last result file is always saved as XML file
                            var sreportNameXmlLast = Path.Combine(Path.GetDirectoryName(_reportFile), string.Format("{0}.{1}", Path.GetFileNameWithoutExtension(_reportFile), "xml"));
                            var sreportNameMht = Path.Combine(Path.GetDirectoryName(_reportFile), string.Format("{0}.{1}", reportName, "mht"));

                            // Both files are renamed by copying and deleting. The .mht and its
                            // sibling .xml, which share the returned file's base name in the same
                            // directory, both take reportName as their base name.
                            File.Copy(_reportFile, sreportNameMht);
                            File.Copy(sreportNameXmlLast, Path.Combine(Path.GetDirectoryName(_reportFile), string.Format("{0}.{1}", reportName, "xml")));
                            File.Delete(_reportFile);
                            File.Delete(sreportNameXmlLast);

                            _reportFile = sreportNameMht;
                        }
                        catch (ArgumentException ex)
                        {
                            Log.Error(string.Format("Error occured during prepare report file: '{0}'", _reportFile), ex);
                            throw;
                        }
                        buttonOpen.Enabled = true;
                        SetLinkLabel();
                        // Passing null swaps the info label for the report link, which sits in the
                        // same place.
                        SetInfoText(null);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                if (ct.IsCancellationRequested)
                    return;
                SetInfoText(string.Format("{0}. Error: {1}", "Execute validate cluster failed", ex.Message));
                Log.Error("Execute validate cluster failed", ex);
            }
            // This is skipped by the early return when an error follows a cancellation.
            progressBarTestCluster.Visible = false;
            buttonRunTests.Enabled = treeViewTests.Enabled = true;
        }

        /// <summary>
        /// Shows one link over the whole text. It is tagged with the path, but the click handler
        /// reads _reportFile instead.
        /// </summary>
        private void SetLinkLabel()
        {
            linkLabelReport.Visible = true;
            linkLabelReport.Text = string.Format("Report file name: {0}", _reportFile);
            linkLabelReport.Links.Clear();
            var link = new LinkLabel.Link { Tag = _reportFile };
            linkLabelReport.Links.Add(link);
        }

        // ReSharper disable once InconsistentNaming
        private void SetInfoText(string infoText)
        {
            // Passing null shows the link and hides the label. Any string, even an empty one,
            // shows the label and hides the link.
            linkLabelReport.Visible = infoText == null;
            labelInfo.Visible = infoText != null;
            labelInfo.Text = infoText ?? string.Empty;
        }

        private void TestClusterForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancels the pending load or run. Their handlers then skip error reporting, and
            // queued progress updates are dropped.
            _cts.Cancel();
        }

        private void OpenReportFile()
        {
            // Opens the report only after a run has set a path. Both the button and the link land
            // here.
            if (!string.IsNullOrEmpty(_reportFile))
                ProductInfo.ShellExecute(_reportFile);
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            OpenReportFile();
        }

        private void linkLabelReport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenReportFile();
        }
    }
}
