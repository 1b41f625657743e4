/*
 * Runs a modal dialog that gathers the settings for a VM's replication and submits them to the
 * manager in one of three modes. The constructor captures the UI thread and fills fixed choices;
 * the Load handler then queries the destination host's replication settings, the source host's
 * certificates and the VM's disks, filling controls while `_changedProgrammatically` keeps change
 * handlers quiet. `ValidateInput` decides whether the Enable button can be used, and its click
 * handler turns the control states into a `ReplicationSettingData` and awaits the manager call
 * that matches `_mode`. `ShowMessageBox` can be called from any thread because it routes through
 * the UI task factory captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Exceptions;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;
using log4net;
using MethodBase = System.Reflection.MethodBase;

namespace LorreTro.HyperVManager.Plugin
{
	public partial class EnableReplication: Form
	{
	    /// <summary>
	    /// Initial calls `EnableReplicationAsync`, Extend calls `ExtendReplicationAsync` with the
	    /// existing `_info`, and Reverse calls `ReverseReplicationAsync` and cannot be scheduled
	    /// for later.
	    /// </summary>
	    public enum EnableReplicationMode
	    {
	        Initial,
	        Extend,
	        Reverse
	    }

	    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        #region UI thread

	    /// <summary>
	    /// Managed id of the constructing thread; `ShowMessageBox` compares the current thread
	    /// against it to decide whether to marshal.
	    /// </summary>
	    private readonly int _uiThread;
        /// <summary>
        /// Bound to the synchronization context current during construction, so the form must be
        /// built on the UI thread; `TaskScheduler.FromCurrentSynchronizationContext` throws when no
        /// context exists.
        /// </summary>
        private readonly TaskFactory _uiFactory;

        #endregion UI thread

        #region Fields

	    private readonly VMInfo _vm;
        private readonly Host _destination;
        private readonly IHyperVManager _hyperVManager;
	    private readonly VmReplicationInfo _info;
        /// <summary>
        /// Kept only when no `Host` is passed, and later replaced by the replica broker's FQDN for
        /// a cluster destination; when non-empty it wins over `_destination.FqdnName` as the target
        /// name.
        /// </summary>
        private string _customDestination;
	    private readonly bool _isR2;
	    private readonly EnableReplicationMode _mode;

	    /// <summary>
	    /// True for the whole of Load so that `radioButton_CheckedChanged` and
	    /// `listBoxDisks_SelectedIndexChanged` ignore the changes Load itself makes.
	    /// </summary>
	    private bool _changedProgrammatically;
        private CertificateInfo _selectedCertificate;
	    /// <summary>
	    /// Defaults of 80 and 443 are set in Load and replaced by the destination's own ports when
	    /// it is a known host; switching the authentication radio loads the matching one into the
	    /// port control.
	    /// </summary>
	    private ushort _httpPort;
        private ushort _httpsPort;
        /// <summary>
        /// Stays null unless Load finds that certificate authentication is allowed; then it holds
        /// the fetched list, or an empty array if fetching failed, and is handed to the selection
        /// dialog.
        /// </summary>
        private CertificateInfo[] _certificates;

        #endregion Fields

        #region Constructor

	    public EnableReplication(VMInfo vm, Host destination, string customDestination, IHyperVManager hyperVManager, EnableReplicationMode mode = EnableReplicationMode.Initial, VmReplicationInfo info = null)
		{
		    _uiThread = Thread.CurrentThread.ManagedThreadId;
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            _uiFactory = new TaskFactory(scheduler);

            InitializeComponent();

			Icon = ProductInfo.GetMainIcon();

            // Forty-eight half-hour steps from 0:00 to 23:30, for example p = 37 gives 18:30;
            // `FillResyncIntervalCombo` selects only values that appear in these lists.
            comboBoxReplFrom.Items.AddRange(Enumerable.Range(0, 48).Select(p => (object)TimeSpan.FromMinutes(30 * p)).ToArray());
            comboBoxReplTo.Items.AddRange(Enumerable.Range(0, 48).Select(p => (object)TimeSpan.FromMinutes(30 * p)).ToArray());

            _mode = mode;
		    _vm = vm;
            _isR2 = vm.Host.IsAtLeastWin2012R2;
		    _info = info;
			_destination = destination;
            if (_destination == null)
			    _customDestination = customDestination;
            _hyperVManager = hyperVManager;

            // Arguments are the mode verb, VM name, source host name and destination name, the
            // last falling back to `customDestination` when no host object is given.
            Text = String.Format(Properties.Resources.ReplicationCaptionFormat,
                _mode == EnableReplicationMode.Initial 
                    ? Properties.Resources.ReplicationEnable 
                    : (_mode == EnableReplicationMode.Extend 
                        ? Properties.Resources.ReplicationExtend
                        : Properties.Resources.ReplicationReverse), vm.VmName, vm.Host.ObjectName, _destination != null ? destination.ObjectName : customDestination );

            switch (_mode)
            {
                case EnableReplicationMode.Extend:
                    buttonEnable.Text = Properties.Resources.ExtendReplication;
                    break;

                case EnableReplicationMode.Reverse:
                    buttonEnable.Text = Properties.Resources.ReverseReplication;
                    break;
            }

            // The date picker accepts today up to seven days ahead, and the time defaults to 12:00
            // of today.
            dateTimePickerDate.MinDate = DateTime.Now;
	        dateTimePickerDate.Value = DateTime.Now;
	        dateTimePickerDate.MaxDate = DateTime.Now.AddDays(7);
            dateTimePickerTime.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 12, 0, 0);
	        // In Reverse mode only the immediate start option remains usable.
	        radioButtonSchedule.Enabled = _mode != EnableReplicationMode.Reverse;
		}
        #endregion Constructor

        #region Static methods

	    /// <summary>
	    /// Blocks on the replication info fetch, then, if no target is given, picks the first host
	    /// that is available, has no connection error and whose FQDN matches the primary connection
	    /// point ignoring case. If none matches, the host stays null and the constructor keeps the
	    /// connection point as the custom destination. Returns true only when the dialog ends with
	    /// OK.
	    /// </summary>
	    public static bool InitiateReverseReplication(VMInfo vm, IHyperVManager manager, Host targetHost = null)
	    {
            var replicaInfo = manager.GetVmReplicationInfoAsync(vm).GetResult();
	        if (targetHost == null)
	        {
	            var allHosts = manager.Info.GetAllHosts().ToArray();
	            targetHost = allHosts.FirstOrDefault(p => p.IsAvailable() && (p.LastConnectionError == null) && p.FqdnName.Equals(replicaInfo.Settings.PrimaryConnectionPoint, StringComparison.OrdinalIgnoreCase));
	        }

	        using (var form = new EnableReplication(vm, targetHost, replicaInfo.Settings.PrimaryConnectionPoint, manager, EnableReplicationMode.Reverse, replicaInfo)) 
                return form.ShowDialog() == DialogResult.OK;
	    }

        #endregion Static methods

        #region Private methods

	    /// <summary>
	    /// Reuses a stored resync window only when both its start and end equal one of the
	    /// half-hour items exactly; otherwise both boxes fall back to 18:30 to 06:00. A stored
	    /// start of 19:15 therefore resets both. `Single` cannot find duplicates because each list
	    /// holds distinct values.
	    /// </summary>
	    private void FillResyncIntervalCombo(ReplicationSettingData data)
	    {
            if (data != null && comboBoxReplFrom.Items.Cast<TimeSpan>().Any(p => p.CompareTo(data.AutoResynchronizeIntervalStart) == 0)
                              && comboBoxReplTo.Items.Cast<TimeSpan>().Any(p => p.CompareTo(data.AutoResynchronizeIntervalEnd) == 0))
            {
                comboBoxReplFrom.SelectedItem = comboBoxReplFrom.Items.Cast<TimeSpan>().Single(p => p.CompareTo(data.AutoResynchronizeIntervalStart) == 0);
                comboBoxReplTo.SelectedItem = comboBoxReplTo.Items.Cast<TimeSpan>().Single(p => p.CompareTo(data.AutoResynchronizeIntervalEnd) == 0);
            }
            else
            {
                comboBoxReplFrom.SelectedItem = comboBoxReplFrom.Items.Cast<TimeSpan>().Single(p => p.CompareTo(new TimeSpan(18, 30, 00)) == 0);
                comboBoxReplTo.SelectedItem = comboBoxReplTo.Items.Cast<TimeSpan>().Single(p => p.CompareTo(new TimeSpan(06, 00, 00)) == 0);
            }
	    }

	    /// <summary>
	    /// From/To boxes and their labels are usable only while the hour-range option is chosen.
	    /// </summary>
	    private void ReplicationControlCheckResync()
	    {
            var autoDef = radioButtonReplAutoRange.Checked;
            comboBoxReplTo.Enabled = comboBoxReplFrom.Enabled = labelReplFrom.Enabled = labelReplTo.Enabled = autoDef;
	    }

        private void radioButtonReplResync_CheckedChanged(object sender, EventArgs e)
        {
            ReplicationControlCheckResync();
        }

        #endregion Private methods

        #region Properties

        /// <summary>
        /// Sealed so that the assignment made in the constructor cannot dispatch to an override in
        /// a derived class.
        /// </summary>
        public sealed override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        /// <summary>
        /// Date part comes from the date picker and hour and minute from the time picker, with
        /// seconds zeroed; picking some day and 14:30 gives that day at 14:30:00.
        /// </summary>
        private DateTime SelectedDateTime
        {
            get
            {
                var date = dateTimePickerDate.Value;
                var time = dateTimePickerTime.Value;

                var result = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, 0);
                return result;
            }
        }
        #endregion Properties

        /// <summary>
        /// Manual turns auto-resync off; Automatic writes the full-day window 00:00:00 to 23:59:59,
        /// which is the exact pair Load tests for to reselect Automatic; the range option copies
        /// the two combo selections, which `FillResyncIntervalCombo` has always set.
        /// </summary>
        private void PopulateSettingsWithResyncInfo(ReplicationSettingData settings)
        {
            if (radioButtonReplManual.Checked)
                settings.AutoResynchronizeEnabled = false;
            else
            {
                settings.AutoResynchronizeEnabled = true;
                if (radioButtonReplAuto.Checked)
                {
                    settings.AutoResynchronizeIntervalEnd = new TimeSpan(23, 59, 59);
                    settings.AutoResynchronizeIntervalStart = new TimeSpan(0, 0, 0);
                }
                else
                {
                    settings.AutoResynchronizeIntervalEnd = (TimeSpan)comboBoxReplTo.SelectedItem;
                    settings.AutoResynchronizeIntervalStart = (TimeSpan)comboBoxReplFrom.SelectedItem;
                }
            }
        }

        /// <summary>
        /// From a worker thread it queues the box onto the UI thread and blocks until the user
        /// answers; on the UI thread it shows it directly.
        /// </summary>
        private DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Func<DialogResult> func = () => MessageBox.Show(text, caption, buttons, icon);
            return (Thread.CurrentThread.ManagedThreadId != _uiThread) ? _uiFactory.StartNew(func).GetResult() : func();
        }

        #region Events

        /// <summary>
        /// The thumbprint is read only for HTTPS, which `ValidateInput` allows only once a
        /// certificate is chosen. Disks are the selected object paths for a new replication,
        /// otherwise the existing included disks. Recovery points are 0 when only the latest point
        /// is kept, VSS frequency is 0 while its control is disabled, and before 2012 R2 the
        /// interval is fixed at 300 seconds.
        /// </summary>
        private async void buttonEnable_Click(object sender, EventArgs e)
		{
		    try
		    {
                var settings = new ReplicationSettingData(String.IsNullOrEmpty(_customDestination) ? _destination.FqdnName : _customDestination, radioButtonHttps.Checked ? ReplicationAuthenticationType.Certificate : ReplicationAuthenticationType.Kerberos, radioButtonHttps.Checked ? _selectedCertificate.Thumbprint : null, (ushort)numericUpDownExtPort.IntValue, _info == null ? listBoxDisks.SelectedItems.Cast<DiskListBoxItem>().Select(p => p.ObjectPath).ToArray() : (_info.Settings.IncludedDisks), 
                    checkBoxCompression.Checked, (ushort)(radioButtonAdditional.Checked ? numericUpDownExtRecoveryPoints.IntValue : 0), (ushort)(numericUpDownExtVss.Enabled ? numericUpDownExtVss.IntValue : 0),  _isR2 ? ((ReplicationFrequency) comboBoxFrequency.SelectedItem).Interval : ReplicationInterval.Seconds_300);

                PopulateSettingsWithResyncInfo(settings);

                // The form stays disabled while the call runs; success closes it with OK, and any
                // exception re-enables it and shows the message, with `HyperVException` logged
                // only as a warning. A default `DateTime` is passed when replication should start
                // immediately.
                using (new WaitCursor(null))
                {
                    Enabled = false;
                    switch (_mode)
                    {
                        case EnableReplicationMode.Initial:
                            await _hyperVManager.EnableReplicationAsync(_vm, settings, radioButtonSchedule.Checked ? SelectedDateTime : new DateTime());
                            break;

                        case EnableReplicationMode.Extend:
                            await _hyperVManager.ExtendReplicationAsync(_vm, _info, settings, radioButtonSchedule.Checked ? SelectedDateTime : new DateTime());
                            break;

                        case EnableReplicationMode.Reverse:
                            await _hyperVManager.ReverseReplicationAsync(_vm, settings);
                            break;
                    }
                }

		        DialogResult = DialogResult.OK;
                Close();
            }
		    catch (Exception ex)
		    {
		        if (ex is HyperVException)
		            Log.Warn(ex.Message);
		        else
                    Log.Error(ex);
		        Enabled = true;
                ShowMessageBox(ex.Message, ProductInfo.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
		    }
		}

		/// <summary>
		/// Any failure here, including a destination not configured as a replica server or a VM
		/// without disks, shows the message and closes the dialog with Cancel. When the destination
		/// is a cluster, the replica broker's FQDN becomes the target, and a missing broker is only
		/// logged.
		/// </summary>
		private async void EnableReplication_Load(object sender, EventArgs e)
		{
            Enabled = false;
		    _changedProgrammatically = true;
            try
            {
                // Both flags combined stand for an unknown destination, where either
                // authentication type may be chosen.
                ReplicationAuthenticationType authType = ReplicationAuthenticationType.Certificate | ReplicationAuthenticationType.Kerberos;
                _httpPort = 80;
                _httpsPort = 443;
                if (_destination != null)
                {
                    if (_destination.IsCluster())
                    {
                        try
                        {
                            using (var replicaBroker = await _hyperVManager.GetReplicaBrokerAsync(_destination))
                                _customDestination = replicaBroker.FqdnName;
                        }
                        catch (InstanceNotFoundException ex)
                        {
                            Log.Warn(ex.Message);
                        }
                    }
                    var settings = await _hyperVManager.GetReplicationSettingsAsync(_destination);
                    if (!settings.RecoveryServerEnabled || (settings.AllowedAuthenticationType == ReplicationAuthenticationType.None))
                        throw new InvalidOperationException(String.Format(Properties.Resources.HostNotConfiguredAsReplicaServerFormat, _destination.ObjectName));

                    // For a known host the port follows the host's settings, so the user cannot
                    // edit it.
                    numericUpDownExtPort.Enabled = false;

                    authType = settings.AllowedAuthenticationType;
                    _httpPort = settings.HttpPort;
                    _httpsPort = settings.HttpsPort;
                }

                // When both types are allowed HTTPS is preselected; any other value leaves the
                // designer defaults, Kerberos checked and port 80.
                switch (authType)
                {
                    case ReplicationAuthenticationType.Certificate | ReplicationAuthenticationType.Kerberos:
                        radioButtonKerberos.Enabled = radioButtonHttps.Enabled = groupBox1.Enabled = true;
                        radioButtonHttps.Checked = true;
                        numericUpDownExtPort.Value = (decimal)_httpsPort;
                        break;

                    case ReplicationAuthenticationType.Kerberos:
                        radioButtonHttps.Enabled = groupBox1.Enabled = false;
                        radioButtonKerberos.Enabled = radioButtonKerberos.Checked = true;
                        numericUpDownExtPort.Value = (decimal)_httpPort;
                        break;

                    case ReplicationAuthenticationType.Certificate:
                        radioButtonKerberos.Enabled = false;
                        radioButtonHttps.Enabled = radioButtonHttps.Checked = groupBox1.Enabled = true;
                        numericUpDownExtPort.Value = (decimal)_httpsPort;
                        break;
                }

                // Certificates are read from the VM's own host, not the destination; a failure is
                // reported but leaves an empty list so the selection dialog can still open.
                if (authType != ReplicationAuthenticationType.Kerberos)
                {
                    using (var cred = _vm.Host.GetWmiCredentials())
                    {
                        try
                        {
                            CertificateInfo[] certificates = CertificateInfo.GetPersonalCertificates(_vm.Host.Address, cred);

                            _certificates = certificates ?? new CertificateInfo[0];
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            ShowMessageBox(ex.Message, ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            _certificates = new CertificateInfo[0];
                        }
                    }
                }

                // For a new replication every disk is listed and preselected; for Extend and
                // Reverse a single text placeholder is shown and the list is disabled, and the
                // click handler uses `_info`'s disks instead.
                if (_info == null)
                {
                    var disks = await _hyperVManager.GetVhdManagementAndFriendlyPaths(_vm);

                    if (disks.Count <= 0)
                        throw new InvalidOperationException(
                            String.Format(Properties.Resources.VmDoesNotHaveDisksToReplicateFormat,
                                                    _vm.GetVmInformation()));

                    foreach (var disk in disks)
                        listBoxDisks.Items.Add(new DiskListBoxItem(disk));

                    for (int i = 0; i < disks.Count; i++)
                        listBoxDisks.SetSelected(i, true);
                }
                else
                {
                    listBoxDisks.Items.Add(Properties.Resources.AllDisksWillBeReplicated);
                    listBoxDisks.Enabled = false;
                }

                // Index 1 is the default frequency on 2012 R2; older hosts get a disabled
                // placeholder, and the recovery point count starts at the maximum of 24 or 15.
                if (_isR2)
                {
                    comboBoxFrequency.Items.AddRange(ReplicationFrequency.GetComboFrequency());
                    comboBoxFrequency.SelectedIndex = 1;
                    numericUpDownExtRecoveryPoints.Maximum = 24;
                    numericUpDownExtRecoveryPoints.Value = 24;
                }
                else
                {
                    comboBoxFrequency.Items.Add(Properties.Resources.NotAvailable);
                    comboBoxFrequency.SelectedIndex = 0;
                    comboBoxFrequency.Enabled = false;
                    numericUpDownExtRecoveryPoints.Maximum = 15;
                    numericUpDownExtRecoveryPoints.Value = 15;
                }

                // Handlers are detached while the resync radios are set so that
                // `ReplicationControlCheckResync` runs once explicitly afterwards.
                ReplicationEventSubscription(false);
                // Without existing info the code takes the range branch, so a new replication
                // starts on the 18:30 to 06:00 window.
                if (_info != null && !_info.Settings.AutoResynchronizeEnabled)
                    radioButtonReplManual.Checked = true;
                else
                {
                    if (_info != null && (_info.Settings.AutoResynchronizeIntervalEnd.CompareTo(new TimeSpan(23, 59, 59)) == 0) && (_info.Settings.AutoResynchronizeIntervalStart.CompareTo(new TimeSpan(0, 0, 0)) == 0))
                        radioButtonReplAuto.Checked = true;
                    else
                        radioButtonReplAutoRange.Checked = true;
                }

                FillResyncIntervalCombo(_info?.Settings);

                ReplicationControlCheckResync();
                ReplicationEventSubscription(true);

                // Validation runs here because the change handlers it normally runs from were
                // silenced during Load.
                _changedProgrammatically = false;
                Enabled = true;

                ValidateInput();
            }
            catch (Exception ex)
            {
                ShowMessageBox(ex.Message, ProductInfo.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (ex is InvalidOperationException)
                    Log.Warn(ex.Message);
                else
                    Log.Error(ex);

                DialogResult = DialogResult.Cancel;
                Close();
            }
		}

	    /// <summary>
	    /// The designer already attaches this handler once; removing and re-adding keeps it at one
	    /// subscription, and removing a handler that is not attached does nothing.
	    /// </summary>
	    private void ReplicationEventSubscription(bool enable)
	    {
	        if (enable)
	        {
	            radioButtonReplManual.CheckedChanged += radioButtonReplResync_CheckedChanged;
	            radioButtonReplAuto.CheckedChanged += radioButtonReplResync_CheckedChanged;
                radioButtonReplAutoRange.CheckedChanged += radioButtonReplResync_CheckedChanged;
	        }
	        else
	        {
                radioButtonReplManual.CheckedChanged -= radioButtonReplResync_CheckedChanged;
                radioButtonReplAuto.CheckedChanged -= radioButtonReplResync_CheckedChanged;
                radioButtonReplAutoRange.CheckedChanged -= radioButtonReplResync_CheckedChanged;
            }
        }

        private void ValidateInput()
        {
            // Requires at least one selected disk, or existing replication info, and either
            // Kerberos or a chosen certificate.
            buttonEnable.Enabled = ((_info != null) || (listBoxDisks.SelectedItems.Count != 0)) && (radioButtonKerberos.Checked || (_selectedCertificate != null));
        }

        /// <summary>
        /// Both authentication radios call this; the certificate group is usable only for HTTPS,
        /// and the port switches to the remembered port for that type.
        /// </summary>
        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (_changedProgrammatically)
                return;
            groupBox1.Enabled = radioButtonHttps.Checked;
            numericUpDownExtPort.Value = (decimal) (radioButtonHttps.Checked ? _httpsPort : _httpPort);
            ValidateInput();
        }

        private void listBoxDisks_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_changedProgrammatically)
                return;
            ValidateInput();
        }

        private void FillCertificateInfo()
        {
            // Labels keep their previous text until a certificate has been chosen.
            if (_selectedCertificate == null)
                return;

            labelExpirationDate.Text = _selectedCertificate.NotAfter.ToShortDateString();
            labelIntendedPurpose.Text = _selectedCertificate.IntendedPurposes;
            labelIssuedBy.Text = _selectedCertificate.Issuer;
            labelIssuedTo.Text = _selectedCertificate.Subject;
        }

        private void buttonSelectCertificate_Click(object sender, EventArgs e)
        {
            using (var dlg = new SelectCertificate(_certificates))
            {
                // Cancelling the dialog keeps the earlier selection and leaves validation
                // unchanged.
                if (dlg.ShowDialog() != DialogResult.OK) return;
                _selectedCertificate = dlg.SelectedCertificate;
                FillCertificateInfo();

                ValidateInput();
            }
        }

        private void radioButtonRecPoints_CheckedChanged(object sender, EventArgs e)
        {
            numericUpDownExtRecoveryPoints.Enabled = radioButtonAdditional.Checked;
            // VSS frequency stays disabled in Extend mode, so the click handler sends 0 for it
            // there.
            numericUpDownExtVss.Enabled = radioButtonAdditional.Checked && (_mode != EnableReplicationMode.Extend);
        }

        private void radioButtonSchedule_CheckedChanged(object sender, EventArgs e)
        {
            dateTimePickerDate.Enabled = dateTimePickerTime.Enabled = radioButtonSchedule.Checked;
        }

        #endregion Events

        #region Nested types

        /// <summary>
        /// Wraps one entry from `GetVhdManagementAndFriendlyPaths`: the key is the object path sent
        /// in the settings, and the value is the path shown in the list.
        /// </summary>
        private class DiskListBoxItem
        {
            public readonly string ObjectPath;
            private readonly string _diskPath;

            public DiskListBoxItem(KeyValuePair<string, string> kvp)
            {
                ObjectPath = kvp.Key;
                _diskPath = kvp.Value;
            }

            public override string ToString()
            {
                return _diskPath;
            }
        }

        #endregion Nested types
	}
}
