/*
 * A dialog that builds a new Hyper-V virtual machine from a saved template file. Choosing a
 * template, or editing the VM name or storage location, reloads the template and rewrites it for
 * this host: a new VM path, disk paths under the chosen storage folder, switches mapped to host
 * switches, and DVD images that cannot be found dropped. The result is published on the UI thread
 * into _vmTemplate and _copyFiles. Ok then copies each template disk to its destination with
 * progress reporting, creates the VM from the rewritten settings and closes the dialog. Cancel
 * signals the caller's token source and waits for any running creation task before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Helpers;
using System.IO;
using log4net;
using LorreTro.Manager.Interfaces;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Exceptions;
using LorreTro.WMI;
using LorreTro.WMI.Exceptions;
using LorreTro.Manager.Tools;

namespace LorreTro.HyperVManager.Plugin.LibraryTemplates
{
    public class CreateVmTemplateForm : Form
    {
        /// <summary>
        /// Maps each template source disk path to its disk id and its destination path. It is only
        /// replaced on the UI thread, at the end of a successful settings update, and the Ok task
        /// reads it to drive the copy loop.
        /// </summary>
        private readonly Dictionary<string, Tuple<Guid, string>> _copyFiles = new Dictionary<string, Tuple<Guid, string>>();

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IHyperVManager _hyperVManager;
        private readonly Host _host;
        private readonly string _vmLocation;
        /// <summary>
        /// Caller-owned source that may be null; the Ok task, the remote copy and the Cancel button
        /// all use it, so cancelling it stops more than this dialog.
        /// </summary>
        private readonly CancellationTokenSource _cts;
        private readonly CancellationToken _ct;
        private string _templateFile;
        private VmTemplateImageSettings _vmTemplate;
        private readonly TaskFactory _uiFactory;
        private readonly string _templateDir;
        private Task _taskCreateVm;
        /// <summary>
        /// Replaced on every text change after the previous one is cancelled, so only the newest
        /// settings update can publish its result.
        /// </summary>
        private CancellationTokenSource _ctsUpdate = new CancellationTokenSource();
        /// <summary>
        /// Debounce delay: an update cancelled within 300 ms returns at once. For example,
        /// keystrokes at 0 and 100 ms cancel the first update at 100 ms, and only the second one
        /// reaches the template loading.
        /// </summary>
        private static readonly TimeSpan UpdateTimeout = new TimeSpan(0, 0, 0, 0, 300);

        private System.ComponentModel.IContainer components = null;
        private Label labelVmName;
        private TextBox textBoxVmName;
        private OpenFileDialog openFileDialogSelectTemplate;
        private Button buttonSelect;
        private Label labelStorageLocation;
        private TextBox textBoxStorageLocation;
        private GroupBox groupBoxTemplateDescription;
        private TextBox textBoxTemplateDescription;
        private Button buttonCancel;
        private Button buttonOk;
        private Label labelTemplateFile;
        private Button buttonBrowse;
        private Label labelProgress;
        private ProgressBar progressBar;

        /// <summary>
        /// The values are progress bar percentages: disk copying fills the range from 5 to 95, and
        /// VM creation is shown at 95.
        /// </summary>
        private enum CreatTemplateVmProgress
        {
            Start = 0,
            StartCopyingFiles = 5,
            CreatingVm = 95
        }

        public CreateVmTemplateForm(IHyperVManager hyperVManager, Host host, string vmName, string vmLocation, string vhdPath,
       CancellationTokenSource cts)
        {
            // Binds to the synchronization context of the constructing thread, so the form must be
            // built on the UI thread; background work uses this factory to touch controls.
            _uiFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
            _templateDir = ProductInfo.CheckGetTemplatesDir();
            _hyperVManager = hyperVManager;
            _host = host;
            _vmLocation = vmLocation;
            _cts = cts;
            // With no source given, the token can never be cancelled.
            _ct = _cts?.Token ?? CancellationToken.None;
            InitializeComponent();
            textBoxVmName.Text = vmName;
            textBoxStorageLocation.Text = vhdPath;
        }

        private void buttonSelect_Click(object sender, EventArgs e)
        {
            openFileDialogSelectTemplate.InitialDirectory = ProductInfo.GetTemplatesDir();
            if (openFileDialogSelectTemplate.ShowDialog() == DialogResult.OK)
            {
                _templateFile = openFileDialogSelectTemplate.FileName;
                labelTemplateFile.Text = _templateFile;
                // Runs synchronously on the UI thread, including the debounce wait, whereas the
                // text-change handlers run the same method on the thread pool.
                UpdateTemplateSettings(_ctsUpdate.Token);
            }
        }

        /// <summary>
        /// The Cancel button is left out on purpose so it stays usable while a VM is being created.
        /// </summary>
        private void EnableControls(bool enable)
        {
            buttonOk.Enabled = enable;
            buttonBrowse.Enabled = enable;
            buttonSelect.Enabled = enable;
            textBoxVmName.Enabled = enable;
            textBoxStorageLocation.Enabled = enable;
        }

        /// <summary>
        /// Builds the whole template and copy list in locals and only assigns them to fields inside
        /// the UI-thread task at the end. Because that task receives ct, a superseded update never
        /// overwrites newer results. Any failure is logged and shown to the user, and Ok stays
        /// disabled.
        /// </summary>
        private void UpdateTemplateSettings(CancellationToken ct)
        {
            // The wait returns true only when ct is cancelled during the delay, which ends this
            // update early.
            if (ct.WaitHandle.WaitOne(UpdateTimeout)) return;
            try
            {
                SetProgressText((int)CreatTemplateVmProgress.Start, String.Empty);
                using (// ReSharper disable once UnusedVariable
                var waitCursor = new WaitCursor(null))
                {
                    var vmTemplate = VmTemplateImageSettings.CreateFromTemplate(_templateFile);
                    var oldVmSettings = vmTemplate.NewVmSettings;
                    // The text boxes are read through Invoke because this method may run on a
                    // thread-pool thread.
                    var vmName = (string)Invoke(new Func<string>(() => textBoxVmName.Text));
                    var storageLocation = (string)Invoke(new Func<string>(() => textBoxStorageLocation.Text));

                    // Update new VM settings with user name and selected vm location
                    var newVmSettings = new NewVmSettings(vmName, 
                        PathHelpers.PathRootCombine(vmName, _vmLocation, true),
                        oldVmSettings.Settings,
                        oldVmSettings.BootOrder,
                        oldVmSettings.Notes,
                        oldVmSettings.IsClustered);
                    // The VM path is the VM name combined under _vmLocation; the loops below add
                    // disks, switches and DVD drives to these settings.
                    vmTemplate.NewVmSettings = newVmSettings;

                    var copyFiles = new Dictionary<string, Tuple<Guid, string>>();
                    foreach (var disk in oldVmSettings.Disks)
                    {
                        // A disk without a DiskResourceDescriptor fails the whole update; this
                        // exception type is logged by its message only.
                        if (!(disk.DiskInfo is DiskResourceDescriptor diskRdInfo)) throw new InvalidOperationException("Disk resource descriptor is invalid");
                        var diskId = diskRdInfo.DiskId;
                        var diskName = Path.GetFileName(disk.DiskInfo.DiskFullPath);
                        // Located from the disk's original path and id under the template's own
                        // folder, so this must run before the next line overwrites DiskFullPath.
                        var templSourceFileName =
                            VmTemplateImageSettings.LocateTemplateDiskPath(disk.DiskInfo.DiskFullPath, diskId, Path.Combine(_templateDir, vmTemplate.TemplateName));
                        // Update disk full path with user selected vhd storage location
                        disk.DiskInfo.DiskFullPath = PathHelpers.PathRootCombine(diskName, storageLocation, true);
                        vmTemplate.NewVmSettings.Disks.Add(disk);
                        // Keyed by source path: two disks that resolve to the same template file
                        // keep only the last destination.
                        copyFiles[templSourceFileName] = new Tuple<Guid, string>(diskId, disk.DiskInfo.DiskFullPath);
                    }
                    // Each template switch is mapped by id first and by name second. Unmapped
                    // switches, and switches the manager reports as not connected, are added as
                    // the not-connected switch.
                    var remoteVirtScope = _host.GetScope(WmiConnectionType.ForVirtualization);
                    using (var networkSwitchManagementService = new VirtualSwitchManagementService(remoteVirtScope))
                    {
                        var hostSwitches = networkSwitchManagementService.GetVirtualSwitches();
                        foreach (var sw in oldVmSettings.Switches)
                        {
                            NetworkSwitchId hostSwitchId = null;
                            if (!_hyperVManager.IsNotConnected(sw))
                            {
                                // For example, a switch whose id differs on this host but whose
                                // ElementName matches an existing host switch is still mapped
                                // through the name lookup.
                                hostSwitchId = hostSwitches.FirstOrDefault(s => s.Id == sw.Id) ?? 
                                    hostSwitches.FirstOrDefault(s => s.ElementName == sw.ElementName);
                                if (hostSwitchId == null) Log.WarnFormat("Switch '{0}', Id '{1}' can't be mapped on host '{2}'",sw.ElementName, sw.Id, _host);
                            }
                            vmTemplate.NewVmSettings.Switches.Add(hostSwitchId ?? _hyperVManager.GetNotConnectedSwitchId());
                        }
                    }

                    // A file-system scope on the same host, used to test whether DVD image paths
                    // exist there.
                    var localFsScope = remoteVirtScope.CloneScope(WmiConnectionType.ForFileSystem, false);
                    foreach (var dvd in oldVmSettings.Dvds)
                    {
                        var dvdToAdd = dvd;
                        if (!string.IsNullOrEmpty(dvd.Connection))
                        {
                            // A local image path missing on the host is replaced by an empty drive
                            // at the same controller and drive address; UNC paths are kept without
                            // any check.
                            if (!PathHelpers.IsUncPath(dvd.Connection) && !PathHelpers.CheckFilePath(localFsScope, dvd.Connection))
                                dvdToAdd = new DvdDriveInfo(dvd.ControllerType, dvd.ControllerAddress, dvd.DriveAddress);
                        }
                        vmTemplate.NewVmSettings.Dvds.Add(dvdToAdd);
                    }

                    // Publishes the results on the UI thread; if ct was cancelled in the meantime,
                    // this task does not run.
                    _uiFactory.StartNew(() =>
                    {
                        _vmTemplate = vmTemplate;
                        _copyFiles.Clear();
                        foreach (var copyFile in copyFiles) _copyFiles[copyFile.Key] = copyFile.Value;
                        textBoxTemplateDescription.Text = _vmTemplate.GetSummaryInformation();
                        // Ok is enabled only here, after a successful update.
                        buttonOk.Enabled = !String.IsNullOrEmpty(_templateFile);
                    }, ct);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception exception)
            {
                // Handle specific exceptions without logging stack trace
                if (exception is InvalidOperationException || exception is BitsException || exception is IOException)
                    Log.Error(exception.Message);
                else
                    Log.Error(exception);
                ProductInfo.MsgBoxErrorDetailsInLog("Error occured during processing template file", null);
            }
        }

        /// <summary>
        /// Posts the update to the UI thread without waiting, so it can be called from any thread;
        /// once _ct is cancelled, pending updates are skipped.
        /// </summary>
        private void SetProgressText(int progress, string text)
        {
            _uiFactory.StartNew(() =>
            {
                progressBar.Value = progress;
                labelProgress.Text = text;
            }, _ct);
        }

        /// <summary>
        /// Async void handler: every failure must be caught here, because nothing awaits this
        /// method.
        /// </summary>
        private async void buttonOk_Click(object sender, EventArgs e)
        {
            try
            {
                SetProgressText((int)CreatTemplateVmProgress.Start, string.Empty);
                EnableControls(false);
                // The background task record is tied to the UI scheduler and to the shared _cts.
                var backTaskCreateVm = new BackgroundTask(_hyperVManager, _host.FqdnName, "Creating new VM from file template", 
                    TaskScheduler.FromCurrentSynchronizationContext(), _cts);
                backTaskCreateVm.TaskDetails.Add(new TaskDetail("Template Name", _vmTemplate.TemplateName));
                backTaskCreateVm.TaskDetails.Add(new TaskDetail("Template Notes", _vmTemplate.Notes));
                backTaskCreateVm.TaskDetails.Add(new TaskDetail("Template File", _templateFile));

                // Copying and VM creation run on the thread pool; if _ct is already cancelled, the
                // task never starts.
                _taskCreateVm = Task.Run(async () =>
                {
                    var remoteVirtScope = _host.GetScope(WmiConnectionType.ForVirtualization);
                    var localFsScope = remoteVirtScope.CloneScope(WmiConnectionType.ForFileSystem, false);
                    // A plain file copy is used only when the templates folder is a local path and
                    // the host scope is the local machine; otherwise the manager copies the file
                    // remotely.
                    var useSimpleCopy = PathHelpers.IsLocalPath(_templateDir) && WmiHelper.IsLocalScope(localFsScope);
                    Log.DebugFormat("Using {0} for copying disk data files", useSimpleCopy ? "simple copy" : "remote copy");

                    await backTaskCreateVm.ReportProgress((int)CreatTemplateVmProgress.StartCopyingFiles, "Copying template files").ConfigureAwait(false);
                    var curProgress = (int)CreatTemplateVmProgress.StartCopyingFiles;
                    var totalFiles = _copyFiles.Keys.Count;
                    // The 90 points between 5 and 95 are shared among the disks in whole numbers.
                    // With 3 disks each gets 30, reaching 35, 65 and 95. With 4 disks each gets
                    // 22, so progress ends at 93 before jumping to 95. With no disks the share is
                    // 0 and the loop is skipped.
                    var oneDiskTotalProgress = (totalFiles > 0) ? ((int)CreatTemplateVmProgress.CreatingVm - curProgress) / totalFiles : 0;
                    SetProgressText((int)CreatTemplateVmProgress.StartCopyingFiles, "Copying disk files ...");
                    // copy template file to destination
                    foreach (var templateSourceFile in _copyFiles.Keys)
                    {
                        // The checks run per file, so disks copied before a failing one stay at
                        // their destinations.
                        if (!File.Exists(templateSourceFile))
                            throw new FileNotFoundException($"Template file: '{templateSourceFile}' not found", templateSourceFile);
                        var templateDestFile = _copyFiles[templateSourceFile].Item2;
                        // An existing file at the destination is never overwritten; it stops the
                        // whole creation.
                        if (PathHelpers.CheckFilePath(localFsScope, templateDestFile))
                            throw new InvalidOperationException($"Virtual disk file can't be copied because file already exists on destination location: '{templateDestFile}'");
                        // Copies of loop state for the progress callback, because curProgress
                        // keeps changing after each file.
                        var localTemplateSourceFile = templateSourceFile;
                        string statusText = $"Copying file from template location '{localTemplateSourceFile}' to '{templateDestFile}'";
                        var localCurProgress = curProgress;
                        var localTotalFilesProgress = oneDiskTotalProgress;
                        // Created inside Task.Run, where there is no synchronization context, so
                        // callbacks run on pool threads; this is why SetProgressText marshals to
                        // the UI.
                        var diskTransferProgress = new Progress<int>(progValue =>
                        {
                            // For example, a file starting at 35 with a share of 30 that reports
                            // 50 percent gives 35 + 50*30/100 = 50.
                            var diskProgress = localCurProgress + (progValue * localTotalFilesProgress) / 100;
                            backTaskCreateVm.ReportProgress(diskProgress, statusText);
                            SetProgressText(diskProgress, statusText);
                        });
                        Log.DebugFormat(statusText);
                        if (useSimpleCopy)
                            FileUtilities.CopyFile(new FileInfo(localTemplateSourceFile), new FileInfo(templateDestFile), 0, _ct, diskTransferProgress);
                        else
                            await
                                _hyperVManager.TemplateCopyFileAsync(_host, localTemplateSourceFile, templateDestFile, _cts, diskTransferProgress);
                        // Advances by exactly one share, so partial percentages from the callback
                        // do not accumulate.
                        curProgress += oneDiskTotalProgress;
                        await backTaskCreateVm.ReportProgress(curProgress, statusText).ConfigureAwait(false);
                    }
                    SetProgressText((int)CreatTemplateVmProgress.CreatingVm, "Creating VM from template");
                    await backTaskCreateVm.ReportProgress((int)CreatTemplateVmProgress.CreatingVm, "Creating VM").ConfigureAwait(false);
                    // The VM is created only after every disk has been copied.
                    var vmId = await _hyperVManager.CreateVmAsync(_host, _vmTemplate.NewVmSettings, _ct, null);
                    // The confirmation message and the closing of the dialog must run on the UI
                    // thread.
                    await _uiFactory.StartNew(() =>
                    {
                        using (var vmRdServiceObj = VirtCommonHelper.GetVmById(remoteVirtScope, vmId, "Msvm_ComputerSystem"))
                        {
                            var vmInfo = new VMInfo(_host, new ComputerSystem(vmRdServiceObj));
                            MessageBox.Show($"{vmInfo.GetVmInformation()} created", ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        // OK tells the wizard that opened this dialog that the VM was made.
                        DialogResult = DialogResult.OK;
                        Close();
                    },_ct).ConfigureAwait(false);
                }, _ct);
                // Exceptions escaping this await are handled by the catch blocks below.
                await backTaskCreateVm.StartTask(_taskCreateVm);
            }
            catch (OperationCanceledException) { }
            catch (Exception exception)
            {
                // The listed exception types are logged by their message only, and all others with
                // a stack trace; the user gets the same message box in both cases.
                var errorDescription = $"Failed to create VM from template with name '{_vmTemplate.TemplateName}'.";
                // Handle specific exceptions without logging stack trace
                if (exception is InvalidOperationException || exception is BitsException || exception is FileNotFoundException || exception is LorreTroException ||
                    exception is IOException)
                    Log.Error(exception.Message);
                else
                    Log.Error(errorDescription, exception);
                ProductInfo.MsgBoxErrorDetailsInLog(errorDescription, null);
            }
            // Reached after success, cancellation or failure alike.
            EnableControls(true);
        }

        /// <summary>
        /// With a template chosen and a non-empty name, this cancels the pending update and starts
        /// a new one in the background; otherwise it clears the summary. Ok is disabled in both
        /// cases until an update succeeds.
        /// </summary>
        private void textBoxVmName_TextChanged(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(_templateFile) && textBoxVmName.Text.Length > 0)
            {
                buttonOk.Enabled = false;
                _ctsUpdate.Cancel();
                // ReSharper disable once MethodSupportsCancellation
                _ctsUpdate = new CancellationTokenSource();
                // ReSharper disable once UnnecessaryLambdaExpression - warning about variable capture
                // ReSharper disable once AccessToDisposedClosure
                Task.Run(() => UpdateTemplateSettings(_ctsUpdate.Token), _ct);
            }
            else
            {
                buttonOk.Enabled = false;
                textBoxTemplateDescription.Text = string.Empty;
            }
        }

        /// <summary>
        /// Mirrors the name handler for the storage location. The lambda reads _ctsUpdate when it
        /// runs, so a later change can hand it the newer token.
        /// </summary>
        private void textBoxStorageLocation_TextChanged(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(_templateFile) && textBoxStorageLocation.Text.Length > 0)
            {
                buttonOk.Enabled = false;
                _ctsUpdate.Cancel();
                // ReSharper disable once MethodSupportsCancellation
                _ctsUpdate = new CancellationTokenSource();
                Task.Run(() => UpdateTemplateSettings(_ctsUpdate.Token), _ct);
            }
            else
            {
                buttonOk.Enabled = false;
                textBoxTemplateDescription.Text = string.Empty;
            }
        }

        /// <summary>
        /// Browses folders on the host through its file-system scope; setting the text raises the
        /// TextChanged handler, which reloads the template settings.
        /// </summary>
        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            var remoteFsScope = _host.GetScope(WmiConnectionType.ForFileSystem);
            IRemoteFileBrowser browser = RemoteFileBrowserFactory.CreateInstance(this, remoteFsScope, textBoxStorageLocation.Text, null);
            var directory = browser.BrowseForFolder();
            if (!string.IsNullOrEmpty(directory))
                textBoxStorageLocation.Text = directory;
        }

        /// <summary>
        /// Cancels the shared token source, then awaits the creation task before setting the result
        /// and closing.
        /// </summary>
        private async void buttonCancel_Click(object sender, EventArgs e)
        {
            buttonCancel.Enabled = false;
            _cts?.Cancel();
            try
            {
                // If the awaited task fails, the exception is logged here, and finally closes
                // the dialog anyway.
                if (_taskCreateVm != null) await _taskCreateVm;
            }
            catch (Exception exception)
            {
                // Failures of the cancelled task are logged at debug level only, because they are
                // expected after cancellation.
                Log.Debug(exception.Message);
            }
            finally
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        /// <summary>
        /// Only the designer container is disposed here; the token sources are left alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: Ok starts disabled, Cancel doubles as the form's CancelButton so Escape
        /// triggers it, and the summary box is read-only.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelVmName = new System.Windows.Forms.Label();
            this.textBoxVmName = new System.Windows.Forms.TextBox();
            this.openFileDialogSelectTemplate = new System.Windows.Forms.OpenFileDialog();
            this.buttonSelect = new System.Windows.Forms.Button();
            this.labelStorageLocation = new System.Windows.Forms.Label();
            this.textBoxStorageLocation = new System.Windows.Forms.TextBox();
            this.groupBoxTemplateDescription = new System.Windows.Forms.GroupBox();
            this.textBoxTemplateDescription = new System.Windows.Forms.TextBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOk = new System.Windows.Forms.Button();
            this.labelTemplateFile = new System.Windows.Forms.Label();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.labelProgress = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.groupBoxTemplateDescription.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelVmName
            // 
            this.labelVmName.AutoSize = true;
            this.labelVmName.Location = new System.Drawing.Point(12, 9);
            this.labelVmName.Name = "labelVmName";
            this.labelVmName.Size = new System.Drawing.Size(55, 13);
            this.labelVmName.TabIndex = 0;
            this.labelVmName.Text = "VM name:";
            // 
            // textBoxVmName
            // 
            this.textBoxVmName.Location = new System.Drawing.Point(108, 6);
            this.textBoxVmName.Name = "textBoxVmName";
            this.textBoxVmName.Size = new System.Drawing.Size(488, 20);
            this.textBoxVmName.TabIndex = 1;
            this.textBoxVmName.TextChanged += new System.EventHandler(this.textBoxVmName_TextChanged);
            // 
            // buttonSelect
            // 
            this.buttonSelect.Location = new System.Drawing.Point(108, 58);
            this.buttonSelect.Name = "buttonSelect";
            this.buttonSelect.Size = new System.Drawing.Size(105, 23);
            this.buttonSelect.TabIndex = 3;
            this.buttonSelect.Text = "Select template";
            this.buttonSelect.UseVisualStyleBackColor = true;
            this.buttonSelect.Click += new System.EventHandler(this.buttonSelect_Click);
            // 
            // labelStorageLocation
            // 
            this.labelStorageLocation.AutoSize = true;
            this.labelStorageLocation.Location = new System.Drawing.Point(12, 35);
            this.labelStorageLocation.Name = "labelStorageLocation";
            this.labelStorageLocation.Size = new System.Drawing.Size(87, 13);
            this.labelStorageLocation.TabIndex = 4;
            this.labelStorageLocation.Text = "Storage location:";
            // 
            // textBoxStorageLocation
            // 
            this.textBoxStorageLocation.Location = new System.Drawing.Point(108, 32);
            this.textBoxStorageLocation.Name = "textBoxStorageLocation";
            this.textBoxStorageLocation.Size = new System.Drawing.Size(488, 20);
            this.textBoxStorageLocation.TabIndex = 5;
            this.textBoxStorageLocation.TextChanged += new System.EventHandler(this.textBoxStorageLocation_TextChanged);
            // 
            // groupBoxTemplateDescription
            // 
            this.groupBoxTemplateDescription.Controls.Add(this.textBoxTemplateDescription);
            this.groupBoxTemplateDescription.Location = new System.Drawing.Point(12, 125);
            this.groupBoxTemplateDescription.Name = "groupBoxTemplateDescription";
            this.groupBoxTemplateDescription.Size = new System.Drawing.Size(584, 136);
            this.groupBoxTemplateDescription.TabIndex = 6;
            this.groupBoxTemplateDescription.TabStop = false;
            this.groupBoxTemplateDescription.Text = "Summary information";
            // 
            // textBoxTemplateDescription
            // 
            this.textBoxTemplateDescription.Enabled = false;
            this.textBoxTemplateDescription.Location = new System.Drawing.Point(6, 19);
            this.textBoxTemplateDescription.Multiline = true;
            this.textBoxTemplateDescription.Name = "textBoxTemplateDescription";
            this.textBoxTemplateDescription.ReadOnly = true;
            this.textBoxTemplateDescription.Size = new System.Drawing.Size(572, 111);
            this.textBoxTemplateDescription.TabIndex = 0;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(521, 318);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 7;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOk
            // 
            this.buttonOk.Enabled = false;
            this.buttonOk.Location = new System.Drawing.Point(428, 318);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 8;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // labelTemplateFile
            // 
            this.labelTemplateFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTemplateFile.Location = new System.Drawing.Point(12, 86);
            this.labelTemplateFile.Name = "labelTemplateFile";
            this.labelTemplateFile.Size = new System.Drawing.Size(584, 36);
            this.labelTemplateFile.TabIndex = 9;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(521, 58);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowse.TabIndex = 10;
            this.buttonBrowse.Text = "Browse";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // labelProgress
            // 
            this.labelProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelProgress.Location = new System.Drawing.Point(15, 264);
            this.labelProgress.Name = "labelProgress";
            this.labelProgress.Size = new System.Drawing.Size(584, 51);
            this.labelProgress.TabIndex = 11;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(18, 318);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(248, 23);
            this.progressBar.TabIndex = 12;
            // 
            // CreateVmTemplateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(608, 344);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.labelProgress);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.labelTemplateFile);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.groupBoxTemplateDescription);
            this.Controls.Add(this.textBoxStorageLocation);
            this.Controls.Add(this.labelStorageLocation);
            this.Controls.Add(this.buttonSelect);
            this.Controls.Add(this.textBoxVmName);
            this.Controls.Add(this.labelVmName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "CreateVmTemplateForm";
            this.Text = "Create Virtual Machine from Template";
            this.groupBoxTemplateDescription.ResumeLayout(false);
            this.groupBoxTemplateDescription.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
