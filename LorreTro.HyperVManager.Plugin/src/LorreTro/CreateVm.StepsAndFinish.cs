using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using LorreTro.HyperVManager.Plugin.LibraryTemplates;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// The fields, texts and steps of the wizard that CreateVm.cs uses, and its create step
    /// (Finish): the VM is defined with its processors, memory, network adapter, disk and
    /// installation media through IHyperVManager.CreateVmAsync.
    /// </summary>
    partial class CreateVm
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string DefaultVmName = "New Virtual Machine";
        private const string MemoryNotEvenMessage = "The startup memory must be an even number of megabytes.";
        private const string AttachDiskLabel = "Use an existing virtual hard disk ({0})";
        private const string AttachLaterMessage = "Attach a virtual hard disk later";
        private const string DiskFromLibraryFormat = "'{1}', copied from '{0}'";
        private const string NaMessage = "Not applicable";
        private const string OsLaterMessage = "Will be installed later";
        private const string NetworkInstallMessage = "Will be installed from a network-based installation server";

        private readonly TaskFactory _uiFactory;
        private readonly IHyperVManager _hyperVManager;
        private readonly Host _host;
        private readonly bool _isV2, _is2016, _isHostCluster;
        private readonly int _isV2R2;
        private readonly LinkLabel[] _links;
        private readonly ManagementScope _cimScope, _virtScope;
        private readonly VirtualSystemManagementService _vsms;
        private bool _pathDiskIsoChecked, _pathDiskAttachChecked, _drivesFilled, _diskNameCustom, _diskChangedByUser, _operationCompleted, _blocked;
        private int _maxNumberOfVmProcessors, _numberOfVmProcessors;
        private HostMemorySettings _hostMemorySettings;
        private string _defaultVhdPath, _defaultVmPath, _initialDiskName;
        private IOPSSettings _iopSettings;
        private Task<IDictionary<string, string>> _loadDvdDrives;

        /// <summary>
        /// The wizard's pages in their order; each tab page's Tag and each link's Tag is one of
        /// these names. Finish has no page; the template pages stand in for Disk and Networking.
        /// </summary>
        private enum WizardPageIndex
        {
            Source, Name, Generation, Processor, Memory, Networking, Disk, InstallOptions, Summary, Finish,
            TemplateDisks, TemplateNetworks
        }

        // The wizard is opened by the "CreateVM" action with a host only: no template image or
        // VM is handed to it to copy (file templates are made in CreateVmTemplateForm).
        private bool CreateFromVmTemplate => false;
        private bool CreateFromExistingVm => false;
        private bool CreateNewVm => !CreateFromVmTemplate && !CreateFromExistingVm;

        private Task<Tuple<string, string>> CreateTaskGetDefaultPath()
        {
            return Task.Run(() => _hyperVManager.GetOurDefaultPath(_host));
        }

        /// <summary>
        /// Shows the first page with its link highlighted.
        /// </summary>
        private void CheckSource()
        {
            linkLabelSource.BackColor = SystemColors.Highlight;
            linkLabelSource.VisitedLinkColor = Color.White;
            linkLabelSource.Font = new Font(linkLabelSource.Font, FontStyle.Bold);
            labelHead.Text = linkLabelSource.Text;
            wizardPages.SelectTab(tabPageSource);
        }

        private void SetProcessorSettings(ProcessorSettings settings)
        {
            numericUpDownProcessor.Maximum = Math.Max(1, _numberOfVmProcessors);
            numericUpDownProcessor.Value = Math.Min(numericUpDownProcessor.Maximum, (decimal)(settings?.NumberOfProccesors ?? 1));
        }

        private void SetMemorySettings(MemorySettings settings)
        {
            foreach (var box in new[] { numericUpDownStartupRam, numericUpDownMinimumRam, numericUpDownMaximumRam })
            {
                box.Minimum = _hostMemorySettings.MinMb;
                box.Maximum = _hostMemorySettings.MaxMb;
            }
            numericUpDownStartupRam.Value = settings?.MemoryAvailable ?? _hostMemorySettings.DefaultMb;
            numericUpDownMinimumRam.Value = settings?.DynamicMemoryMin ?? (int)_hostMemorySettings.MinMb;
            numericUpDownMaximumRam.Value = settings?.DynamicMemoryMax ?? (int)_hostMemorySettings.MaxMb;
            checkBoxDynamicMemory.Checked = settings?.UseDynamicMemory ?? false;
            numericUpDownExtMaxMemoryBlocksPerNumaNode.Value = Math.Min(numericUpDownExtMaxMemoryBlocksPerNumaNode.Maximum, _hostMemorySettings.DefaultMaxMemoryBlocksPerNumaNode);
        }

        private void SetDiskType(VirtualHardDiskType type)
        {
            comboBoxDiskType.SelectedItem = comboBoxDiskType.Items.Cast<ComboDiskType>().First(t => t.Type == type);
        }

        private void UpdateVmPath()
        {
            SilentSetVmName(textBoxVmName.Text.Trim());
            if (checkBoxDifferentLocation.Checked)
                SilentSetVmLocation(textBoxVmLocation.Text.Trim().PathRootCombine(_defaultVmPath, true));
        }

        /// <summary>
        /// The folder a new disk goes to: the host's default, or the VM's own folder in the
        /// location the user chose.
        /// </summary>
        private string GetDiskPath()
        {
            return checkBoxDifferentLocation.Checked
                ? "Virtual Hard Disks".PathRootCombine(textBoxVmName.Text.PathRootCombine(textBoxVmLocation.Text, false), false)
                : _defaultVhdPath;
        }

        /// <summary>
        /// Unless the user named the new disk, it takes the VM's name, in the disk folder, under a
        /// name no file of the host has.
        /// </summary>
        private void DiskNameToVmName()
        {
            if (_diskNameCustom) return;
            _initialDiskName = textBoxVmName.Text;
            try
            {
                _diskChangedByUser = false;
                SetNewVhd(_hyperVManager.FindFreeFileName(_cimScope, (_initialDiskName + (_isV2 ? ".vhdx" : ".vhd")).PathRootCombine(GetDiskPath(), false)));
            }
            catch (ArgumentException e)
            {
                MessageBox.Show(e.Message, ProductInfo.GetProductTitle(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                _diskChangedByUser = true;
            }
        }

        private void UpdateDisk()
        {
            if (radioAttachVhd.Checked)
                SetAttachVhd(textBoxAttachVhd.Text.Trim().PathRootCombine(_defaultVhdPath, true));
        }

        private void UpdateIso()
        {
            textBoxIsoPath.Text = textBoxIsoPath.Text.Trim();
            PathCheckIso();
        }

        /// <summary>
        /// Marks a path box that must hold a full path on a drive of the host; a wrong one blocks
        /// moving between pages.
        /// </summary>
        private bool CheckPath(TextBox box, bool check)
        {
            var valid = !check || PathHelpers.IsLocalPath(box.Text.Trim());
            box.BackColor = valid ? SystemColors.Window : Color.MistyRose;
            return valid;
        }

        /// <summary>
        /// Checks every path box in use; navigation is blocked while one is wrong or the network
        /// adapter settings are.
        /// </summary>
        private void UpdateBlocked()
        {
            _pathDiskAttachChecked = CheckPath(textBoxAttachVhd, radioAttachVhd.Checked);
            _pathDiskIsoChecked = CheckPath(textBoxIsoPath, radioCreateVhd.Checked && radioInstallOsFromDriveOrImage.Checked && radioIso.Checked);
            _blocked = !CheckPath(textBoxVmLocation, checkBoxDifferentLocation.Checked) || !_pathDiskAttachChecked || !_pathDiskIsoChecked ||
                       netSettingsControl.Blocked;
        }

        private void PathCheckVm(bool check) => UpdateBlocked();

        private void PathCheckDisk()
        {
            if (_diskChangedByUser && textBoxNewVhd.Focused) _diskNameCustom = true;
            UpdateBlocked();
        }

        private void PathCheckIso() => UpdateBlocked();

        private void CheckInstallationOptions()
        {
            panelInstallMedia.Enabled = radioInstallOsFromDriveOrImage.Checked;
            PathCheckIso();
        }

        private string GetSelectedDvdDrive()
        {
            return comboBoxDrive.SelectedValue as string;
        }

        private string BrowseForVhd(string directory)
        {
            var browser = RemoteFileBrowserFactory.CreateInstance(this, _cimScope, directory);
            var folder = browser.BrowseForFolder();
            return string.IsNullOrEmpty(folder) ? null : textBoxNewVhd.Text.Substring(textBoxNewVhd.Text.LastIndexOf('\\') + 1).PathRootCombine(folder, false);
        }

        private void NetSettingsButtonsControl(object sender, EventArgs e)
        {
            pictureBoxNetworkWarning.Visible = netSettingsControl.Blocked;
            UpdateBlocked();
        }

        private void textBoxVmName_TextChanged(object sender, EventArgs e)
        {
            if (_checkVmName) btnNext.Enabled = btnFinish.Enabled = textBoxVmName.Text.Trim().Length != 0;
        }

        private void textBoxVmLocation_TextChanged(object sender, EventArgs e)
        {
            if (_checkVmLocation) PathCheckVm(true);
        }

        private void pathTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateBlocked();
        }

        private void radioGeneration_CheckedChanged(object sender, EventArgs e)
        {
            _generation = radioGeneration2.Checked ? VirtualSystemSubType.Generation2 : VirtualSystemSubType.Generation1;
            _drivesFilled = false;
        }

        private void btnAdvanced_Click(object sender, EventArgs e)
        {
            using (var form = new DiskAdvancedFeatures(_iopSettings, radioAttachVhd.Checked))
                if (form.ShowDialog(this) == DialogResult.OK) _iopSettings = form.GetIopsSettings();
        }

        private void buttonCreateFromFileTemplate_Click(object sender, EventArgs e)
        {
            using (var form = new CreateVmTemplateForm(_hyperVManager, _host, textBoxVmName.Text, _defaultVmPath, _defaultVhdPath, null))
                if (form.ShowDialog(this) == DialogResult.OK) Close();
        }

        /// <summary>
        /// Commits the page shown, then copies a library disk where one was chosen, creates the
        /// VM as the pages give it and, if asked, saves the settings as a template.
        /// </summary>
        private async void btnFinish_Click(object sender, EventArgs e)
        {
            UpdateControls(WizardPageIndex.Finish);
            if (_blocked || !_operationCompleted || numericUpDownStartupRam.IntValue % 2 != 0) return;
            _operationCompleted = false;
            Enabled = false;
            try
            {
                var name = textBoxVmName.Text.Trim();
                var generation = radioGeneration2.Checked ? VirtualSystemSubType.Generation2 : VirtualSystemSubType.Generation1;
                var memory = new MemorySettings((uint)numericUpDownStartupRam.IntValue, checkBoxDynamicMemory.Checked, numericUpDownMinimumRam.IntValue,
                    numericUpDownMaximumRam.IntValue, (int)_hostMemorySettings.DefaultBuffer, (int)_hostMemorySettings.DefaultWeight);
                if (_isV2) memory.MaxMemoryBlocksPerNumaNode = (ulong)numericUpDownExtMaxMemoryBlocksPerNumaNode.IntValue;
                var settings = new VMSettings((comboBoxVmVersions.SelectedItem as VmConfigurationVersion)?.Version, generation,
                    new ProcessorSettings { NumberOfProccesors = (ulong)numericUpDownProcessor.IntValue }, memory);
                var newVm = new NewVmSettings(name, checkBoxDifferentLocation.Checked ? name.PathRootCombine(textBoxVmLocation.Text, true) : null,
                    settings, radioNetworkInstall.Checked ? new VmBootOrder(new[] { BootOrder.Network, BootOrder.IDE, BootOrder.CD, BootOrder.Floppy }, null, null, false) : null,
                    null, checkBoxCreateClusteredVm.Checked);

                var networkSwitch = (NetworkSwitchId)comboBoxSwitch.SelectedItem;
                newVm.AddSwitch(_hyperVManager.IsNotConnected(networkSwitch) ? null : networkSwitch, netSettingsControl.Settings);

                _prepareFiles.Clear();
                if (radioFromLibrary.Checked)
                    _prepareFiles.Add(Tuple.Create(textBoxLibraryDiskPath.Text, textBoxLibraryNewVhd.Text));
                var diskPath = radioCreateVhd.Checked ? textBoxNewVhd.Text : radioAttachVhd.Checked ? textBoxAttachVhd.Text : radioFromLibrary.Checked ? textBoxLibraryNewVhd.Text : null;
                if (diskPath != null)
                {
                    var type = ((ComboDiskType)comboBoxDiskType.SelectedItem).Type;
                    newVm.AddDisk(new AddDiskSettings
                    {
                        IsCreateNewVhd = radioCreateVhd.Checked,
                        VerifyFileName = true,
                        ControllerType = generation == VirtualSystemSubType.Generation2 ? ControllerType.SCSI : ControllerType.IDE,
                        DiskInfo = new ResourceDiskInfo(diskPath, numericUpDownDiskSize.IntValue,
                            diskPath.EndsWith(".vhdx", StringComparison.OrdinalIgnoreCase) ? VirtualHardDiskFormat.Vhdx : VirtualHardDiskFormat.Vhd, type) { IopsSettings = _iopSettings }
                    });
                }
                if (radioCreateVhd.Checked && radioInstallOsFromDriveOrImage.Checked)
                    newVm.AddDvd(new DvdDriveInfo(radioPhysicalDrive.Checked ? GetSelectedDvdDrive() : textBoxIsoPath.Text));

                foreach (var file in _prepareFiles)
                    await _hyperVManager.TemplateCopyFileAsync(_host, file.Item1, file.Item2, null, null);
                await _hyperVManager.CreateVmAsync(_host, newVm);

                if (checkBoxSaveAsTemplate.Checked)
                    _hyperVManager.AddTemplateToDb(new VmTemplateSettings
                    {
                        TemplateName = textBoxTemplateName.Text, VmName = name, Generation = generation, VmLocation = newVm.VmPath,
                        ProcessorNumber = numericUpDownProcessor.IntValue, StartupMemory = numericUpDownStartupRam.IntValue,
                        UseDynamicMemory = checkBoxDynamicMemory.Checked, SwitchName = networkSwitch.ElementName,
                        CreateClusteredVm = checkBoxCreateClusteredVm.Checked, NetworkInstall = radioNetworkInstall.Checked,
                        DvdPath = radioInstallOsFromDriveOrImage.Checked && radioIso.Checked ? textBoxIsoPath.Text : null,
                        DiskAttach = radioAttachVhd.Checked ? textBoxAttachVhd.Text : null, DiskSize = numericUpDownDiskSize.IntValue
                    });
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(this, string.Format(@"Failed to create the virtual machine: {0}", ex.Message), ProductInfo.GetProductTitle(),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Enabled = true;
                _operationCompleted = true;
            }
        }
    }

    /// <summary>
    /// A VM configuration version offered for a new VM on 2016 hosts; one made with no version
    /// stands for the host's default.
    /// </summary>
    public class VmConfigurationVersion
    {
        public VmConfigurationVersion(string name = "Default", Version version = null)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; }

        public Version Version { get; }

        public override string ToString() => Name;
    }
}
