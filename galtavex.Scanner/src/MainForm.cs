/*
 * Runs a one-window scanner for a Hyper-V host. On load it fills static rich text, shows the OS
 * and host name, and prepares typed report tables; the Start/Stop button then runs ScanThread on a
 * worker thread. The worker checks four areas in order (virtual firewall, intrusion detection,
 * performance counters, antivirus) and reports each result as a colored count on a tile through
 * SetTile, and its progress through SetProgressState; both marshal onto the UI thread with Invoke.
 * Detail texts are kept in string fields for the tile click handlers, and the same results fill
 * the report tables behind the View report button. Stopping sets stopEvent, which the worker polls
 * between areas, and progress 100 returns the form to Idle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using LorreTro.Metro;
using LorreTro.Metro.Components;
using LorreTro.Metro.Controls;
using LorreTro.Metro.Forms;
using LorreTro.Scanner.Data;
using LorreTro.Scanner.Utilities;
using LorreTro.UI;
using Microsoft.Reporting.WinForms;

namespace LorreTro.Scanner
{
    /// <summary>
    /// Tile colors follow the legend built in InitializeComponent: Dark means not analyzed, Green
    /// healthy, Yellow healthy with warnings and Magenta critical. Each area tile's TileCount is
    /// the number of issues found for that area.
    /// </summary>
    public class MainForm : MetroForm
    {

        /// <summary>
        /// Typed dataset created in MainForm_Load. The five table fields below point into it; they
        /// are cleared at the start of each scan, filled by the worker, and bound by name in
        /// metroButton1_Click.
        /// </summary>
        private ScannerReport _scannerReport;
        private ScannerReport.ReportGlobalsDataTable _dtReportGlobals;
        private ScannerReport.FirewallingDataTable _dtFirewalling;
        private ScannerReport.PerformanceDataTable _dtPerformance;
        private ScannerReport.NetworkPerformanceDataTable _dtNetworkPerf;
        private ScannerReport.StoragePerformanceDataTable _dtStoragePerf;
        /// <summary>
        /// btnStartStopScan_Click branches on this state, and SetProgressState with progress 100
        /// sets it back to Idle.
        /// </summary>
        private enum ApplicationState
        {
            Idle,
            Scanning,
        }

        /// <summary>
        /// Worker running ScanThread. SetProgressState sets this to null when progress reaches 100,
        /// so code that still needs the thread after that must hold its own copy.
        /// </summary>
        private Thread _workingThread;
        /// <summary>
        /// Signalled by the Stop branch of btnStartStopScan_Click and reset by the worker when a
        /// scan begins. The worker polls it with WaitOne(0) between areas, and the antivirus engine
        /// also receives it.
        /// </summary>
        private ManualResetEvent stopEvent = new ManualResetEvent(false);
        private ApplicationState _applicationState = ApplicationState.Idle;
        /// <summary>
        /// Last progress text without the animated dots, so tScanActivity_Tick rebuilds the label
        /// from it instead of piling up dots.
        /// </summary>
        private string _progressStateText;
        /// <summary>
        /// Per-area detail texts are built by the worker and shown by the tile click handlers; the
        /// worker resets each one to empty when a scan starts.
        /// </summary>
        private string vFirewallState;
        private string idsState;
        private string perfState;
        private bool monitorInstalled;
        private volatile string avState;
        private bool avInstalled;
        private bool vFirewallInstalled;
        /// <summary>
        /// Result of the last DoPerformanceScan, handed to the performance window by
        /// metroTile5_Click.
        /// </summary>
        private PerformanceDetails _performanceDetails;
        /// <summary>
        /// Dot count for the activity animation, cycling from 0 to 6.
        /// </summary>
        private int _scanActivityDots;

        /// <summary>
        /// Designer container that owns the activity timer; it is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private MetroTabControl tabMain;
        private MetroTabPage tabProductsPage;
        private MetroToolTip metroToolTip;
        private MetroTabPage tabAboutPage;
        private MetroTabPage tabSystemScanPage;
        private MetroButton btnStartStopScan;
        private MetroProgressBar pbScanProgress;
        private MetroTile mtVMFirewalling;
        private MetroTile mtIntrusionDetection;
        private MetroTile mtVirusProtection;
        private MetroTile mtPerformance;
        private MetroLabel lblScanProgress;
        private System.Windows.Forms.RichTextBox rtbProducts;
        private System.Windows.Forms.RichTextBox rtbAbout;
        private MetroLabel lblLegendError;
        private MetroTile mtLegendError;
        private MetroLabel lblLegendWarning;
        private MetroTile mtLegendWarning;
        private MetroLabel lblLegendOK;
        private MetroTile mtLegendOK;
        private MetroLabel lblLegendNoInfo;
        private MetroTile mtLegendNoInfo;
        private MetroLabel lblScannerDescription;
        private System.Windows.Forms.Timer tScanActivity;
        /// <summary>
        /// View report button: hidden when a scan starts or is stopped, and shown by
        /// SetSuccessfullState only after a complete scan.
        /// </summary>
        private MetroButton metroButton1;
        private MetroLabel lblWindowsVersion;

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The report tables must be assigned here before any scan, because ScanThread clears them
        /// first; the /scan autostart is placed last so that this setup has already run.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Both tabs load rich text from embedded resources through in-memory streams that are
            // disposed after loading.
            using (var ms = new MemoryStream(global::LorreTro.Scanner.Properties.Resources.Products))
                rtbProducts.LoadFile(ms, RichTextBoxStreamType.RichText);

            using (var ms = new MemoryStream(global::LorreTro.Scanner.Properties.Resources.AboutUs))
                rtbAbout.LoadFile(ms, RichTextBoxStreamType.RichText);

            // Each WMI query is given a fallback value, and that fallback appears in the label in
            // place of the OS caption or host name.
            string os = WMIHelper.GetSingle<string>("SELECT Caption FROM Win32_OperatingSystem", "UNKNOWN OS");
            string name = WMIHelper.GetSingle<string>("SELECT DNSHostName FROM Win32_ComputerSystem", "localhost");
            string hyperV = "";
            // Hyper-V counts as present when the virtualization namespace query runs without
            // throwing. No rows are read, and any exception leaves hyperV empty. ScanThread
            // repeats the same probe.
            try
            {
                // check if Hyper-V WMI
                var scope = new ManagementScope(@"root\virtualization\v2");
                var query = new ObjectQuery("SELECT * FROM Msvm_ComputerSystem");
                using (var searcher = new ManagementObjectSearcher(scope, query))
                using (var objects = searcher.Get())
                {
                    // query succeeds
                    hyperV = ", Hyper-V Role is enabled";
                }
            }
            catch
            {
                // query failed
            }
            // Placeholder {5} is the host name, so the text reads, for example, HOST1 running
            // <caption> (10.0, Build 17763), Hyper-V Role is enabled. The version numbers come
            // from Environment.OSVersion, not from WMI.
            lblWindowsVersion.Text = string.Format("{5} running {0} ({1}.{2}, Build {3}){4}",
                os, Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor,
                Environment.OSVersion.Version.Build, hyperV, name);

            _scannerReport = new ScannerReport();
            _dtReportGlobals = _scannerReport.ReportGlobals;
            _dtFirewalling = _scannerReport.Firewalling;
            _dtPerformance = _scannerReport.Performance;
            _dtNetworkPerf = _scannerReport.NetworkPerformance;
            _dtStoragePerf = _scannerReport.StoragePerformance;

            // Ordinal, case-sensitive suffix test on the whole command line, so /scan starts a
            // scan only when it is the last argument. PerformClick runs the same handler as a user
            // click.
            if (Environment.CommandLine.EndsWith("/scan"))
            {
                btnStartStopScan.PerformClick();
            }
        }

        /// <summary>
        /// Returns a tile to the not-analyzed look (Dark, count 0) and disables it, so its details
        /// cannot be opened during a scan; SetTile enables it again once its area is done.
        /// </summary>
        private void WipeTile(MetroTile tile)
        {
            tile.Enabled = false;
            tile.Style = global::LorreTro.Metro.MetroColorStyle.Dark;
            tile.TileCount = 0;
        }

        /// <summary>
        /// Toggles on _applicationState. Start wipes the tiles, starts the worker and begins the
        /// dot animation. Stop signals stopEvent, waits up to 10 seconds for the worker, aborts it
        /// if it is still alive, and then restores the idle controls itself.
        /// </summary>
        private void btnStartStopScan_Click(object sender, EventArgs e)
        {
            if (_applicationState == ApplicationState.Idle)
            {
                // The state switches before the worker starts, so a second click reaches the Stop
                // branch.
                _applicationState = ApplicationState.Scanning;

                WipeTile(mtVMFirewalling);
                WipeTile(mtIntrusionDetection);
                WipeTile(mtVirusProtection);
                WipeTile(mtPerformance);

                btnStartStopScan.Text = "Stop Scan...";
                _workingThread = new Thread(ScanThread);
                _workingThread.Start();
                tScanActivity.Enabled = true;

                metroButton1.Visible = false;
            }
            else if (_applicationState == ApplicationState.Scanning)
            {
                using (var safe = new WaitCursor())
                {
                    // Signalling comes first so a worker between areas leaves at its next check.
                    // The button is disabled while waiting so another click cannot enter this
                    // branch again.
                    stopEvent.Set();

                    btnStartStopScan.Enabled = false;
                    // give thread some time to stop gracefully, serving meanwhile the calls it
                    // makes onto this thread; its last one (progress 100) clears _workingThread
                    var thread = _workingThread;
                    var until = DateTime.Now.AddSeconds(10);
                    // A plain Join would stall here, because the worker's Invoke calls wait on
                    // this thread. Using the local copy keeps the loop working after
                    // _workingThread has been set to null.
                    while (!thread.Join(100) && DateTime.Now < until)
                        Application.DoEvents();
                    // For example, a worker still sampling counters after 10 seconds is aborted,
                    // and ScanThread's ThreadAbortException handler then reports Interrupted.
                    if (thread.IsAlive)
                    {
                        thread.Abort();
                        SetProgressState("System scan was interrupted...", 100);
                    }
                    _applicationState = ApplicationState.Idle;
                    btnStartStopScan.Text = "Start Scan";
                    btnStartStopScan.Enabled = true;
                    metroButton1.Visible = false;

                    tScanActivity.Enabled = false;
                }
            }
            else
            {
                throw new ApplicationException("Invalid application state.");
            }
        }

        /// <summary>
        /// Marshals to the UI thread with a blocking Invoke, so the worker waits until the label
        /// and bar are updated. Progress 100 ends a scan on every path: it highlights the label,
        /// clears the worker reference, returns to Idle, stops the dot timer and resets the button
        /// text. Callers in this file pass values from 0 to 100.
        /// </summary>
        private void SetProgressState(string text, int progress)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string, int>(SetProgressState), text, progress);
                return;
            }
            lblScanProgress.ForeColor = global::LorreTro.Metro.MetroColors.Black;
            lblScanProgress.FontWeight = global::LorreTro.Metro.MetroLabelWeight.Light;

            pbScanProgress.Value = progress;
            if (progress == 100)
            {
                lblScanProgress.ForeColor = global::LorreTro.Metro.MetroColors.LorreTroOrange;
                lblScanProgress.FontWeight = global::LorreTro.Metro.MetroLabelWeight.Regular;
                _workingThread = null;
                _applicationState = ApplicationState.Idle;
                tScanActivity.Enabled = false;
                btnStartStopScan.Text = "Start Scan";
            }
            // Storing the plain text lets the timer add dots to this base text on each tick.
            lblScanProgress.Text = _progressStateText = text;
        }

        /// <summary>
        /// Enables the tile so its click handler can open the details, then sets the issue count
        /// and color. It marshals to the UI thread the same way SetProgressState does.
        /// </summary>
        private void SetTile(MetroTile tile, LorreTro.Metro.MetroColorStyle style, int count)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<MetroTile, LorreTro.Metro.MetroColorStyle, int>(SetTile), tile, style, count);
                return;
            }
            tile.Enabled = true;
            tile.TileCount = count;
            tile.Style = style;
        }

        /// <summary>
        /// Worker body. Areas run in a fixed order, and each ends with SetTile and a stop check.
        /// Leaving early by ThreadInterruptedException or abort still reports progress 100, so the
        /// UI returns to Idle. The globals row is added only after all four areas, so an
        /// interrupted scan leaves that table empty.
        /// </summary>
        private void ScanThread(object o)
        {
            // The tables are emptied before the try, so a new scan never shows rows from the
            // previous one, even when it stops early.
            _dtFirewalling.Clear();
            _dtNetworkPerf.Clear();
            _dtPerformance.Clear();
            _dtReportGlobals.Clear();
            _dtStoragePerf.Clear();

            try
            {
                // The reset happens here, not at Stop, so a stop signal left over from the last
                // run cannot end the new scan at its first check.
                stopEvent.Reset();
                vFirewallState = string.Empty;
                idsState = string.Empty;
                perfState = string.Empty;
                avState = string.Empty;

                SetProgressState("Checking prerequisites", 0);
                bool hyperVInstalled = false;
                // Same probe as in MainForm_Load. Without the virtualization namespace, the scan
                // ends here with progress 100 and every tile stays Dark and disabled.
                try
                {
                    // check if Hyper-V WMI
                    var scope = new ManagementScope(@"root\virtualization\v2");
                    var query = new ObjectQuery("SELECT * FROM Msvm_ComputerSystem");
                    using (var searcher = new ManagementObjectSearcher(scope, query))
                    using (var objects = searcher.Get())
                    {
                        // query succeeds
                        hyperVInstalled = true;
                    }
                }
                catch
                {
                    // query failed
                }

                if (!hyperVInstalled)
                {
                    SetProgressState("This computer has no Hyper-V role enabled. Could not proceed.", 100);
                    return;
                }

                // One globals row collects the summary texts and tile results during the scan; it
                // is added to its table at the end.
                var rgRow = _dtReportGlobals.NewReportGlobalsRow();

                SetProgressState("Analyzing if VMs are firewalled and protected", 2);
                int issues = 0;
                MetroColorStyle sectionState;
                // vFirewall maps switch names to numeric states. Under DataCenter: no switches is
                // critical; all states 2 is green; some 2 is yellow with one issue per other
                // switch (states 2, 0, 1 give 2 issues); no 2 at all is critical.
                using (var shell = new ShellAdapter(null, null, null))
                {
                    var vFirewall = shell.GetvFirewallState();
                    if (SecurityManager.InstalledVersion == SecurityManagerVersion.DataCenter)
                    {
                        if (vFirewall.Count == 0)
                        {
                            vFirewallState = "No virtual switch was discovered.";
                            sectionState = MetroColorStyle.Magenta;
                            issues = 1;
                        }
                        else if (vFirewall.All(p => p.Value == 2))
                        {
                            vFirewallState = "Virtual Switch Filtering Extension is enabled.\r\n";
                            vFirewallState += "Virtual machines are firewalled and protected.";
                            sectionState = MetroColorStyle.Green;
                        }
                        else if (vFirewall.Any(p => p.Value == 2))
                        {
                            vFirewallState = "Virtual Switch Filtering Extension is enabled partially.\r\n";
                            vFirewallState += "Some virtual machines may be not firewalled and protected.";
                            sectionState = MetroColorStyle.Yellow;
                            issues = vFirewall.Count(p => p.Value != 2);
                        }
                        else // disabled
                        {
                            vFirewallState = "Virtual Switch Filtering Extension is disabled.\r\n";
                            vFirewallState += "Virtual machines are not firewalled and protected!";
                            sectionState = MetroColorStyle.Magenta;
                            issues = 1;
                        }
                    }
                    else if (SecurityManager.InstalledVersion == SecurityManagerVersion.Free)
                    {
                        // Under the Free version the tile is green but counts one issue, and the
                        // switch list below shows every switch as Secured.
                        vFirewallState = "Security for Hyper-V FREE is installed.";
                        sectionState = MetroColorStyle.Green;
                        issues = 1;
                    }
                    else
                    {
                        vFirewallState = "Virtual machines are not firewalled and protected!\r\n";
                        vFirewallState += "No Virtual Switch Filtering Extension is detected.";
                        sectionState = MetroColorStyle.Magenta;
                        issues = 1;
                    }
                    // The switch list is added for any version. A switch reads Secured at state 2
                    // or under Free, Unsecured at 0, and Disabled otherwise. The {0,-30} format
                    // left-aligns each name in 30 characters so the states line up, and each line
                    // also becomes a Firewalling report row.
                    if (vFirewall.Count != 0)
                    {
                        vFirewallState += "\r\n\r\n   Virtual Switches\r\n";
                        vFirewallState += "==============";
                        foreach (var p in vFirewall)
                        {
                            string state = "Disabled";
                            if (p.Value == 2 || SecurityManager.InstalledVersion == SecurityManagerVersion.Free)
                            {
                                state = "Secured";
                            }
                            else if (p.Value == 0)
                            {
                                state = "Unsecured";
                            }
                            vFirewallState += string.Format("\r\n{0,-30} ... {1}", p.Key, state);
                            _dtFirewalling.AddFirewallingRow(p.Key, state);
                        }
                    }
                }
                // None gets the free and full feature text; Free and Essentials get the
                // limited-functionality text; DataCenter gets nothing extra.
                if (SecurityManager.InstalledVersion == SecurityManagerVersion.None)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine("\r\n\r\ngaltavex Securuty Manager Free version provides:");
                    sb.AppendLine("• Simplified Virtual Firewall based on Windows Filtering Platform.");
                    sb.AppendLine("• Agentless anti-virus protection of hosts and VMs.");
                    sb.AppendLine("For more information CLICK HERE.");

                    sb.AppendLine();
                    sb.AppendLine("Full version provides:");
                    sb.AppendLine("• Real-time, agent-less monitoring and network traffic filtering across multiple hosts and virtual machines.");
                    sb.AppendLine("• Fast, agent-less Anti-Virus and Anti-Malware scans.");
                    sb.AppendLine("• Real Time/On Access AV Protection.");
                    sb.AppendLine("• SPI (stateful packet inspection).");
                    sb.AppendLine("• IDS (Intrusion Detection System).");
                    sb.AppendLine("For more information CLICK HERE!");
                    vFirewallState += sb.ToString();
                }
                else if (SecurityManager.InstalledVersion != SecurityManagerVersion.DataCenter)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine("\r\n\r\nVirtual Firewall functionality is limited.");
                    sb.AppendLine("Please download full version of galtavex Security for Hyper-V to enable the following functionality:");
                    sb.AppendLine("• Real-time, agentless monitoring and network traffic filtering across multiple hosts and virtual machines.");
                    sb.AppendLine("• Fast, agentless anti-virus and anti-malware monitoring.");
                    sb.AppendLine("• Real-time/on-access anti-virus protection.");
                    sb.AppendLine("• SPI (Stateful Packet Inspection).");
                    sb.AppendLine("• IDS (Intrusion Detection System).");
                    sb.AppendLine("For more information CLICK HERE!");
                    vFirewallState += sb.ToString();
                }

                // The tile is set before the stop check, so an area that finished still shows its
                // result when the scan is stopped.
                SetTile(mtVMFirewalling, sectionState, issues);
                if (stopEvent.WaitOne(0))
                    throw new ThreadInterruptedException();

                SetProgressState("Intrusion Detection analyzing", 10);
                issues = 0;
                // IDS counts as running when a process with either name exists. If none exists,
                // DataCenter gets a yellow warning and other versions a magenta tile, each with
                // one issue.
                int snortCount = Process.GetProcessesByName("snort.exe").Length;
                int snortSCSCount = Process.GetProcessesByName("snort").Length;
                if (snortCount + snortSCSCount > 0)
                {
                    idsState = "Intrusion detection system is running.";
                    // The report summary is stored before the CLICK HERE line is added, so only
                    // the dialog text carries that prompt. The non-DataCenter branch gives the
                    // report an extra install sentence instead.
                    rgRow["IDSSummary"] = idsState;
                    sectionState = MetroColorStyle.Green;
                }
                else if (SecurityManager.InstalledVersion == SecurityManagerVersion.DataCenter)
                {
                    idsState = @"Full version of galtavex Security for Hyper-V is installed but IDS is not enabled.";
                    idsState += "\r\nWithout Intrusion detection System you are exposed to vulnerabilities such as DoS, XXS and many others.";
                    rgRow["IDSSummary"] = idsState;
                    idsState += "\r\nFor more information CLICK HERE!";
                    sectionState = MetroColorStyle.Yellow;
                    issues = 1;
                }
                else
                {
                    idsState = "Intrusion Detection System is not detected.";
                    idsState += "\r\nWithout Intrusion detection System you are exposed to vulnerabilities such as DoS, XXS and many others.";
                    rgRow["IDSSummary"] = idsState + "\r\nInstall galtavex Security for Hyper-V Data Center to enable IDS feature protecting virtual infrastructure.";
                    idsState += "\r\nFor more information CLICK HERE!";
                    sectionState = MetroColorStyle.Magenta;
                    issues = 1;
                }

                SetTile(mtIntrusionDetection, sectionState, issues);
                if (stopEvent.WaitOne(0))
                    throw new ThreadInterruptedException();

                // DoPerformanceScan sleeps about one second per sample: roughly three seconds plus
                // two per network interface and two per disk, so 2 interfaces and 3 disks take
                // about 13 seconds. Stop is checked only after it returns.
                SetProgressState("Analyzing performance", 20);
                issues = 0;
                _performanceDetails = new PerformanceDetails();
                DoPerformanceScan(ref _performanceDetails);

                var perfRow = _dtPerformance.NewPerformanceRow();
                perfRow.vMonitorEnabled = VMonitorStatusConverter.ToString(_performanceDetails.VMonitorStatus);
                perfRow.OkStatus = string.Format("{0} virtual machines", _performanceDetails.HealthSummaryOkStatus);
                perfRow.CriticalStatus = string.Format("{0} virtual machines", _performanceDetails.HealthSummaryCriticalStatus);
                // Format F gives two decimals, so a ratio of 6 shows as 6.00. P multiplies by 100,
                // so an LpuUsage of 0.45 shows as 45.00 percent. The value -1 is the marker
                // DoPerformanceScan stores when the hypervisor counters cannot be read.
                perfRow.VPdivLP = _performanceDetails.VpuLpuRatio.ToString("F");
                if (_performanceDetails.LpuUsage != -1)
                    perfRow.LpuUsage = _performanceDetails.LpuUsage.ToString("P");
                else
                    perfRow.LpuUsage = "No VM is running";

                if (_performanceDetails.VpuUsage != -1)
                    perfRow.VpuUsage = _performanceDetails.VpuUsage.ToString("P");
                else
                    perfRow.VpuUsage = "No VM is running";

                // MemoryPressure is a whole number of pages per second, shown with two decimals.
                perfRow.MemoryAvailable = _performanceDetails.MemoryAvailable.ToString("P");
                perfRow.MemoryPressure = string.Format("{0:F} pages/sec", _performanceDetails.MemoryPressure);

                _dtPerformance.AddPerformanceRow(perfRow);

                // Network usage is a fraction of the bandwidth, shown as a percentage as in the
                // performance window.
                foreach (var d in _performanceDetails.NetworkDetails)
                    _dtNetworkPerf.AddNetworkPerformanceRow(d.Name, d.Usage.ToString("P"), d.QueueLength.ToString("F"));
                // Storage usage arrives from DoPerformanceScan already in MiB per second.
                foreach (var d in _performanceDetails.StorageDetails)
                    _dtStoragePerf.AddStoragePerformanceRow(d.Name, string.Format("{0:F} MiB/sec", d.Usage), d.QueueLength.ToString("F"));

                // Performance is never marked critical: any issue count above zero gives yellow.
                SetTile(mtPerformance,
                    _performanceDetails.Issues == 0 ? MetroColorStyle.Green : MetroColorStyle.Yellow,
                    _performanceDetails.Issues);

                if (stopEvent.WaitOne(0))
                    throw new ThreadInterruptedException();

                // The antivirus engine is disposed at the end of the using block, before its
                // results are classified below.
                SetProgressState("Anti-Virus Protection analyzing", 30);
                issues = 0;
                int infected = 0;
                bool scanned = false;
                DateTime installationDate = DateTime.MinValue;
                using (var av = new Antivirus())
                {
                    // Both failure paths (init and definitions check) leave the tile Dark with one
                    // issue and skip classification, because scanned stays false.
                    if (av.Init())
                    {
                        // An update, when the engine asks for one, runs before the definitions
                        // check. Its progress uses 31 and 32, just below the band the scan uses.
                        if (av.IsNeedUpdate())
                        {
                            SetProgressState("Updating Antivirus Signatures", 31);
                            av.DoUpdate();
                            SetProgressState("Update finished", 32);
                        }
                        if (av.CheckDefinitions())
                        {
                            // Maps the engine's own 0..99 progress into 32..99 of the bar, below the
                            // 100 that ends the scan. Multiplying before dividing keeps integer
                            // precision, so p = 50 gives 32 + 3400 / 100 = 66. stopEvent is passed in
                            // so the engine can react to Stop.
                            avState = av.DoWork((string text, int p) => { SetProgressState(text, 32 + p * 68 / 100); }, stopEvent);
                            scanned = true;
                            infected = av.Infected.Count;
                            installationDate = av.GetInstallationDate();
                        }
                        else
                        {
                            sectionState = MetroColorStyle.Dark;
                            issues = 1;
                            avState = "Could not initialize antivirus engine. Antivirus bases are not found.";
                            rgRow["AVSummary"] = avState;
                        }
                    }
                    else
                    {
                        sectionState = MetroColorStyle.Dark;
                        issues = 1;
                        avState = "Could not initialize antivirus engine. Possibly internet connectivity issue.";
                        rgRow["AVSummary"] = avState;
                    }
                }

                if (stopEvent.WaitOne(0))
                    throw new ThreadInterruptedException();

                // Classification by installed version: DataCenter and Essentials are green with no
                // issue, Free is green with one issue, and the rest are yellow with one issue.
                // Infections then turn the tile magenta and add their count; stale signatures add
                // one more issue and turn green into yellow.
                if (scanned)
                {
                    if (SecurityManager.InstalledVersion == SecurityManagerVersion.DataCenter ||
                        SecurityManager.InstalledVersion == SecurityManagerVersion.Essentials)
                    {
                        sectionState = MetroColorStyle.Green;
                        issues = 0;
                        avState = "Agentless Anti-Malware for Server Virtualization is installed.\r\n\r\n" + avState;
                        rgRow["AVSummary"] = avState;
                    }
                    else if (SecurityManager.InstalledVersion == SecurityManagerVersion.Free)
                    {
                        sectionState = MetroColorStyle.Green;
                        issues = 1;
                        avState = "Real time Anti-Malware protection of VMs is not detected.\r\n\r\n" + avState;
                        rgRow["AVSummary"] = avState;
                        var sb = new StringBuilder();
                        sb.AppendLine("\r\nPlease download full version of galtavex Security for Hyper-V to enable the following functionality:");
                        sb.AppendLine("• Real-time, agentless monitoring and network traffic filtering across multiple hosts and virtual machines.");
                        sb.AppendLine("• Fast, agentless anti-virus and anti-malware monitoring.");
                        sb.AppendLine("• Real-time/on-access anti-virus protection.");
                        sb.AppendLine("• SPI (Stateful Packet Inspection).");
                        sb.AppendLine("• IDS (Intrusion Detection System).");
                        sb.AppendLine("For more information CLICK HERE!");
                        avState += sb.ToString();
                    }
                    else
                    {
                        sectionState = MetroColorStyle.Yellow;
                        issues = 1;
                        avState = "galtavex Agentless Anti-Malware is not installed.\r\n\r\n" + avState;
                        rgRow["AVSummary"] = avState;
                        var sb = new StringBuilder();
                        sb.AppendLine("\r\ngaltavex Securuty Manager Free version provides:");
                        sb.AppendLine("• Simplified Virtual Firewall based on Windows Filtering Platform.");
                        sb.AppendLine("• Agentless anti-virus protection of hosts and VMs.");
                        sb.AppendLine("For more information CLICK HERE.");
                        sb.AppendLine();
                        sb.AppendLine("Full version provides:");
                        sb.AppendLine("• Real-time, agent-less monitoring and network traffic filtering across multiple hosts and virtual machines.");
                        sb.AppendLine("• Fast, agent-less Anti-Virus and Anti-Malware scans.");
                        sb.AppendLine("• Real Time/On Access AV Protection.");
                        sb.AppendLine("• SPI (stateful packet inspection).");
                        sb.AppendLine("• IDS (Intrusion Detection System).");
                        sb.AppendLine("For more information CLICK HERE!");
                        avState += sb.ToString();
                    }
                    // For example, Free with 2 infections and signatures 130 days old: green
                    // becomes magenta with 1 + 2 = 3 issues, and the age check adds 1 for 4 while
                    // keeping magenta, since only green is downgraded.
                    if (infected > 0)
                    {
                        sectionState = MetroColorStyle.Magenta;
                        issues += infected;
                    }
                    // The age threshold is inclusive: 119.9 days passes, while 120 days triggers
                    // the warning.
                    var sinceDate = DateTime.Now - installationDate;
                    if (sinceDate.TotalDays >= 120) // Rough estimation: 1 month = 30 days
                    {
                        avState = "Warning! Anti-Malware signatures have not been updated.\r\n" + avState;
                        if (sectionState == MetroColorStyle.Green)
                            sectionState = MetroColorStyle.Yellow;
                        issues++;
                    }
                }
                // On the failure paths sectionState is Dark, so the tile looks not analyzed but is
                // enabled with a count of 1.
                SetTile(mtVirusProtection, sectionState, issues);

                if (stopEvent.WaitOne(0))
                    throw new ThreadInterruptedException();

                // data for reports - start
                rgRow.FWIssues = mtVMFirewalling.TileCount.ToString();
                // Report values are read back from the tiles, so they match the screen. A count of
                // zero becomes a single space so the report cell shows blank instead of 0; the
                // same rule repeats for each tile below.
                if (rgRow.FWIssues == "0")
                    rgRow.FWIssues = " ";
                // The report color comes from the tile's style through MetroColorStyleConverter,
                // so report and screen use the same style.
                rgRow.FWColor = MetroColorStyleConverter.ToHexColor(mtVMFirewalling.Style);

                rgRow.IDSIssues = mtIntrusionDetection.TileCount.ToString();
                if (rgRow.IDSIssues == "0")
                    rgRow.IDSIssues = " ";
                rgRow.IDSColor = MetroColorStyleConverter.ToHexColor(mtIntrusionDetection.Style);

                rgRow.PerfIssues = mtPerformance.TileCount.ToString();
                if (rgRow.PerfIssues == "0")
                    rgRow.PerfIssues = " ";
                rgRow.PerfColor = MetroColorStyleConverter.ToHexColor(mtPerformance.Style);

                rgRow.AVIssues = mtVirusProtection.TileCount.ToString();
                if (rgRow.AVIssues == "0")
                    rgRow.AVIssues = " ";
                rgRow.AVColor = MetroColorStyleConverter.ToHexColor(mtVirusProtection.Style);

                // The row is added only here, so the globals table has a row only when a scan
                // reached this point.
                _dtReportGlobals.AddReportGlobalsRow(rgRow);
                // data for reports - end



                SetProgressState("Scan finished! Please press a tile below to get the detailed diagnostics.", 100);
                // Only a completed scan reaches this call; interrupted scans leave the report
                // button hidden.
                SetSuccessfullState();
            }
            catch (ThreadInterruptedException)
            {
                // The stop checks throw ThreadInterruptedException themselves, only to jump to
                // this exit.
                SetProgressState("Interrupted ...", 100);
            }
            catch (ThreadAbortException)
            {
                // Raised when the Stop branch aborts the thread after its 10-second wait.
                SetProgressState("Interrupted ...", 100);
            }
        }


        /// <summary>
        /// Shows the report button on the UI thread; the worker calls it only after a complete
        /// scan.
        /// </summary>
        private void SetSuccessfullState()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(SetSuccessfullState));
                return;
            }
            metroButton1.Visible = true;
        }

        /// <summary>
        /// Samples services and performance counters into details and counts problems in
        /// details.Issues. A missing counter category throws InvalidOperationException, which the
        /// Hyper-V sections catch; the memory, network and disk sections are read without such a
        /// catch.
        /// </summary>
        private void DoPerformanceScan(ref PerformanceDetails details)
        {
            // address holds the state of the first service and status the second. Reading Status
            // for a service name that does not exist throws InvalidOperationException, which maps
            // to NotInstalled.
            LorreTroVMonitorStatus address, status;
            try
            {
                var mm = new ServiceController("galtavex Hyper-V Cloud vMonitor");
                if (mm.Status == ServiceControllerStatus.Running)
                {
                    address = LorreTroVMonitorStatus.Running;
                }
                else
                {
                    address = LorreTroVMonitorStatus.NotRunning;
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is NotImplementedException)
            {
                // NotImplementedException: a system (Mono) that cannot query services.
                address = LorreTroVMonitorStatus.NotInstalled;
            }
            try
            {
                var sc = new ServiceController("galtavex Hyper-V Cloud vMonitor Agent");
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    status = LorreTroVMonitorStatus.Running;
                }
                else
                {
                    status = LorreTroVMonitorStatus.NotRunning;
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is NotImplementedException)
            {
                status = LorreTroVMonitorStatus.NotInstalled;
            }

            // Combination rule: either service Running gives Running; otherwise either NotRunning
            // gives NotRunning; otherwise NotInstalled. Only Running adds no issue, so a missing
            // first service plus a stopped second one gives NotRunning and one issue.
            if (address == LorreTroVMonitorStatus.Running || status == LorreTroVMonitorStatus.Running)
            {
                details.VMonitorStatus = LorreTroVMonitorStatus.Running;
            }
                else if (address == LorreTroVMonitorStatus.NotRunning || status == LorreTroVMonitorStatus.NotRunning)
            {
                details.VMonitorStatus = LorreTroVMonitorStatus.NotRunning;
                    details.Issues++;
            }
            else
            {
                    details.VMonitorStatus = LorreTroVMonitorStatus.NotInstalled;
                    details.Issues++;
            }


            // A host without these Hyper-V counter categories keeps 0 here, as with the
            // processor usage below.
            try
            {
                // One counter object is reused by switching CounterName. Every critical VM adds
                // one issue, so 1 OK and 2 critical add 2.
                using (var p = new PerformanceCounter("Hyper-V Virtual Machine Health Summary", "Health Ok"))
                {
                    details.HealthSummaryOkStatus = (int) Math.Round(p.NextValue());
                    p.CounterName = "Health Critical";
                    details.HealthSummaryCriticalStatus = (int) Math.Round(p.NextValue());
                    details.Issues += details.HealthSummaryCriticalStatus;
                }
            }
            catch (InvalidOperationException) { }


            float logicals, virtuals;
            try
            {
                // Ratio of virtual to logical processors; above 8 counts as an issue. For example,
                // 96 virtual on 16 logical is 6, while 160 would be 10.
                using (var p = new PerformanceCounter("Hyper-V Hypervisor", "Logical Processors"))
                {
                    logicals = p.NextValue();
                    p.CounterName = "Virtual Processors";
                    virtuals = p.NextValue();
                    details.VpuLpuRatio = virtuals / logicals;
                    if (details.VpuLpuRatio > 8) details.Issues++;
                }
            }
            catch (InvalidOperationException) { }

            try
            {
                // Run-time counters are rate counters: the first NextValue only primes the sample,
                // and the second, one second later, holds the value. Dividing by 100 turns a
                // percentage into a fraction, so 72 becomes 0.72, above the 0.6 limit. A missing
                // category stores -1.
                using (var p = new PerformanceCounter("Hyper-V Hypervisor Logical Processor", "% Total Run Time", "_Total"))
                {
                    p.NextValue();
                    System.Threading.Thread.Sleep(1000);
                    details.LpuUsage = p.NextValue()/100;
                    if (details.LpuUsage > 0.6f) details.Issues++;
                }
            }
            catch (InvalidOperationException) { details.LpuUsage = -1; }

            try
            {
                using (var p = new PerformanceCounter("Hyper-V Hypervisor Virtual Processor", "% Total Run Time", "_Total"))
                {
                    p.NextValue();
                    System.Threading.Thread.Sleep(1000);
                    details.VpuUsage = p.NextValue() / 100;
                    if (details.VpuUsage > 0.6f) details.Issues++;
                }
            }
            catch (InvalidOperationException) { details.VpuUsage = -1; }

            // Available memory is taken as a fraction of the total. For example, 4096 MiB free of
            // 16384 is exactly 0.25, which is not below the 0.25 limit and adds no issue.
            float memory = GetTotalMemoryMiBytes();
            using (var p = new PerformanceCounter("Memory", "Available MBytes"))
            {
                var mem = p.NextValue();
                details.MemoryAvailable = mem / memory;
                if (details.MemoryAvailable < 0.25f) details.Issues++;
            }

            // A rate counter again: prime, wait one second, then read. More than 500 pages per
            // second counts as an issue.
            using (var p = new PerformanceCounter("Memory", "Pages/sec"))
            {
                p.NextValue();
                System.Threading.Thread.Sleep(1000);
                details.MemoryPressure = (int) Math.Round(p.NextValue());
                if (details.MemoryPressure > 500) details.Issues++;
            }


            // Interface names starting with isatap are skipped; each remaining interface is
            // sampled for about two seconds.
            var netCat = new PerformanceCounterCategory("Network Interface");
            foreach (var instanceName in netCat.GetInstanceNames())
            {
                if (instanceName.StartsWith("isatap")) continue;
                float current;
                using (var p = new PerformanceCounter("Network Interface", "Bytes Total/sec", instanceName))
                {
                    p.NextValue();
                    System.Threading.Thread.Sleep(1000);
                    current = p.NextValue();
                }

                float max;
                using (var p = new PerformanceCounter("Network Interface", "Current Bandwidth", instanceName))
                {
                    max = p.NextValue();
                    // A reported bandwidth of 0 is replaced by 1048576 * 1000 = 1,048,576,000, so
                    // the division below never divides by zero; the product still fits in an int.
                    if (max == 0) max = 1048576 * 1000;
                }

                UnitPerformanceDetails d = default(UnitPerformanceDetails);
                d.Name = instanceName;
                // Bytes times 8 gives bits per second, divided by bandwidth in bits per second:
                // 12,500,000 bytes/sec on a 1,000,000,000 link is 0.1. Usage above 0.4 is an
                // issue, and so is any queued output below.
                d.Usage = current * 8 / max;
                if (d.Usage > 0.4f) details.Issues++;

                using (var p = new PerformanceCounter("Network Interface", "Output Queue Length", instanceName))
                {
                    p.NextValue();
                    System.Threading.Thread.Sleep(1000);
                    d.QueueLength = p.NextValue();
                    if (d.QueueLength > 0) details.Issues++;
                }

                details.NetworkDetails.Add(d);
            }


            // Every physical disk except the _Total aggregate is sampled. Usage is bytes/sec
            // divided by 1048576, so 3,145,728 bytes/sec is 3.0, above the 0.3 limit; an average
            // queue above 0.32 adds another issue.
            var diskCat = new PerformanceCounterCategory("PhysicalDisk");
            foreach (var instanceName in diskCat.GetInstanceNames())
            {
                if (instanceName == "_Total") continue;

                UnitPerformanceDetails d = default(UnitPerformanceDetails);
                d.Name = instanceName;
                using (var p = new PerformanceCounter("PhysicalDisk", "Disk Bytes/sec", instanceName))
                {
                    p.NextValue();
                    System.Threading.Thread.Sleep(1000);
                    d.Usage = p.NextValue()/1048576;
                    if (d.Usage > 0.3f) details.Issues++;
                }

                using (var p = new PerformanceCounter("PhysicalDisk", "Avg. Disk Queue Length", instanceName))
                {
                    p.NextValue();
                    System.Threading.Thread.Sleep(1000);
                    d.QueueLength = p.NextValue();
                    if (d.QueueLength > 0.32f) details.Issues++;
                }

                details.StorageDetails.Add(d);
            }
        }

        /// <summary>
        /// Total physical memory in MiB from the first WMI row; for example, 17,179,869,184 bytes
        /// gives 16384. It returns 0 when the query yields no rows.
        /// </summary>
        private float GetTotalMemoryMiBytes()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
            using (var results = searcher.Get())
            {
                foreach (var mo in results)
                {
                    return (ulong) mo.GetPropertyValue("TotalPhysicalMemory")/1048576f;
                }
            }
            return 0;
        }

        /// <summary>
        /// Firewall details. DataCenter shows only the text. Other versions get the download link,
        /// and the free-install option is enabled only when Free is not installed; the plural
        /// description goes with that option.
        /// </summary>
        private void metroTile3_Click(object sender, EventArgs e)
        {
            using (var window = new Details {Text = "Virtual Firewall Status"})
            {
                window.Output = vFirewallState;
                if (SecurityManager.InstalledVersion != SecurityManagerVersion.DataCenter)
                {
                    window.EnableFree = SecurityManager.InstalledVersion != SecurityManagerVersion.Free;
                    window.FullUri = "http://www.securityvendor.example/TrialDownloads.aspx?pid=17";
                    window.Description = "Please use button below to download Full version.";
                    if (SecurityManager.InstalledVersion != SecurityManagerVersion.Free)
                        window.Description = "Please use buttons below to install Free version or download Full version.";
                }
                window.ShowDialog(this);
            }
        }


        /// <summary>
        /// IDS details. The download offer appears only when the tile is Magenta, meaning no IDS
        /// process was found and the version is not DataCenter.
        /// </summary>
        private void metroTile6_Click(object sender, EventArgs e)
        {
            using (var window = new Details {Text = "Intrusion Detection Status"})
            {
                window.Output = idsState;
                if (mtIntrusionDetection.Style == MetroColorStyle.Magenta)
                {
                    window.FullUri = "http://www.securityvendor.example/TrialDownloads.aspx?pid=17";
                    window.Description = "Please use button below to download full version of galtavex Security for Hyper-V.";
                }
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Hands the last scan's performance details to the window; the tile is clickable only
        /// after the performance step has set it.
        /// </summary>
        private void metroTile5_Click(object sender, EventArgs e)
        {
            using (var info = new PerformanceDetailsWindow())
            {
                info.PerformanceDetails = _performanceDetails;
                info.ShowDialog(this);
            }
        }

        /// <summary>
        /// Antivirus details by version: Essentials gets no free option and an empty description;
        /// None gets free and full options; Free gets only the full download; DataCenter gets just
        /// the text.
        /// </summary>
        private void metroTile4_Click(object sender, EventArgs e)
        {
            using (var window = new Details {Text = "Virus Protection Status"})
            {
                window.Output = avState;
                if (SecurityManager.InstalledVersion == SecurityManagerVersion.Essentials)
                {
                    window.EnableFree = false;
                    window.Description = string.Empty;
                }
                else if (SecurityManager.InstalledVersion != SecurityManagerVersion.DataCenter)
                {
                    window.FullUri = "http://www.securityvendor.example/TrialDownloads.aspx?pid=17";
                    window.EnableFree = SecurityManager.InstalledVersion == SecurityManagerVersion.None;
                    window.Description = "Please use button below to download Full version.";
                    if (SecurityManager.InstalledVersion == SecurityManagerVersion.None)
                        window.Description = "Please use buttons below to install Free version or download Full version.";
                }
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Shared by both rich text boxes. The link text is started as a process, and the wait
        /// cursor stays until that process is idle. Any failure, including a start that returns no
        /// process, is swallowed by the empty catch.
        /// </summary>
        private void richTextBox1_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            try
            {
                using (new WaitCursor())
                {
                    var p = Process.Start(e.LinkText);
                    p.WaitForInputIdle();
                }
            }
            catch { }
        }

        /// <summary>
        /// Each 500 ms tick adds one dot, cycling from 0 to 6: after 3 ticks the label shows the
        /// base text plus three dots, and the seventh tick returns to none.
        /// </summary>
        private void tScanActivity_Tick(object sender, EventArgs e)
        {
            _scanActivityDots = (_scanActivityDots + 1)%7;
            lblScanProgress.Text = _progressStateText + new string('.', _scanActivityDots);
        }

        /// <summary>
        /// Binds the five tables to the report viewer under fixed names, which must match the
        /// dataset names in the report definition. The data is whatever the last scan left in the
        /// tables.
        /// </summary>
        private void metroButton1_Click(object sender, EventArgs e)
        {

            var window = new ReportWindow();
            AddDataSource(window.reportViewer1, "ReportGlobals", _dtReportGlobals);
            AddDataSource(window.reportViewer1, "Firewalling", _dtFirewalling);
            AddDataSource(window.reportViewer1, "Performance", _dtPerformance);
            AddDataSource(window.reportViewer1, "NetworkPerformance", _dtNetworkPerf);
            AddDataSource(window.reportViewer1, "StoragePerformance", _dtStoragePerf);
            window.ShowDialog(this);
        }
        private void AddDataSource(ReportViewer rv, string name, DataTable table)
        {
            rv.LocalReport.DataSources.Add(new ReportDataSource(name, table));
        }

        /// <summary>
        /// Acts only on a left press on Windows: mouse capture is released first, then the message
        /// is sent to the form's own handle.
        /// </summary>
        private void lblScannerDescription_MouseDown(object sender, MouseEventArgs e)
        {
            // user32 is there on Windows only.
            if (e.Button == MouseButtons.Left && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                Native.ReleaseCapture();
                Native.SendMessage(Handle, 0xA1, 0x2, 0);
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns the activity timer, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Beyond placement, it sets what the code relies on: the four area tiles
        /// start disabled and Dark, the report button starts hidden, the timer interval is 500 ms,
        /// and tile clicks go to metroTile3 (firewall), metroTile6 (IDS), metroTile5 (performance)
        /// and metroTile4 (antivirus).
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.tabMain = new MetroTabControl();
            this.tabSystemScanPage = new MetroTabPage();
            this.metroButton1 = new MetroButton();
            this.lblLegendError = new MetroLabel();
            this.mtLegendError = new MetroTile();
            this.lblLegendWarning = new MetroLabel();
            this.mtLegendWarning = new MetroTile();
            this.lblLegendOK = new MetroLabel();
            this.mtLegendOK = new MetroTile();
            this.lblLegendNoInfo = new MetroLabel();
            this.mtLegendNoInfo = new MetroTile();
            this.mtIntrusionDetection = new MetroTile();
            this.mtVirusProtection = new MetroTile();
            this.mtPerformance = new MetroTile();
            this.mtVMFirewalling = new MetroTile();
            this.lblScanProgress = new MetroLabel();
            this.btnStartStopScan = new MetroButton();
            this.pbScanProgress = new MetroProgressBar();
            this.tabProductsPage = new MetroTabPage();
            this.rtbProducts = new System.Windows.Forms.RichTextBox();
            this.tabAboutPage = new MetroTabPage();
            this.rtbAbout = new System.Windows.Forms.RichTextBox();
            this.metroToolTip = new MetroToolTip();
            this.lblScannerDescription = new MetroLabel();
            this.tScanActivity = new System.Windows.Forms.Timer(this.components);
            this.lblWindowsVersion = new MetroLabel();
            this.tabMain.SuspendLayout();
            this.tabSystemScanPage.SuspendLayout();
            this.tabProductsPage.SuspendLayout();
            this.tabAboutPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tabSystemScanPage);
            this.tabMain.Controls.Add(this.tabProductsPage);
            this.tabMain.Controls.Add(this.tabAboutPage);
            this.tabMain.CustomBackground = false;
            this.tabMain.FontSize = LorreTro.Metro.MetroTabControlSize.Medium;
            this.tabMain.FontWeight = LorreTro.Metro.MetroTabControlWeight.Light;
            this.tabMain.Location = new System.Drawing.Point(23, 147);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(801, 374);
            this.tabMain.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.tabMain.StyleManager = null;
            this.tabMain.TabIndex = 0;
            this.tabMain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tabMain.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.tabMain.UseStyleColors = false;
            // 
            // tabSystemScanPage
            // 
            this.tabSystemScanPage.BackColor = System.Drawing.SystemColors.Control;
            this.tabSystemScanPage.Controls.Add(this.metroButton1);
            this.tabSystemScanPage.Controls.Add(this.lblLegendError);
            this.tabSystemScanPage.Controls.Add(this.mtLegendError);
            this.tabSystemScanPage.Controls.Add(this.lblLegendWarning);
            this.tabSystemScanPage.Controls.Add(this.mtLegendWarning);
            this.tabSystemScanPage.Controls.Add(this.lblLegendOK);
            this.tabSystemScanPage.Controls.Add(this.mtLegendOK);
            this.tabSystemScanPage.Controls.Add(this.lblLegendNoInfo);
            this.tabSystemScanPage.Controls.Add(this.mtLegendNoInfo);
            this.tabSystemScanPage.Controls.Add(this.mtIntrusionDetection);
            this.tabSystemScanPage.Controls.Add(this.mtVirusProtection);
            this.tabSystemScanPage.Controls.Add(this.mtPerformance);
            this.tabSystemScanPage.Controls.Add(this.mtVMFirewalling);
            this.tabSystemScanPage.Controls.Add(this.lblScanProgress);
            this.tabSystemScanPage.Controls.Add(this.btnStartStopScan);
            this.tabSystemScanPage.Controls.Add(this.pbScanProgress);
            this.tabSystemScanPage.CustomBackground = false;
            this.tabSystemScanPage.HorizontalScrollbar = false;
            this.tabSystemScanPage.HorizontalScrollbarBarColor = true;
            this.tabSystemScanPage.HorizontalScrollbarHighlightOnWheel = false;
            this.tabSystemScanPage.HorizontalScrollbarSize = 10;
            this.tabSystemScanPage.Location = new System.Drawing.Point(4, 35);
            this.tabSystemScanPage.Name = "tabSystemScanPage";
            this.tabSystemScanPage.Size = new System.Drawing.Size(793, 335);
            this.tabSystemScanPage.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.tabSystemScanPage.StyleManager = null;
            this.tabSystemScanPage.TabIndex = 4;
            this.tabSystemScanPage.Text = "System Scan";
            this.tabSystemScanPage.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.tabSystemScanPage.VerticalScrollbar = false;
            this.tabSystemScanPage.VerticalScrollbarBarColor = true;
            this.tabSystemScanPage.VerticalScrollbarHighlightOnWheel = false;
            this.tabSystemScanPage.VerticalScrollbarSize = 10;
            // 
            // metroButton1
            // 
            this.metroButton1.Highlight = false;
            this.metroButton1.Location = new System.Drawing.Point(638, 27);
            this.metroButton1.Name = "metroButton1";
            this.metroButton1.Size = new System.Drawing.Size(119, 49);
            this.metroButton1.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.metroButton1.StyleManager = null;
            this.metroButton1.TabIndex = 20;
            this.metroButton1.Text = "View report";
            this.metroButton1.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.metroButton1.Visible = false;
            this.metroButton1.Click += new System.EventHandler(this.metroButton1_Click);
            // 
            // lblLegendError
            // 
            this.lblLegendError.AutoSize = true;
            this.lblLegendError.CustomBackground = false;
            this.lblLegendError.CustomForeColor = false;
            this.lblLegendError.FontSize = LorreTro.Metro.MetroLabelSize.Medium;
            this.lblLegendError.FontWeight = LorreTro.Metro.MetroLabelWeight.Light;
            this.lblLegendError.LabelMode = MetroLabelMode.Default;
            this.lblLegendError.Location = new System.Drawing.Point(639, 299);
            this.lblLegendError.Name = "lblLegendError";
            this.lblLegendError.Size = new System.Drawing.Size(140, 19);
            this.lblLegendError.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.lblLegendError.StyleManager = null;
            this.lblLegendError.TabIndex = 19;
            this.lblLegendError.Text = "Critical issues detected";
            this.lblLegendError.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.lblLegendError.UseStyleColors = false;
            // 
            // mtLegendError
            // 
            this.mtLegendError.ActiveControl = null;
            this.mtLegendError.CustomBackground = false;
            this.mtLegendError.CustomForeColor = false;
            this.mtLegendError.CustomImage = null;
            this.mtLegendError.EnableImageCache = false;
            this.mtLegendError.Location = new System.Drawing.Point(616, 297);
            this.mtLegendError.Name = "mtLegendError";
            this.mtLegendError.PaintTileCount = true;
            this.mtLegendError.Size = new System.Drawing.Size(23, 23);
            this.mtLegendError.Style = LorreTro.Metro.MetroColorStyle.Magenta;
            this.mtLegendError.StyleManager = null;
            this.mtLegendError.TabIndex = 18;
            this.mtLegendError.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.mtLegendError.TileCount = 0;
            // 
            // lblLegendWarning
            // 
            this.lblLegendWarning.AutoSize = true;
            this.lblLegendWarning.CustomBackground = false;
            this.lblLegendWarning.CustomForeColor = false;
            this.lblLegendWarning.FontSize = LorreTro.Metro.MetroLabelSize.Medium;
            this.lblLegendWarning.FontWeight = LorreTro.Metro.MetroLabelWeight.Light;
            this.lblLegendWarning.LabelMode = MetroLabelMode.Default;
            this.lblLegendWarning.Location = new System.Drawing.Point(373, 299);
            this.lblLegendWarning.Name = "lblLegendWarning";
            this.lblLegendWarning.Size = new System.Drawing.Size(178, 19);
            this.lblLegendWarning.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.lblLegendWarning.StyleManager = null;
            this.lblLegendWarning.TabIndex = 17;
            this.lblLegendWarning.Text = "Overall healthy with warnings";
            this.lblLegendWarning.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.lblLegendWarning.UseStyleColors = false;
            // 
            // mtLegendWarning
            // 
            this.mtLegendWarning.ActiveControl = null;
            this.mtLegendWarning.CustomBackground = false;
            this.mtLegendWarning.CustomForeColor = false;
            this.mtLegendWarning.CustomImage = null;
            this.mtLegendWarning.EnableImageCache = false;
            this.mtLegendWarning.Location = new System.Drawing.Point(350, 297);
            this.mtLegendWarning.Name = "mtLegendWarning";
            this.mtLegendWarning.PaintTileCount = true;
            this.mtLegendWarning.Size = new System.Drawing.Size(23, 23);
            this.mtLegendWarning.Style = LorreTro.Metro.MetroColorStyle.Yellow;
            this.mtLegendWarning.StyleManager = null;
            this.mtLegendWarning.TabIndex = 16;
            this.mtLegendWarning.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.mtLegendWarning.TileCount = 0;
            // 
            // lblLegendOK
            // 
            this.lblLegendOK.AutoSize = true;
            this.lblLegendOK.CustomBackground = false;
            this.lblLegendOK.CustomForeColor = false;
            this.lblLegendOK.FontSize = LorreTro.Metro.MetroLabelSize.Medium;
            this.lblLegendOK.FontWeight = LorreTro.Metro.MetroLabelWeight.Light;
            this.lblLegendOK.LabelMode = MetroLabelMode.Default;
            this.lblLegendOK.Location = new System.Drawing.Point(232, 299);
            this.lblLegendOK.Name = "lblLegendOK";
            this.lblLegendOK.Size = new System.Drawing.Size(52, 19);
            this.lblLegendOK.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.lblLegendOK.StyleManager = null;
            this.lblLegendOK.TabIndex = 15;
            this.lblLegendOK.Text = "Healthy";
            this.lblLegendOK.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.lblLegendOK.UseStyleColors = false;
            // 
            // mtLegendOK
            // 
            this.mtLegendOK.ActiveControl = null;
            this.mtLegendOK.CustomBackground = false;
            this.mtLegendOK.CustomForeColor = false;
            this.mtLegendOK.CustomImage = null;
            this.mtLegendOK.EnableImageCache = false;
            this.mtLegendOK.Location = new System.Drawing.Point(209, 297);
            this.mtLegendOK.Name = "mtLegendOK";
            this.mtLegendOK.PaintTileCount = true;
            this.mtLegendOK.Size = new System.Drawing.Size(23, 23);
            this.mtLegendOK.Style = LorreTro.Metro.MetroColorStyle.Green;
            this.mtLegendOK.StyleManager = null;
            this.mtLegendOK.TabIndex = 14;
            this.mtLegendOK.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.mtLegendOK.TileCount = 0;
            // 
            // lblLegendNoInfo
            // 
            this.lblLegendNoInfo.AutoSize = true;
            this.lblLegendNoInfo.CustomBackground = false;
            this.lblLegendNoInfo.CustomForeColor = false;
            this.lblLegendNoInfo.FontSize = LorreTro.Metro.MetroLabelSize.Medium;
            this.lblLegendNoInfo.FontWeight = LorreTro.Metro.MetroLabelWeight.Light;
            this.lblLegendNoInfo.LabelMode = MetroLabelMode.Default;
            this.lblLegendNoInfo.Location = new System.Drawing.Point(38, 299);
            this.lblLegendNoInfo.Name = "lblLegendNoInfo";
            this.lblLegendNoInfo.Size = new System.Drawing.Size(88, 19);
            this.lblLegendNoInfo.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.lblLegendNoInfo.StyleManager = null;
            this.lblLegendNoInfo.TabIndex = 13;
            this.lblLegendNoInfo.Text = "Not Analyzed";
            this.lblLegendNoInfo.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.lblLegendNoInfo.UseStyleColors = false;
            // 
            // mtLegendNoInfo
            // 
            this.mtLegendNoInfo.ActiveControl = null;
            this.mtLegendNoInfo.CustomBackground = false;
            this.mtLegendNoInfo.CustomForeColor = false;
            this.mtLegendNoInfo.CustomImage = null;
            this.mtLegendNoInfo.EnableImageCache = false;
            this.mtLegendNoInfo.Location = new System.Drawing.Point(15, 297);
            this.mtLegendNoInfo.Name = "mtLegendNoInfo";
            this.mtLegendNoInfo.PaintTileCount = true;
            this.mtLegendNoInfo.Size = new System.Drawing.Size(23, 23);
            this.mtLegendNoInfo.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.mtLegendNoInfo.StyleManager = null;
            this.mtLegendNoInfo.TabIndex = 12;
            this.mtLegendNoInfo.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.mtLegendNoInfo.TileCount = 0;
            // 
            // mtIntrusionDetection
            // 
            this.mtIntrusionDetection.ActiveControl = null;
            this.mtIntrusionDetection.CustomBackground = false;
            this.mtIntrusionDetection.CustomForeColor = false;
            this.mtIntrusionDetection.CustomImage = global::LorreTro.Scanner.Properties.Resources.fire_icon;
            this.mtIntrusionDetection.Enabled = false;
            this.mtIntrusionDetection.EnableImageCache = true;
            this.mtIntrusionDetection.Location = new System.Drawing.Point(210, 109);
            this.mtIntrusionDetection.Name = "mtIntrusionDetection";
            this.mtIntrusionDetection.PaintTileCount = true;
            this.mtIntrusionDetection.Size = new System.Drawing.Size(179, 165);
            this.mtIntrusionDetection.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.mtIntrusionDetection.StyleManager = null;
            this.mtIntrusionDetection.TabIndex = 11;
            this.mtIntrusionDetection.Text = "Intrusion Detection";
            this.mtIntrusionDetection.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.mtIntrusionDetection.TileCount = 0;
            this.mtIntrusionDetection.Click += new System.EventHandler(this.metroTile6_Click);
            // 
            // mtVirusProtection
            // 
            this.mtVirusProtection.ActiveControl = null;
            this.mtVirusProtection.CustomBackground = false;
            this.mtVirusProtection.CustomForeColor = false;
            this.mtVirusProtection.CustomImage = global::LorreTro.Scanner.Properties.Resources.shield;
            this.mtVirusProtection.Enabled = false;
            this.mtVirusProtection.EnableImageCache = true;
            this.mtVirusProtection.Location = new System.Drawing.Point(600, 109);
            this.mtVirusProtection.Name = "mtVirusProtection";
            this.mtVirusProtection.PaintTileCount = true;
            this.mtVirusProtection.Size = new System.Drawing.Size(179, 165);
            this.mtVirusProtection.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.mtVirusProtection.StyleManager = null;
            this.mtVirusProtection.TabIndex = 11;
            this.mtVirusProtection.Text = "Anti-Virus Protection";
            this.mtVirusProtection.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.mtVirusProtection.TileCount = 0;
            this.mtVirusProtection.Click += new System.EventHandler(this.metroTile4_Click);
            // 
            // mtPerformance
            // 
            this.mtPerformance.ActiveControl = null;
            this.mtPerformance.CustomBackground = false;
            this.mtPerformance.CustomForeColor = false;
            this.mtPerformance.CustomImage = global::LorreTro.Scanner.Properties.Resources.speedometer_64;
            this.mtPerformance.Enabled = false;
            this.mtPerformance.EnableImageCache = true;
            this.mtPerformance.Location = new System.Drawing.Point(405, 109);
            this.mtPerformance.Name = "mtPerformance";
            this.mtPerformance.PaintTileCount = true;
            this.mtPerformance.Size = new System.Drawing.Size(179, 165);
            this.mtPerformance.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.mtPerformance.StyleManager = null;
            this.mtPerformance.TabIndex = 11;
            this.mtPerformance.Text = "Performance";
            this.mtPerformance.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.mtPerformance.TileCount = 0;
            this.mtPerformance.Click += new System.EventHandler(this.metroTile5_Click);
            // 
            // mtVMFirewalling
            // 
            this.mtVMFirewalling.ActiveControl = null;
            this.mtVMFirewalling.CustomBackground = false;
            this.mtVMFirewalling.CustomForeColor = false;
            this.mtVMFirewalling.CustomImage = global::LorreTro.Scanner.Properties.Resources.firewall_icone_6244_128;
            this.mtVMFirewalling.Enabled = false;
            this.mtVMFirewalling.EnableImageCache = true;
            this.mtVMFirewalling.Location = new System.Drawing.Point(15, 109);
            this.mtVMFirewalling.Name = "mtVMFirewalling";
            this.mtVMFirewalling.PaintTileCount = true;
            this.mtVMFirewalling.Size = new System.Drawing.Size(179, 165);
            this.mtVMFirewalling.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.mtVMFirewalling.StyleManager = null;
            this.mtVMFirewalling.TabIndex = 11;
            this.mtVMFirewalling.Text = "VMs Firewalling";
            this.mtVMFirewalling.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.mtVMFirewalling.TileCount = 0;
            this.mtVMFirewalling.Click += new System.EventHandler(this.metroTile3_Click);
            // 
            // lblScanProgress
            // 
            this.lblScanProgress.AutoSize = true;
            this.lblScanProgress.CustomBackground = false;
            this.lblScanProgress.CustomForeColor = true;
            this.lblScanProgress.FontSize = LorreTro.Metro.MetroLabelSize.Medium;
            this.lblScanProgress.FontWeight = LorreTro.Metro.MetroLabelWeight.Light;
            this.lblScanProgress.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lblScanProgress.LabelMode = MetroLabelMode.Default;
            this.lblScanProgress.Location = new System.Drawing.Point(177, 57);
            this.lblScanProgress.Name = "lblScanProgress";
            this.lblScanProgress.Size = new System.Drawing.Size(107, 19);
            this.lblScanProgress.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.lblScanProgress.StyleManager = null;
            this.lblScanProgress.TabIndex = 10;
            this.lblScanProgress.Text = "Start scan please";
            this.lblScanProgress.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.lblScanProgress.UseStyleColors = false;
            // 
            // btnStartStopScan
            // 
            this.btnStartStopScan.Highlight = false;
            this.btnStartStopScan.Location = new System.Drawing.Point(38, 27);
            this.btnStartStopScan.Name = "btnStartStopScan";
            this.btnStartStopScan.Size = new System.Drawing.Size(119, 49);
            this.btnStartStopScan.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.btnStartStopScan.StyleManager = null;
            this.btnStartStopScan.TabIndex = 8;
            this.btnStartStopScan.Text = "Start Scan";
            this.btnStartStopScan.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.btnStartStopScan.Click += new System.EventHandler(this.btnStartStopScan_Click);
            // 
            // pbScanProgress
            // 
            this.pbScanProgress.FontSize = LorreTro.Metro.MetroProgressBarSize.Medium;
            this.pbScanProgress.FontWeight = LorreTro.Metro.MetroProgressBarWeight.Light;
            this.pbScanProgress.HideProgressText = true;
            this.pbScanProgress.Location = new System.Drawing.Point(181, 27);
            this.pbScanProgress.Name = "pbScanProgress";
            this.pbScanProgress.ProgressBarStyle = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pbScanProgress.Size = new System.Drawing.Size(434, 23);
            this.pbScanProgress.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.pbScanProgress.StyleManager = null;
            this.pbScanProgress.TabIndex = 7;
            this.pbScanProgress.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.pbScanProgress.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            // 
            // tabProductsPage
            // 
            this.tabProductsPage.AutoScroll = true;
            this.tabProductsPage.Controls.Add(this.rtbProducts);
            this.tabProductsPage.CustomBackground = false;
            this.tabProductsPage.HorizontalScrollbar = true;
            this.tabProductsPage.HorizontalScrollbarBarColor = true;
            this.tabProductsPage.HorizontalScrollbarHighlightOnWheel = false;
            this.tabProductsPage.HorizontalScrollbarSize = 10;
            this.tabProductsPage.Location = new System.Drawing.Point(4, 35);
            this.tabProductsPage.Name = "tabProductsPage";
            this.tabProductsPage.Padding = new System.Windows.Forms.Padding(12);
            this.tabProductsPage.Size = new System.Drawing.Size(793, 335);
            this.tabProductsPage.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.tabProductsPage.StyleManager = null;
            this.tabProductsPage.TabIndex = 0;
            this.tabProductsPage.Text = "Products";
            this.tabProductsPage.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.tabProductsPage.VerticalScrollbar = true;
            this.tabProductsPage.VerticalScrollbarBarColor = true;
            this.tabProductsPage.VerticalScrollbarHighlightOnWheel = false;
            this.tabProductsPage.VerticalScrollbarSize = 10;
            // 
            // rtbProducts
            // 
            this.rtbProducts.BackColor = System.Drawing.Color.White;
            this.rtbProducts.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbProducts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbProducts.Location = new System.Drawing.Point(12, 12);
            this.rtbProducts.Name = "rtbProducts";
            this.rtbProducts.ReadOnly = true;
            this.rtbProducts.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.rtbProducts.Size = new System.Drawing.Size(769, 311);
            this.rtbProducts.TabIndex = 2;
            this.rtbProducts.Text = "";
            this.rtbProducts.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.richTextBox1_LinkClicked);
            // 
            // tabAboutPage
            // 
            this.tabAboutPage.Controls.Add(this.rtbAbout);
            this.tabAboutPage.CustomBackground = false;
            this.tabAboutPage.HorizontalScrollbar = false;
            this.tabAboutPage.HorizontalScrollbarBarColor = true;
            this.tabAboutPage.HorizontalScrollbarHighlightOnWheel = false;
            this.tabAboutPage.HorizontalScrollbarSize = 10;
            this.tabAboutPage.Location = new System.Drawing.Point(4, 35);
            this.tabAboutPage.Name = "tabAboutPage";
            this.tabAboutPage.Padding = new System.Windows.Forms.Padding(12);
            this.tabAboutPage.Size = new System.Drawing.Size(793, 335);
            this.tabAboutPage.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.tabAboutPage.StyleManager = null;
            this.tabAboutPage.TabIndex = 3;
            this.tabAboutPage.Text = "About";
            this.tabAboutPage.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.tabAboutPage.VerticalScrollbar = false;
            this.tabAboutPage.VerticalScrollbarBarColor = true;
            this.tabAboutPage.VerticalScrollbarHighlightOnWheel = false;
            this.tabAboutPage.VerticalScrollbarSize = 10;
            // 
            // rtbAbout
            // 
            this.rtbAbout.BackColor = System.Drawing.Color.White;
            this.rtbAbout.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbAbout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbAbout.Location = new System.Drawing.Point(12, 12);
            this.rtbAbout.Name = "rtbAbout";
            this.rtbAbout.ReadOnly = true;
            this.rtbAbout.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.rtbAbout.Size = new System.Drawing.Size(769, 311);
            this.rtbAbout.TabIndex = 3;
            this.rtbAbout.Text = "";
            this.rtbAbout.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.richTextBox1_LinkClicked);
            // 
            // metroToolTip
            // 
            this.metroToolTip.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.metroToolTip.StyleManager = null;
            this.metroToolTip.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            // 
            // lblScannerDescription
            // 
            this.lblScannerDescription.CustomBackground = false;
            this.lblScannerDescription.CustomForeColor = true;
            this.lblScannerDescription.FontSize = LorreTro.Metro.MetroLabelSize.Medium;
            this.lblScannerDescription.FontWeight = LorreTro.Metro.MetroLabelWeight.Light;
            this.lblScannerDescription.ForeColor = System.Drawing.Color.DimGray;
            this.lblScannerDescription.LabelMode = MetroLabelMode.Default;
            this.lblScannerDescription.Location = new System.Drawing.Point(23, 60);
            this.lblScannerDescription.Name = "lblScannerDescription";
            this.lblScannerDescription.Size = new System.Drawing.Size(794, 65);
            this.lblScannerDescription.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.lblScannerDescription.StyleManager = null;
            this.lblScannerDescription.TabIndex = 1;
            this.lblScannerDescription.Text = resources.GetString("lblScannerDescription.Text");
            this.lblScannerDescription.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.lblScannerDescription.UseStyleColors = false;
            this.lblScannerDescription.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblScannerDescription_MouseDown);
            // 
            // tScanActivity
            // 
            this.tScanActivity.Interval = 500;
            this.tScanActivity.Tick += new System.EventHandler(this.tScanActivity_Tick);
            // 
            // lblWindowsVersion
            // 
            this.lblWindowsVersion.CustomBackground = false;
            this.lblWindowsVersion.CustomForeColor = true;
            this.lblWindowsVersion.FontSize = LorreTro.Metro.MetroLabelSize.Medium;
            this.lblWindowsVersion.FontWeight = LorreTro.Metro.MetroLabelWeight.Light;
            this.lblWindowsVersion.ForeColor = System.Drawing.Color.Blue;
            this.lblWindowsVersion.LabelMode = MetroLabelMode.Default;
            this.lblWindowsVersion.Location = new System.Drawing.Point(23, 125);
            this.lblWindowsVersion.Name = "lblWindowsVersion";
            this.lblWindowsVersion.Size = new System.Drawing.Size(794, 19);
            this.lblWindowsVersion.Style = LorreTro.Metro.MetroColorStyle.Dark;
            this.lblWindowsVersion.StyleManager = null;
            this.lblWindowsVersion.TabIndex = 2;
            this.lblWindowsVersion.Text = "Windows 8 (6.2, Build 9200)";
            this.lblWindowsVersion.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.lblWindowsVersion.UseStyleColors = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(840, 526);
            this.Controls.Add(this.lblWindowsVersion);
            this.Controls.Add(this.lblScannerDescription);
            this.Controls.Add(this.tabMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Resizable = false;
            this.Text = "galtavex Security and Compliance Scanner for Windows Server and Hyper-V";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.tabMain.ResumeLayout(false);
            this.tabSystemScanPage.ResumeLayout(false);
            this.tabSystemScanPage.PerformLayout();
            this.tabProductsPage.ResumeLayout(false);
            this.tabAboutPage.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
