/*
 * Runs a multi-page wizard form that gathers the settings for a new Hyper-V virtual machine on one
 * host: source, name and location, generation, processors, memory, networking, disk, install
 * options and a summary. The constructor reads the host's version and cluster state to show or
 * disable version-dependent controls and opens two WMI scopes. InitForm then loads memory limits,
 * default paths and virtual switches in parallel and resets every page to its defaults. Next,
 * Previous and the page links all go through UpdateControls, which checks and normalizes the page
 * being left, then highlights the target link and selects its tab. Flags such as _checkVmName and
 * _diskChangedByUser are cleared while code writes to text boxes and are set again afterwards.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using LorreTro.HyperVManager.Plugin.Properties;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

#endregion

namespace LorreTro
{
    namespace HyperVManager.Plugin
    {
        public partial class CreateVm : Form
        {
            #region Private fields

            /// <summary>
            /// Holds the entry from GetNotConnectedSwitchId first, then the host's switches in the
            /// order they were returned. InitForm copies this list into comboBoxSwitch, so index 0
            /// of the combo box is that first entry, which ResetSettingsToDefault selects.
            /// </summary>
            private readonly IList<NetworkSwitchId> _availableSwitches = new List<NetworkSwitchId>();
            private VmConfigurationVersion _vmVersion = new VmConfigurationVersion();
            /// <summary>
            /// Starts at Generation1. FillDvdDrives only starts loading host DVD drives while this
            /// is still Generation1.
            /// </summary>
            private VirtualSystemSubType _generation = VirtualSystemSubType.Generation1;
            private readonly List<Tuple<string, string>> _prepareFiles = new List<Tuple<string, string>>();

            /// <summary>
            /// Set to false only inside SilentSetVmName and restored in its finally block, so it is
            /// false exactly while that method assigns textBoxVmName.Text.
            /// </summary>
            private bool _checkVmName = true;
            /// <summary>
            /// Set to false only inside SilentSetVmLocation and restored in its finally block, so
            /// it is false exactly while that method assigns textBoxVmLocation.Text.
            /// </summary>
            private bool _checkVmLocation = true;
            #endregion

            #region Init

            private System.ComponentModel.IContainer components = null;
         /// <summary>
         /// The host capability flags are read before InitializeComponent and before InitForm, and
         /// InitForm reads _isV2 and _isV2R2 to size and label controls. Everything up to opening
         /// the WMI scopes runs under one wait cursor, and InitForm shows its own.
         /// </summary>
         public CreateVm(IPlugin plugin, Host host)
            {
                using (new WaitCursor())
                {
                    // The base Form constructor has already run at this point, so the UI thread's
                    // synchronization context is available. Tasks scheduled through this factory
                    // therefore run on the UI thread.
                    _uiFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
                    // The plugin must be a HyperVManagerPlugin. Any other IPlugin implementation
                    // throws InvalidCastException here.
                    _hyperVManager = ((HyperVManagerPlugin)plugin).HyperVManager;
                    _host = host;
                    _isV2 = _host.IsAtLeastWin2012;
                    if (_isV2)
                        _isV2R2 = _host.IsAtLeastWin2012R2 ? 2 : 1;
                    _is2016 = _host.IsAtLeastWin2016;
                    _isHostCluster = _host.IsCluster();
                    InitializeComponent();
                    // Both warning picture boxes show the same image loaded once from the
                    // resources.
                    pictureBoxWarning.Image = pictureBoxNetworkWarning.Image = Images.GetResourceImage(Images.IconImage.Warning.ToString());
                    // The labels are listed in wizard-page order. GetLinkLabel, UpdateControls and
                    // ConfigInstallOptionsPage find entries by comparing each label's Tag with a
                    // WizardPageIndex member name, so every Tag must hold the exact enum name.
                    _links = new[]
                                 {
                                     linkLabelSource, linkLabelName, linkLabelGeneration, linkLabelProcessor,
                                     linkLabelMemory, linkLabelNetworking, linkLabelDisk, linkLabelInstallOptions,
                                     linkLabelSummary
                                 };
                    // The disk and drive flags start cleared so that the disk path checks run
                    // afresh and FillDvdDrives loads the drive list on first use.
                    _pathDiskIsoChecked = false;
                    _drivesFilled = false;
                    _diskNameCustom = false;
                    _pathDiskAttachChecked = false;
                    _operationCompleted = true;
                    netSettingsControl.ButtonsControlEventHandler += NetSettingsButtonsControl;
                    if (_isHostCluster)
                        checkBoxCreateClusteredVm.Visible = true;
                    if (_is2016)
                    {
                        // Only one default-constructed configuration version is offered, and it is
                        // preselected.
                        comboBoxVmVersions.Items.Add(new VmConfigurationVersion());
                        comboBoxVmVersions.SelectedIndex = 0;
                        labelVmVersion.Visible = true;
                        comboBoxVmVersions.Visible = true;
                    }
                    // Below 2012 R2 the generation 2 option, its warning and the advanced button
                    // are disabled or hidden, so generation 2 cannot be chosen on those hosts.
                    if (!_host.IsAtLeastWin2012R2)
                    {
                        btnAdvanced.Visible = false;
                        radioGeneration2.Enabled = false;
                        labelGeneration2.Enabled = false;
                        pictureBoxWarning.Enabled = false;
                        labelGeneration2Warning.Enabled = false;
                    }


                    // The CIMV2 scope is used for the remote file and folder browsers and for
                    // FindFreeFileName. The virtualization scope backs the
                    // VirtualSystemManagementService.
                    _cimScope = _host.GetScope(WmiConnectionType.Cimv2);
                    _virtScope = _host.GetScope(WmiConnectionType.Wmi);
                    _vsms = new VirtualSystemManagementService(_virtScope);
                }
                InitForm();
            }

            /// <summary>
            /// Starts three host queries at once (memory limits, default VHD and VM paths, and
            /// virtual switches) and waits for all of them before filling any control. This is why
            /// the code below can read their results directly. It ends by resetting all pages to
            /// their defaults and calling CheckSource.
            /// </summary>
            private void InitForm()
            {
                using (new WaitCursor())
                {
                    _maxNumberOfVmProcessors = _host.MaxNumberOfVmProcessors;
                    // The starting processor count is capped by both limits. Example: 16 cores
                    // with a per-VM maximum of 8 gives 8, and 4 cores with a maximum of 64 gives
                    // 4.
                    _numberOfVmProcessors = Math.Min(_host.NumberOfCores, _maxNumberOfVmProcessors);

                    // The lambda stores the awaited result in _hostMemorySettings. The label below
                    // reads MinMb and MaxMb from it, and that is valid only because all three
                    // tasks have completed before it runs.
                    var hostMemorySettingsTask = Task.Run(async () => { var _ = _hostMemorySettings = await _hyperVManager.GetHostMemorySettingsAsync(_host).ConfigureAwait(false); });
                    var getDefaultPath = CreateTaskGetDefaultPath();
                    var switches = new List<NetworkSwitchId>();
                    // The local switch list is written only inside this task and read only after
                    // the tasks complete, so it takes no lock.
                    var getParams = Task.Run(() =>
                        {
                            foreach (var s in _hyperVManager.GetVirtualNetworkSwitchesAsync(_host).GetResult())
                                switches.Add(s);
                        });

                    Task.WhenAll(hostMemorySettingsTask, getDefaultPath, getParams).WaitFinished();

                    // Item1 is the default VHD folder and Item2 the default VM folder, as assigned
                    // further down.
                    var defaultPaths = getDefaultPath.Result;

                    labelAmountMemory.Text = string.Format(
                        @"Specify the amount of memory to allocate to this virtual machine. You can specify an amount from {0} MB through {1} MB. To improve performance, specify more than minimum amount recommended for this operating system.",
                        _hostMemorySettings.MinMb, _hostMemorySettings.MaxMb);

                    PopulateTemplatesBox();
                    // Index 0 is the "<None>" entry, which PopulateTemplatesBox adds first on
                    // every call, even when no templates exist.
                    comboBoxTemplates.SelectedIndex = 0;

                    // Hosts older than 2012 hide the NUMA controls and limit the new disk size
                    // control to a maximum of 2040.
                    if (!_isV2)
                    {
                        labelMaxMemoryBlocksPerNumeNode.Visible = false;
                        numericUpDownExtMaxMemoryBlocksPerNumaNode.Visible = false;
                        groupBoxNumaTopology.Visible = false;
                        numericUpDownDiskSize.Maximum = 2040;
                    }

                    netSettingsControl.Init(_isV2R2, new NetworkAdapterSetting(false, false));
                    // _isV2 chooses between the VHDX and VHD maximum size and format name shown on
                    // the disk page. SetDiskExtension uses the same flag to pick the file
                    // extension.
                    labelMaximumDiskSize.Text = string.Format(Resources.MaximumDiskSizeFormat, _isV2 ? Resources.VhdxMaxSize : Resources.VhdMaxSize);
                    labelCreateDisk.Text = string.Format(Resources.CreateDiskFormat, labelCreateDisk.Text, _isV2 ? "VHDX" : "VHD");
                    comboBoxDiskType.Items.AddRange(ComboDiskType.FillTypes());

                    // While _blocked is true, UpdateControls refuses every page change and shows a
                    // path warning instead.
                    _blocked = false;

                    _defaultVhdPath = defaultPaths.Item1;
                    _defaultVmPath = defaultPaths.Item2;
                    // The default VM name is also the base disk name that DiskPathToInitial and
                    // FindFreeFileName build on.
                    _initialDiskName = DefaultVmName;
                    _availableSwitches.Add(_hyperVManager.GetNotConnectedSwitchId());
                    foreach (var netSwitchId in switches)
                        _availableSwitches.Add(netSwitchId);
                    foreach (var network in _availableSwitches)
                        comboBoxSwitch.Items.Add(network);

                    // Must run after the default paths and the switch list are known, because it
                    // writes both default paths into the text boxes and selects switch index 0.
                    ResetSettingsToDefault();

                    btnPrevious.Enabled = false;
                    // Creating from a file template is enabled only when a templates directory is
                    // configured.
                    buttonCreateFromFileTemplate.Enabled =
                        !String.IsNullOrEmpty(ProductInfo.GetTemplatesDir());

                    // Convert.ToBoolean returns false for a missing key (null) and accepts "true"
                    // or "false" in any case. Any other text throws FormatException here.
                    var createVmTemplates = Convert.ToBoolean(ConfigurationManager.AppSettings["ShowCreateVmTemplates"]);
                    labelTemplates.Visible = createVmTemplates;
                    comboBoxTemplates.Visible = createVmTemplates;
                    checkBoxSaveAsTemplate.Visible = createVmTemplates;
                    labelTemplateName.Visible = createVmTemplates;
                    textBoxTemplateName.Visible = createVmTemplates;

                    CheckSource();
                }
            }

            /// <summary>
            /// _diskChangedByUser is false only while the attach path is written, so that write is
            /// not counted as a user edit. It is set back to true right after. Switch index 0 is
            /// the first entry added to _availableSwitches.
            /// </summary>
            private void ResetSettingsToDefault()
            {
                SetProcessorSettings(null);
                SetMemorySettings(null);
                SetDiskType(VirtualHardDiskType.DynamicallyExpanding);
                _iopSettings = null;
                SilentSetVmLocation(_defaultVmPath);
                SilentSetVmName(DefaultVmName);
                _diskChangedByUser = false;
                SetAttachVhd(_defaultVhdPath);
                _diskChangedByUser = true;
                comboBoxSwitch.SelectedIndex = 0;
            }

            #endregion
            #region Misc

            /// <summary>
            /// Rebuilds the list from scratch with "&lt;None&gt;" at index 0. A null template
            /// collection returns right after that entry, so selecting index 0 always succeeds.
            /// </summary>
            private void PopulateTemplatesBox()
            {
                comboBoxTemplates.Items.Clear();
                comboBoxTemplates.Items.Add("<None>");
                var templates = _hyperVManager.VmTemplates;

                if (templates == null)
                    return;

                foreach (var iTemplate in templates)
                {
                    comboBoxTemplates.Items.Add(iTemplate);
                }
            }

            /// <summary>
            /// First throws InvalidOperationException when no link's Tag equals the enum member
            /// name.
            /// </summary>
            private LinkLabel GetLinkLabel(WizardPageIndex pageIndex)
            {
                return _links.First(l => (string) l.Tag == pageIndex.ToString());
            }

            /// <summary>
            /// Moves from the current page to selection. Template tabs are first mapped to their
            /// base page, and then the page being left runs its checks: path and disk name for
            /// Name, even startup memory for Memory, disk normalization for Disk, and ISO for
            /// InstallOptions. The target may then be redirected before the links are restyled, the
            /// buttons set and the tab selected. It returns early when _blocked, when the target is
            /// the current page, when startup memory is odd, or when the target is Finish.
            /// </summary>
            private void UpdateControls(WizardPageIndex selection)
            {
                string selectedTabTag;
                if (_blocked)
                {
                    MessageBox.Show(@"Please check the entered path.", ProductInfo.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                selectedTabTag = (string)wizardPages.SelectedTab.Tag;

                // The template tabs have their own Tags but share the Disk and Networking link
                // labels, so their Tags are translated before parsing and lookup.
                if (selectedTabTag == WizardPageIndex.TemplateDisks.ToString())
                    selectedTabTag = WizardPageIndex.Disk.ToString();
                else if (selectedTabTag == WizardPageIndex.TemplateNetworks.ToString())
                    selectedTabTag = WizardPageIndex.Networking.ToString();

                var selectedTabIndex = (WizardPageIndex)Enum.Parse(typeof(WizardPageIndex), selectedTabTag);

                var lnkSelected = _links.First(l => (string)l.Tag == selectedTabTag);
                // Choosing the current page does nothing. The lnkSelected lookup above still runs
                // first.
                if (selection == selectedTabIndex) return;
                if (selectedTabIndex == WizardPageIndex.Name)
                {
                    UpdateVmPath();
                    DiskNameToVmName();
                }
                else
                if (selectedTabIndex == WizardPageIndex.Memory && numericUpDownStartupRam.IntValue % 2 != 0)
                {
                    // Startup memory must be an even number of megabytes. For example, 1025 keeps
                    // the user on the Memory page.
                    MessageBox.Show(MemoryNotEvenMessage, ProductInfo.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                else
                if (selectedTabIndex == WizardPageIndex.Disk)
                {
                    TransformDiskName();
                    UpdateDisk();
                    // Install options apply only to a newly created disk. With any other disk
                    // choice, going forward from Disk jumps straight to Summary.
                    if (selection == WizardPageIndex.InstallOptions && !radioCreateVhd.Checked)
                        selection = WizardPageIndex.Summary;
                }
                else
                if (selectedTabIndex == WizardPageIndex.InstallOptions)
                {
                    UpdateIso();
                }
                else
                if (selectedTabIndex == WizardPageIndex.Summary &&
                    selection == WizardPageIndex.InstallOptions && !radioCreateVhd.Checked)
                    selection = WizardPageIndex.Disk;

                // Going back from Summary without a new disk was redirected to Disk just above,
                // mirroring the forward skip. For Finish, the leaving-page checks above still run,
                // but no page change or restyling happens.
                if (selection == WizardPageIndex.Finish) return;

                // The old link goes back to normal styling before the target link is highlighted
                // in bold.
                lnkSelected.BackColor = SystemColors.Control;
                lnkSelected.VisitedLinkColor = Color.Black;
                lnkSelected.Font = new Font(lnkSelected.Font, FontStyle.Regular);

                var lnk = _links.First(l => (string)l.Tag == selection.ToString());
                lnk.BackColor = SystemColors.Highlight;
                lnk.VisitedLinkColor = Color.White;
                lnk.Font = new Font(lnk.Font, FontStyle.Bold);

                switch (selection)
                {
                    case WizardPageIndex.Source:
                        btnNext.Enabled = true;
                        btnPrevious.Enabled = false;
                        break;
                    case WizardPageIndex.Name:
                    case WizardPageIndex.Processor:
                    case WizardPageIndex.Memory:
                    case WizardPageIndex.Networking:
                        btnNext.Enabled = true;
                        btnPrevious.Enabled = true;
                        break;
               
                    case WizardPageIndex.Generation:
                        btnNext.Enabled = true;
                        btnPrevious.Enabled = true;
                       
                        break;
                    case WizardPageIndex.Disk:

                        // Generation 2 accepts only VHDX. Generation 1 accepts VHD or VHDX on
                        // 2012-or-later hosts and only VHD on older ones. btnBrowseAttach_Click
                        // applies the same rule to its file filter.
                        labelAttachExistingVhd.Text = string.Format(AttachDiskLabel,

                                                                    radioGeneration2.Checked
                                                                        ? "VHDX"
                                                                        : _isV2
                                                                              ? string.Format(
                                                                                  @"{0} {1} {2}", @"VHD",
                                                                                  Resources.Or, @"VHDX")
                                                                              : "VHD");
                        PathCheckDisk();

                        break;
                    case WizardPageIndex.InstallOptions:
                        // The drive list loads only on the first successful fill, so returning to
                        // this page does not query the host again.
                        FillDvdDrives();
                        
                        btnNext.Enabled = true;
                        btnPrevious.Enabled = true;
                        break;
                    case WizardPageIndex.Summary:
                        UpdateSummary();

                        // The template name is rebuilt from the VM name each time Summary is
                        // entered, replacing any earlier text.
                        textBoxTemplateName.Text = string.Format(Resources.TemplateNameFormat,
                                                                 textBoxVmName.Text);
                        btnNext.Enabled = false;
                        btnPrevious.Enabled = true;
                        break;
                }
                labelHead.Text = lnk.Text;

                // Link highlighting uses the base page index. When the source is a template or an
                // existing VM, the tab shown for Disk and Networking switches to the template
                // tabs.
                if ((CreateFromVmTemplate || CreateFromExistingVm) && selection == WizardPageIndex.Disk)
                    selection = WizardPageIndex.TemplateDisks;
                if ((CreateFromVmTemplate || CreateFromExistingVm) && selection == WizardPageIndex.Networking)
                    selection = WizardPageIndex.TemplateNetworks;
                // First throws InvalidOperationException when no tab's Tag matches the final
                // selection name.
                var tab = wizardPages.TabPages.Cast<TabPage>().First(t => (string) t.Tag == selection.ToString());
                wizardPages.SelectTab(tab);

                if (selection == WizardPageIndex.Summary)
                    btnFinish.Focus();
            }

            /// <summary>
            /// The load task starts only for generation 1 and is cached in _loadDvdDrives.
            /// _drivesFilled is set only when a task exists, so a call during generation 2 leaves
            /// it clear and a later call can still fill the list. With no drives, the
            /// physical-drive option is disabled and ISO is chosen.
            /// </summary>
            private void FillDvdDrives()
            {
                if (_drivesFilled) return;
                using (new WaitCursor())
                {
                    if (_generation == VirtualSystemSubType.Generation1 && _loadDvdDrives == null)
                        _loadDvdDrives = _hyperVManager.GetHostDvdRomDrivesAsync(_host);

                    // A null task gives an empty dictionary, which takes the no-drives branch
                    // below.
                    var drives = _loadDvdDrives != null ? 
                        _loadDvdDrives.GetResult() :
                    new Dictionary<string, string>();

                    if (drives.Count == 0)
                    {
                        radioPhysicalDrive.Enabled = false;
                        radioIso.Checked = true;
                    }
                    else
                    {
                        // Each drive's key is displayed, and its value becomes the combo box's
                        // selected value.
                        comboBoxDrive.DataSource = new BindingSource(drives, null);
                        comboBoxDrive.DisplayMember = "Key";
                        comboBoxDrive.ValueMember = "Value";
                    }
                    if (_loadDvdDrives != null)
                        _drivesFilled = true;
                }
            }
            #endregion

            #region Disks

            /// <summary>
            /// Normalizes the new-disk path when leaving the Disk page. The extension is fixed
            /// first, the path is rooted against _defaultVhdPath, and then the host is asked
            /// whether the file is free. An error while normalizing restores the initial disk path,
            /// reports it and skips the free check. An InvalidOperationException from the check
            /// puts a name from FindFreeFileName in place and reports it. An ArgumentException is
            /// only shown.
            /// </summary>
            private void TransformDiskName()
            {
                try
                {
                    using (new WaitCursor())
                    {
                        _diskChangedByUser = false;
                        SetDiskExtension();
                        // The extended name from SetDiskExtension is combined with _defaultVhdPath
                        // by PathRootCombine, and the result is written back to the box.
                        SetNewVhd(PathHelpers.PathRootCombine(textBoxNewVhd.Text, _defaultVhdPath, true));
                    }
                }
                catch (Exception ex)
                {
                    DiskPathToInitial();
                    Log.Error(ex);
                    MessageBox.Show(string.Format(Resources.DiksPathWillBeReturnedFormat, ex.Message),
                                    ProductInfo.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                finally
                {
                    // Runs on both paths, including the error path that returns before the
                    // free-path check, so later user edits are marked as user-made again.
                    _diskChangedByUser = true;
                }
                

                try
                {
                    using (new WaitCursor())
                    {
                        _hyperVManager.CheckPathIfFree(_host, textBoxNewVhd.Text);
                    }
                }
                catch (InvalidOperationException e)
                {
                    _diskChangedByUser = false;
                    // The replacement name is written with _diskChangedByUser cleared, so it is
                    // not treated as a user edit.
                    SetNewVhd(_hyperVManager.FindFreeFileName(_cimScope, textBoxNewVhd.Text, _initialDiskName));
                    _diskChangedByUser = true;
                    MessageBox.Show(string.Format(Resources.DiskWillBeSavedAtFormat, e.Message, textBoxNewVhd.Text),
                                    ProductInfo.GetProductTitle(), MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                }
                catch (ArgumentException ex)
                {
                    MessageBox.Show(ex.Message, ProductInfo.GetProductTitle(), MessageBoxButtons.OK,
                                    MessageBoxIcon.Stop);
                }
            }

            /// <summary>
            /// Keeps the tooltip equal to the full path, which may be wider than the text box.
            /// </summary>
            private void SetNewVhd(string text)
            {
                Log.Debug(string.Format("{0}: '{1}'",nameof(SetNewVhd),text));
                textBoxNewVhd.Text = text;
                toolTipNewVhd.SetToolTip(textBoxNewVhd, textBoxNewVhd.Text);
            }

            private void SetAttachVhd(string text)
            {
                textBoxAttachVhd.Text = text;
                toolTipAttachVhd.SetToolTip(textBoxAttachVhd, textBoxAttachVhd.Text);
            }

            #endregion
            #region Summary

            /// <summary>
            /// Rebuilds the summary list from the page controls. For template or existing-VM
            /// sources, network and disk rows come from the checked controls on the template tabs,
            /// and no OS row is added. Otherwise one network row comes from the switch combo box, a
            /// disk row is added when a disk choice yields text, and an OS row follows.
            /// </summary>
            private void UpdateSummary()
            {
                using (new WaitCursor())
                {
                    string newDisk = null;
                    if (!CreateFromVmTemplate && !CreateFromExistingVm)
                    {
                        if (radioCreateVhd.Checked)
                            newDisk = textBoxNewVhd.Text;
                        else if (radioAttachVhd.Checked)
                            newDisk = textBoxAttachVhd.Text;
                        else if (radioAttachLater.Checked)
                            newDisk = AttachLaterMessage;
                        else if (radioFromLibrary.Checked)
                            newDisk = string.Format(DiskFromLibraryFormat, textBoxLibraryDiskPath.Text,
                                                    textBoxLibraryNewVhd.Text);
                    }


                    string os;
                    // The OS line depends first on creating a new disk. For example, attaching an
                    // existing disk gives NaMessage whatever the install options say.
                    if (!radioCreateVhd.Checked)
                        os = NaMessage;
                    else if (radioOsLater.Checked)
                        os = OsLaterMessage;
                    else if (radioNetworkInstall.Checked)
                        os = NetworkInstallMessage;
                    else
                        os = radioPhysicalDrive.Checked
                                 ? string.Format(@"Will be installed from drive {0}", GetSelectedDvdDrive())
                                 : string.Format(@"Will be installed from image '{0}'", textBoxIsoPath.Text);
                    listViewSummary.Items.Clear();
                    listViewSummary.Items.Add(new ListViewItem(new[] {"Name", textBoxVmName.Text}));
                    listViewSummary.Items.Add(new ListViewItem(new[]
                                                                   {
                                                                       "Generation",
                                                                       radioGeneration1.Checked
                                                                           ? radioGeneration1.Text
                                                                           : radioGeneration2.Text
                                                                   }));

                    listViewSummary.Items.Add(new ListViewItem(new[]
                                                                   {
                                                                       "Processors",
                                                                       numericUpDownProcessor.IntValue.ToString(
                                                                           CultureInfo.CurrentCulture)
                                                                   }));


               
                    listViewSummary.Items.Add(new ListViewItem(new[]
                                                                   {
                                                                       "Memory",
                                                                       String.Format("{0} MB{1}",
                                                                                     numericUpDownStartupRam.IntValue,
                                                                                     checkBoxDynamicMemory.Checked
                                                                                         ? string.Format(
                                                                                             @" (Dynamic Memory enabled: Minimum Memory: {0} MB, Maximum Memory: {1} MB)",
                                                                                             numericUpDownMinimumRam.IntValue,
                                                                                             numericUpDownMaximumRam.IntValue)
                                                                                         : string.Empty)
                                                                   }));
                    if (CreateFromVmTemplate || CreateFromExistingVm)
                    {
                        // The typed foreach casts every control on the tab, so any control of
                        // another kind throws InvalidCastException.
                        foreach (NetworkAdapterControl control in tabPageTemplateNetworks.Controls)
                        {
                            if (control.Checked)
                                listViewSummary.Items.Add(new ListViewItem(new[]
                                                                               {
                                                                                   "Network",
                                                                                   control.SwitchId.ElementName
                                                                               }));
                        }
                    }
                    else
                        listViewSummary.Items.Add(new ListViewItem(new[]
                                                                       {
                                                                           "Network",
                                                                           comboBoxSwitch.SelectedItem.ToString()
                                                                       }));

                    if (CreateFromVmTemplate || CreateFromExistingVm)
                    {
                        foreach (HardDiskControl control in tabPageTemplateDisks.Controls)
                        {
                            if (control.Checked)
                                listViewSummary.Items.Add(new ListViewItem(new[]
                                                                               {
                                                                                   "Hard Disk",
                                                                                   control.DiskPath
                                                                               }));
                        }
                    }
                    else
                    {
                        // The row is left out when newDisk stays null or empty, that is, when none
                        // of the four disk radios is checked or the chosen text is empty.
                        if (!string.IsNullOrEmpty(newDisk))
                            listViewSummary.Items.Add(new ListViewItem(new[]
                                                                           {"Hard Disk", newDisk}));
                        listViewSummary.Items.Add(new ListViewItem(new[] {"Operating System", os}));
                    }
                }
            }

            #endregion

            #region Disk and VM Names

            /// <summary>
            /// Replaces a .vhd or .vhdx extension (any case) and otherwise appends one. Example
            /// with _isV2 true: "Web.VHD" becomes "Web.vhdx", while "Web.disk" becomes
            /// "Web.disk.vhdx".
            /// </summary>
            private void SetDiskExtension()
            {
                if (textBoxNewVhd.Text.EndsWith(@".vhdx", StringComparison.InvariantCultureIgnoreCase)
                    ||
                    textBoxNewVhd.Text.EndsWith(@".vhd", StringComparison.InvariantCultureIgnoreCase))

                {
                    SetNewVhd(Path.ChangeExtension(textBoxNewVhd.Text, _isV2 ? ".vhdx" : ".vhd"));
                }
                else
                {
                    SetNewVhd(textBoxNewVhd.Text + (_isV2 ? ".vhdx" : ".vhd"));
                }
            }

            /// <summary>
            /// Builds the path from GetDiskPath and _initialDiskName with ".vhd", then
            /// ChangeExtension switches it to ".vhdx" on 2012-or-later hosts. For example, with
            /// _initialDiskName "Test", "Test.vhd" becomes "Test.vhdx". FindFreeFileName may then
            /// replace it; if that throws ArgumentException, the message is shown and the
            /// unreplaced path stays. The disk name is then marked as not custom.
            /// </summary>
            private void DiskPathToInitial()
            {
                Log.Debug(string.Format(@"{0} entered", nameof(DiskPathToInitial)));
                try
                {
                    using (new WaitCursor())
                    {
                        _diskChangedByUser = false;
                        SetNewVhd(Path.ChangeExtension(Path.Combine(GetDiskPath(), string.Format(@"{0}{1}", _initialDiskName, @".vhd")), 
                        _isV2?@".vhdx":@".vhd"));
                        try
                        {
                            SetNewVhd(_hyperVManager.FindFreeFileName(_cimScope, textBoxNewVhd.Text, _initialDiskName));
                        }
                        catch (ArgumentException e)
                        {
                            MessageBox.Show(e.Message, ProductInfo.GetProductTitle(), MessageBoxButtons.OK,
                                            MessageBoxIcon.Stop);
                        }
                        _diskNameCustom = false;

                        _diskChangedByUser = true;
                    }
                }
                finally
                {
                    Log.Debug(string.Format(@"{0} exited", nameof(DiskPathToInitial)));
                }
            }
            #endregion

            #region Wizard control

            /// <summary>
            /// The next page is the next enum value, so WizardPageIndex members must be declared in
            /// page order. When creating from a template, a next value of InstallOptions becomes
            /// Summary instead.
            /// </summary>
            private WizardPageIndex GetNextWizardPage(string selectedTabTag)
            {
                var selectedTabIndex = (WizardPageIndex)Enum.Parse(typeof(WizardPageIndex), selectedTabTag);
                var selection = selectedTabIndex + 1;
                if (CreateFromVmTemplate && selection == WizardPageIndex.InstallOptions)
                    selection = WizardPageIndex.Summary;
                return selection;
            }

            /// <summary>
            /// Mirrors GetNextWizardPage: when creating from a template, a previous value of
            /// InstallOptions becomes Disk.
            /// </summary>
            private WizardPageIndex GetPreviousWizardPage(string selectedTabTag)
            {
                var selectedTabIndex = (WizardPageIndex)Enum.Parse(typeof(WizardPageIndex), selectedTabTag);
                var selection = selectedTabIndex - 1;
                if (CreateFromVmTemplate && selection == WizardPageIndex.InstallOptions)
                    selection = WizardPageIndex.Disk;
                return selection;
            }

            /// <summary>
            /// Unlike the button handlers, this does not map template tabs, so it returns
            /// TemplateDisks or TemplateNetworks while those tabs are shown.
            /// </summary>
            private WizardPageIndex GetCurrentWizardPage()
            {
                var selectedTabTag = (string)wizardPages.SelectedTab.Tag;
               
                return (WizardPageIndex) Enum.Parse(typeof (WizardPageIndex), selectedTabTag);
            }

            #endregion
            #region Event handlers

            /// <summary>
            /// Template tabs are mapped to their base pages before the next index is computed. For
            /// example, Next from TemplateDisks acts like Next from Disk.
            /// </summary>
            private void btnNext_Click(object sender, EventArgs e)
            {
                var selectedTabTag = (string)wizardPages.SelectedTab.Tag;

                if (selectedTabTag == WizardPageIndex.TemplateDisks.ToString())
                    selectedTabTag = WizardPageIndex.Disk.ToString();
                else if (selectedTabTag == WizardPageIndex.TemplateNetworks.ToString())
                    selectedTabTag = WizardPageIndex.Networking.ToString();

                UpdateControls(GetNextWizardPage(selectedTabTag));
            }

            /// <summary>
            /// Uses the same template-tab mapping as btnNext_Click before stepping back one page.
            /// </summary>
            private void btnPrevious_Click(object sender, EventArgs e)
            {
                var selectedTabTag = (string)wizardPages.SelectedTab.Tag;

                if (selectedTabTag == WizardPageIndex.TemplateDisks.ToString())
                    selectedTabTag = WizardPageIndex.Disk.ToString();
                else if (selectedTabTag == WizardPageIndex.TemplateNetworks.ToString())
                    selectedTabTag = WizardPageIndex.Networking.ToString();

                UpdateControls(GetPreviousWizardPage(selectedTabTag));
            }

            /// <summary>
            /// Each link's Tag must hold a WizardPageIndex name. Enum.Parse throws
            /// ArgumentException on any other text.
            /// </summary>
            private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
            {
                UpdateControls((WizardPageIndex) Enum.Parse(typeof (WizardPageIndex), (string) ((LinkLabel)sender).Tag));
            }

            private static string GetDirectoryName(string path)
            {
                // Null or empty input gives an empty string instead of being passed to
                // Path.GetDirectoryName.
                return string.IsNullOrEmpty(path) ? string.Empty : Path.GetDirectoryName(path);
            }

            private void btnBrowseVm_Click(object sender, EventArgs e)
            {
                // The browser gets the host's CIMV2 scope and starts at the current location. A
                // null or empty result leaves the text unchanged.
                var browser = RemoteFileBrowserFactory.CreateInstance(this, _cimScope, textBoxVmLocation.Text);

                var ret = browser.BrowseForFolder();
                if (!string.IsNullOrEmpty(ret))
                    textBoxVmLocation.Text = ret;
            }

            private void btnBrowseNewVhd_Click(object sender, EventArgs e)
            {
                // Browsing starts in the folder of the current path. A null or empty result leaves
                // the path unchanged.
                var ret = BrowseForVhd(GetDirectoryName(textBoxNewVhd.Text));
                if (!string.IsNullOrEmpty(ret)) SetNewVhd(ret);
            }

            private void btnBrowseAttach_Click(object sender, EventArgs e)
            {
                string[] vhdList;

                if (radioGeneration2.Checked)
                    vhdList = new[] { "*.vhdx" };
                else
                    vhdList = _isV2 ? new[] { "*.vhd", "*.vhdx" }
                        : new[] { "*.vhd" };

                var browser = RemoteFileBrowserFactory.CreateInstance(this, _cimScope, textBoxAttachVhd.Text);
                // Example: a generation 1 VM on a 2012-or-later host gives "Virtual
                // disks|*.vhd;*.vhdx".
                browser.FileExtensionFilter = "Virtual disks|" +
                                              string.Join(";", vhdList);

                var ret = browser.BrowseForFile();
                if (!string.IsNullOrEmpty(ret))
                    SetAttachVhd(ret);
            }

            private void btnBrowseIso_Click(object sender, EventArgs e)
            {
                // The ISO dialog also browses through the CIMV2 scope. A null or empty result
                // leaves the path unchanged.
                var ret = IsoFileDialog.ShowDialog(this, _cimScope, textBoxIsoPath.Text);

                if (!string.IsNullOrEmpty(ret)) textBoxIsoPath.Text = ret;
            }

            #endregion

            #region Filling pages

            /// <summary>
            /// Shows the InstallOptions link for any source other than a new VM, and for a new VM
            /// only when it creates a disk or takes one from the library. The Summary link then
            /// moves to stay clear of it. Example: with InstallOptions visible at Top 200 and
            /// Summary also at 200, Summary moves to 223. When InstallOptions is hidden, Summary
            /// moves up to 200.
            /// </summary>
            private void ConfigInstallOptionsPage()
            {
                var installOptions = GetLinkLabel(WizardPageIndex.InstallOptions);
                var summary = GetLinkLabel(WizardPageIndex.Summary);
                installOptions.Visible = !CreateNewVm || (CreateNewVm && (radioCreateVhd.Checked || radioFromLibrary.Checked));
                if (summary.Top == installOptions.Top && installOptions.Visible)
                    summary.Top = installOptions.Top + 23;
                else
                if(!installOptions.Visible && !(summary.Top == installOptions.Top))
                    summary.Top = installOptions.Top;
            }

            #endregion

            #region Methods used from events handlers

            private void checkBoxDifferentLocation_CheckedChanged(object sender, EventArgs e)
            {
                Log.Debug(string.Format(@"{0} entered", nameof(checkBoxDifferentLocation_CheckedChanged)));
                 
                // The location label, text box and browse button are enabled only while a
                // different location is requested.
                labelLocation.Enabled = textBoxVmLocation.Enabled = btnBrowseVm.Enabled = checkBoxDifferentLocation.Checked;
                PathCheckVm(true);

                // The location goes back to _defaultVmPath on both checking and unchecking. This
                // write does not use SilentSetVmLocation, so _checkVmLocation stays true.
                textBoxVmLocation.Text = _defaultVmPath;
                Log.Debug(string.Format(@"{0} exited",nameof(checkBoxDifferentLocation_CheckedChanged)));
            }

            /// <summary>
            /// The finally block restores _checkVmName even when assigning Text throws.
            /// </summary>
            private void SilentSetVmName(string newName)
            {
                try
                {
                    _checkVmName = false;
                    textBoxVmName.Text = newName;
                }
                finally
                {
                    _checkVmName = true;
                }
            }

         
            /// <summary>
            /// The finally block restores _checkVmLocation even when assigning Text throws.
            /// </summary>
            private void SilentSetVmLocation(string newLocation)
            {
                try
                {
                    _checkVmLocation = false;
                    textBoxVmLocation.Text = newLocation;
                }
                finally
                {
                    _checkVmLocation = true;
                }
            }

            /// <summary>
            /// Rechecks the disk path and the InstallOptions link first. Then only the create-disk
            /// fields are enabled while radioCreateVhd is checked, and only the attach fields while
            /// radioAttachVhd is checked. btnAdvanced is disabled for attach-later.
            /// </summary>
            private void radioVhd_CheckedChanged(object sender, EventArgs e)
            {
                PathCheckDisk();
                ConfigInstallOptionsPage();
                btnAdvanced.Enabled = !radioAttachLater.Checked;

                comboBoxDiskType.Enabled = radioCreateVhd.Checked;
                labelDiskType.Enabled = radioCreateVhd.Checked;

                labelCreateDiskPath.Enabled = radioCreateVhd.Checked;
                labelCreateDiskSize.Enabled = radioCreateVhd.Checked;
                textBoxNewVhd.Enabled = radioCreateVhd.Checked;
                numericUpDownDiskSize.Enabled = radioCreateVhd.Checked;
                labelMaximumDiskSize.Enabled = radioCreateVhd.Checked;
                btnBrowseNewVhd.Enabled = radioCreateVhd.Checked;

                labelExistingDiskPath.Enabled = radioAttachVhd.Checked;
                textBoxAttachVhd.Enabled = radioAttachVhd.Checked;
                btnBrowseAttach.Enabled = radioAttachVhd.Checked;
            }

            private void radioInstallOsFromDriveOrImage_CheckedChanged(object sender, EventArgs e)
            {
                // The drive list or the ISO path is checked only while installing from a drive or
                // image is selected. CheckInstallationOptions runs on every change.
                if (radioInstallOsFromDriveOrImage.Checked)
                {
                    if (radioPhysicalDrive.Checked)
                        FillDvdDrives();
                    else
                        PathCheckIso();
                }
                CheckInstallationOptions();
            }

            private void textBoxNewVhd_TextChanged(object sender, EventArgs e)
            {
                // Rechecks the path and refreshes the tooltip on each text change.
                PathCheckDisk();
                toolTipNewVhd.SetToolTip(textBoxNewVhd, textBoxNewVhd.Text);
            }

            #endregion

            #region Nested type: ComboDiskType

            /// <summary>
            /// Pairs a display name with a VirtualHardDiskType for comboBoxDiskType. The
            /// one-argument constructor takes the name from resources and maps every type other
            /// than DynamicallyExpanding to the fixed-size label.
            /// </summary>
            private class ComboDiskType
            {
                private String _name;

                public ComboDiskType(VirtualHardDiskType type)
                    :
                        this(
                        type == VirtualHardDiskType.DynamicallyExpanding
                            ? Resources.DynamicallyExpanding
                            : Resources.FixedSizeDisk, type)
                {
                }

                public ComboDiskType(String name, VirtualHardDiskType type)
                {
                    Name = name;
                    Type = type;
                }

                public string Name
                {
                    get { return _name; }
                    set { _name = value; }
                }

                public VirtualHardDiskType Type
                {
                    get; private set; }

                /// <summary>
                /// Returns two entries in combo box order: dynamically expanding first, fixed size
                /// second.
                /// </summary>
                public static ComboDiskType[] FillTypes()
                {
                    return new[]
                               {
                                   new ComboDiskType(VirtualHardDiskType.DynamicallyExpanding),
                                   new ComboDiskType(VirtualHardDiskType.FixedSize)
                               };
                }
            }

            #endregion
        }

    }
}
