namespace LorreTro.HyperVManager.Plugin
{
    partial class CreateVm
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                _vsms?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The wizard: the page links on the left, one tab page per WizardPageIndex (its Tag is the
        /// page's name; the tab headers are hidden), the page title and the buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelHead = new System.Windows.Forms.Label { Location = new System.Drawing.Point(180, 10), Size = new System.Drawing.Size(500, 25), Name = "labelHead", Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold) };
            this.linkLabelSource = new System.Windows.Forms.LinkLabel { Location = new System.Drawing.Point(10, 40), Size = new System.Drawing.Size(160, 20), Name = "linkLabelSource", Tag = "Source", Text = "Before You Begin", LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline, LinkColor = System.Drawing.Color.Black };
            this.linkLabelName = new System.Windows.Forms.LinkLabel { Location = new System.Drawing.Point(10, 63), Size = new System.Drawing.Size(160, 20), Name = "linkLabelName", Tag = "Name", Text = "Specify Name and Location", LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline, LinkColor = System.Drawing.Color.Black };
            this.linkLabelGeneration = new System.Windows.Forms.LinkLabel { Location = new System.Drawing.Point(10, 86), Size = new System.Drawing.Size(160, 20), Name = "linkLabelGeneration", Tag = "Generation", Text = "Specify Generation", LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline, LinkColor = System.Drawing.Color.Black };
            this.linkLabelProcessor = new System.Windows.Forms.LinkLabel { Location = new System.Drawing.Point(10, 109), Size = new System.Drawing.Size(160, 20), Name = "linkLabelProcessor", Tag = "Processor", Text = "Assign Processors", LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline, LinkColor = System.Drawing.Color.Black };
            this.linkLabelMemory = new System.Windows.Forms.LinkLabel { Location = new System.Drawing.Point(10, 132), Size = new System.Drawing.Size(160, 20), Name = "linkLabelMemory", Tag = "Memory", Text = "Assign Memory", LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline, LinkColor = System.Drawing.Color.Black };
            this.linkLabelNetworking = new System.Windows.Forms.LinkLabel { Location = new System.Drawing.Point(10, 155), Size = new System.Drawing.Size(160, 20), Name = "linkLabelNetworking", Tag = "Networking", Text = "Configure Networking", LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline, LinkColor = System.Drawing.Color.Black };
            this.linkLabelDisk = new System.Windows.Forms.LinkLabel { Location = new System.Drawing.Point(10, 178), Size = new System.Drawing.Size(160, 20), Name = "linkLabelDisk", Tag = "Disk", Text = "Connect Virtual Hard Disk", LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline, LinkColor = System.Drawing.Color.Black };
            this.linkLabelInstallOptions = new System.Windows.Forms.LinkLabel { Location = new System.Drawing.Point(10, 201), Size = new System.Drawing.Size(160, 20), Name = "linkLabelInstallOptions", Tag = "InstallOptions", Text = "Installation Options", LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline, LinkColor = System.Drawing.Color.Black };
            this.linkLabelSummary = new System.Windows.Forms.LinkLabel { Location = new System.Drawing.Point(10, 224), Size = new System.Drawing.Size(160, 20), Name = "linkLabelSummary", Tag = "Summary", Text = "Summary", LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline, LinkColor = System.Drawing.Color.Black };
            this.wizardPages = new System.Windows.Forms.TabControl { Location = new System.Drawing.Point(180, 40), Size = new System.Drawing.Size(500, 360), Name = "wizardPages", Appearance = System.Windows.Forms.TabAppearance.FlatButtons, ItemSize = new System.Drawing.Size(0, 1), SizeMode = System.Windows.Forms.TabSizeMode.Fixed };
            this.tabPageSource = new System.Windows.Forms.TabPage { Name = "tabPageSource", Tag = "Source", AutoScroll = true };
            this.tabPageName = new System.Windows.Forms.TabPage { Name = "tabPageName", Tag = "Name", AutoScroll = true };
            this.tabPageGeneration = new System.Windows.Forms.TabPage { Name = "tabPageGeneration", Tag = "Generation", AutoScroll = true };
            this.tabPageProcessor = new System.Windows.Forms.TabPage { Name = "tabPageProcessor", Tag = "Processor", AutoScroll = true };
            this.tabPageMemory = new System.Windows.Forms.TabPage { Name = "tabPageMemory", Tag = "Memory", AutoScroll = true };
            this.tabPageNetworking = new System.Windows.Forms.TabPage { Name = "tabPageNetworking", Tag = "Networking", AutoScroll = true };
            this.tabPageDisk = new System.Windows.Forms.TabPage { Name = "tabPageDisk", Tag = "Disk", AutoScroll = true };
            this.tabPageInstallOptions = new System.Windows.Forms.TabPage { Name = "tabPageInstallOptions", Tag = "InstallOptions", AutoScroll = true };
            this.tabPageSummary = new System.Windows.Forms.TabPage { Name = "tabPageSummary", Tag = "Summary", AutoScroll = true };
            this.tabPageTemplateDisks = new System.Windows.Forms.TabPage { Name = "tabPageTemplateDisks", Tag = "TemplateDisks", AutoScroll = true };
            this.tabPageTemplateNetworks = new System.Windows.Forms.TabPage { Name = "tabPageTemplateNetworks", Tag = "TemplateNetworks", AutoScroll = true };
            this.labelTemplates = new System.Windows.Forms.Label { Location = new System.Drawing.Point(10, 10), Size = new System.Drawing.Size(120, 20), Name = "labelTemplates", Text = "Template:" };
            this.comboBoxTemplates = new System.Windows.Forms.ComboBox { Location = new System.Drawing.Point(140, 8), Size = new System.Drawing.Size(300, 21), Name = "comboBoxTemplates", DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList };
            this.buttonCreateFromFileTemplate = new System.Windows.Forms.Button { Location = new System.Drawing.Point(10, 45), Size = new System.Drawing.Size(250, 25), Name = "buttonCreateFromFileTemplate", Text = "Create from a file template..." };
            this.labelName = new System.Windows.Forms.Label { Location = new System.Drawing.Point(10, 10), Size = new System.Drawing.Size(120, 20), Name = "labelName", Text = "Name:" };
            this.textBoxVmName = new System.Windows.Forms.TextBox { Location = new System.Drawing.Point(140, 8), Size = new System.Drawing.Size(340, 20), Name = "textBoxVmName" };
            this.checkBoxDifferentLocation = new System.Windows.Forms.CheckBox { Location = new System.Drawing.Point(10, 40), Size = new System.Drawing.Size(470, 20), Name = "checkBoxDifferentLocation", Text = "Store the virtual machine in a different location" };
            this.labelLocation = new System.Windows.Forms.Label { Location = new System.Drawing.Point(10, 68), Size = new System.Drawing.Size(120, 20), Name = "labelLocation", Text = "Location:", Enabled = false };
            this.textBoxVmLocation = new System.Windows.Forms.TextBox { Location = new System.Drawing.Point(140, 66), Size = new System.Drawing.Size(260, 20), Name = "textBoxVmLocation", Enabled = false };
            this.btnBrowseVm = new System.Windows.Forms.Button { Location = new System.Drawing.Point(405, 64), Size = new System.Drawing.Size(75, 23), Name = "btnBrowseVm", Text = "Browse...", Enabled = false };
            this.checkBoxCreateClusteredVm = new System.Windows.Forms.CheckBox { Location = new System.Drawing.Point(10, 100), Size = new System.Drawing.Size(470, 20), Name = "checkBoxCreateClusteredVm", Text = "Create a clustered (highly available) virtual machine", Visible = false };
            this.radioGeneration1 = new System.Windows.Forms.RadioButton { Location = new System.Drawing.Point(10, 10), Size = new System.Drawing.Size(200, 20), Name = "radioGeneration1", Text = "Generation 1", Checked = true };
            this.radioGeneration2 = new System.Windows.Forms.RadioButton { Location = new System.Drawing.Point(10, 40), Size = new System.Drawing.Size(20, 20), Name = "radioGeneration2" };
            this.labelGeneration2 = new System.Windows.Forms.Label { Location = new System.Drawing.Point(32, 42), Size = new System.Drawing.Size(200, 20), Name = "labelGeneration2", Text = "Generation 2" };
            this.pictureBoxWarning = new System.Windows.Forms.PictureBox { Location = new System.Drawing.Point(10, 72), Size = new System.Drawing.Size(16, 16), Name = "pictureBoxWarning", SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage };
            this.labelGeneration2Warning = new System.Windows.Forms.Label { Location = new System.Drawing.Point(32, 72), Size = new System.Drawing.Size(450, 30), Name = "labelGeneration2Warning", Text = "Once a virtual machine has been created, you cannot change its generation." };
            this.labelVmVersion = new System.Windows.Forms.Label { Location = new System.Drawing.Point(10, 112), Size = new System.Drawing.Size(120, 20), Name = "labelVmVersion", Text = "Version:", Visible = false };
            this.comboBoxVmVersions = new System.Windows.Forms.ComboBox { Location = new System.Drawing.Point(140, 110), Size = new System.Drawing.Size(200, 21), Name = "comboBoxVmVersions", DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList, Visible = false };
            this.labelProcessor = new System.Windows.Forms.Label { Location = new System.Drawing.Point(10, 10), Size = new System.Drawing.Size(120, 20), Name = "labelProcessor", Text = "Processors:" };
            this.numericUpDownProcessor = new LorreTro.UI.NumericUpDownExt { Location = new System.Drawing.Point(140, 8), Size = new System.Drawing.Size(80, 20), Name = "numericUpDownProcessor", Minimum = 1, Maximum = 1, Value = 1 };
            this.labelAmountMemory = new System.Windows.Forms.Label { Location = new System.Drawing.Point(10, 5), Size = new System.Drawing.Size(470, 45), Name = "labelAmountMemory" };
            this.labelStartupRam = new System.Windows.Forms.Label { Location = new System.Drawing.Point(10, 57), Size = new System.Drawing.Size(120, 20), Name = "labelStartupRam", Text = "Startup memory (MB):" };
            this.numericUpDownStartupRam = new LorreTro.UI.NumericUpDownExt { Location = new System.Drawing.Point(140, 55), Size = new System.Drawing.Size(90, 20), Name = "numericUpDownStartupRam", Maximum = 12582912, Increment = 2 };
            this.checkBoxDynamicMemory = new System.Windows.Forms.CheckBox { Location = new System.Drawing.Point(10, 85), Size = new System.Drawing.Size(300, 20), Name = "checkBoxDynamicMemory", Text = "Use Dynamic Memory for this virtual machine" };
            this.labelMinimumRam = new System.Windows.Forms.Label { Location = new System.Drawing.Point(10, 113), Size = new System.Drawing.Size(120, 20), Name = "labelMinimumRam", Text = "Minimum (MB):" };
            this.numericUpDownMinimumRam = new LorreTro.UI.NumericUpDownExt { Location = new System.Drawing.Point(140, 111), Size = new System.Drawing.Size(90, 20), Name = "numericUpDownMinimumRam", Maximum = 12582912, Increment = 2 };
            this.labelMaximumRam = new System.Windows.Forms.Label { Location = new System.Drawing.Point(240, 113), Size = new System.Drawing.Size(100, 20), Name = "labelMaximumRam", Text = "Maximum (MB):" };
            this.numericUpDownMaximumRam = new LorreTro.UI.NumericUpDownExt { Location = new System.Drawing.Point(350, 111), Size = new System.Drawing.Size(90, 20), Name = "numericUpDownMaximumRam", Maximum = 12582912, Increment = 2 };
            this.groupBoxNumaTopology = new System.Windows.Forms.GroupBox { Location = new System.Drawing.Point(10, 145), Size = new System.Drawing.Size(470, 55), Name = "groupBoxNumaTopology", Text = "NUMA topology" };
            this.labelMaxMemoryBlocksPerNumeNode = new System.Windows.Forms.Label { Location = new System.Drawing.Point(10, 22), Size = new System.Drawing.Size(220, 20), Name = "labelMaxMemoryBlocksPerNumeNode", Text = "Maximum memory per NUMA node (MB):" };
            this.numericUpDownExtMaxMemoryBlocksPerNumaNode = new LorreTro.UI.NumericUpDownExt { Location = new System.Drawing.Point(240, 20), Size = new System.Drawing.Size(90, 20), Name = "numericUpDownExtMaxMemoryBlocksPerNumaNode", Maximum = 12582912 };
            this.labelSwitch = new System.Windows.Forms.Label { Location = new System.Drawing.Point(10, 10), Size = new System.Drawing.Size(120, 20), Name = "labelSwitch", Text = "Connection:" };
            this.comboBoxSwitch = new System.Windows.Forms.ComboBox { Location = new System.Drawing.Point(140, 8), Size = new System.Drawing.Size(300, 21), Name = "comboBoxSwitch", DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList };
            this.pictureBoxNetworkWarning = new System.Windows.Forms.PictureBox { Location = new System.Drawing.Point(450, 10), Size = new System.Drawing.Size(16, 16), Name = "pictureBoxNetworkWarning", SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage, Visible = false };
            this.netSettingsControl = new LorreTro.HyperVManager.Plugin.NetworkAdapterSettingsControl { Location = new System.Drawing.Point(10, 38), Size = new System.Drawing.Size(470, 300), Name = "netSettingsControl" };
            this.radioCreateVhd = new System.Windows.Forms.RadioButton { Location = new System.Drawing.Point(10, 8), Size = new System.Drawing.Size(20, 20), Name = "radioCreateVhd", Checked = true };
            this.labelCreateDisk = new System.Windows.Forms.Label { Location = new System.Drawing.Point(32, 10), Size = new System.Drawing.Size(440, 20), Name = "labelCreateDisk", Text = "Create a virtual hard disk" };
            this.labelCreateDiskPath = new System.Windows.Forms.Label { Location = new System.Drawing.Point(32, 35), Size = new System.Drawing.Size(80, 20), Name = "labelCreateDiskPath", Text = "Location:" };
            this.textBoxNewVhd = new System.Windows.Forms.TextBox { Location = new System.Drawing.Point(115, 33), Size = new System.Drawing.Size(280, 20), Name = "textBoxNewVhd" };
            this.btnBrowseNewVhd = new System.Windows.Forms.Button { Location = new System.Drawing.Point(400, 31), Size = new System.Drawing.Size(75, 23), Name = "btnBrowseNewVhd", Text = "Browse..." };
            this.labelCreateDiskSize = new System.Windows.Forms.Label { Location = new System.Drawing.Point(32, 60), Size = new System.Drawing.Size(80, 20), Name = "labelCreateDiskSize", Text = "Size (GB):" };
            this.numericUpDownDiskSize = new LorreTro.UI.NumericUpDownExt { Location = new System.Drawing.Point(115, 58), Size = new System.Drawing.Size(80, 20), Name = "numericUpDownDiskSize", Minimum = 1, Maximum = 65536, Value = 127 };
            this.labelMaximumDiskSize = new System.Windows.Forms.Label { Location = new System.Drawing.Point(200, 60), Size = new System.Drawing.Size(270, 20), Name = "labelMaximumDiskSize" };
            this.labelDiskType = new System.Windows.Forms.Label { Location = new System.Drawing.Point(32, 85), Size = new System.Drawing.Size(80, 20), Name = "labelDiskType", Text = "Type:" };
            this.comboBoxDiskType = new System.Windows.Forms.ComboBox { Location = new System.Drawing.Point(115, 83), Size = new System.Drawing.Size(200, 21), Name = "comboBoxDiskType", DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList, DisplayMember = "Name" };
            this.radioAttachVhd = new System.Windows.Forms.RadioButton { Location = new System.Drawing.Point(10, 115), Size = new System.Drawing.Size(20, 20), Name = "radioAttachVhd" };
            this.labelAttachExistingVhd = new System.Windows.Forms.Label { Location = new System.Drawing.Point(32, 117), Size = new System.Drawing.Size(440, 20), Name = "labelAttachExistingVhd" };
            this.labelExistingDiskPath = new System.Windows.Forms.Label { Location = new System.Drawing.Point(32, 142), Size = new System.Drawing.Size(80, 20), Name = "labelExistingDiskPath", Text = "Location:", Enabled = false };
            this.textBoxAttachVhd = new System.Windows.Forms.TextBox { Location = new System.Drawing.Point(115, 140), Size = new System.Drawing.Size(280, 20), Name = "textBoxAttachVhd", Enabled = false };
            this.btnBrowseAttach = new System.Windows.Forms.Button { Location = new System.Drawing.Point(400, 138), Size = new System.Drawing.Size(75, 23), Name = "btnBrowseAttach", Text = "Browse...", Enabled = false };
            this.radioFromLibrary = new System.Windows.Forms.RadioButton { Location = new System.Drawing.Point(10, 172), Size = new System.Drawing.Size(440, 20), Name = "radioFromLibrary", Text = "Copy a virtual hard disk from the library:" };
            this.textBoxLibraryDiskPath = new System.Windows.Forms.TextBox { Location = new System.Drawing.Point(32, 197), Size = new System.Drawing.Size(215, 20), Name = "textBoxLibraryDiskPath" };
            this.textBoxLibraryNewVhd = new System.Windows.Forms.TextBox { Location = new System.Drawing.Point(255, 197), Size = new System.Drawing.Size(220, 20), Name = "textBoxLibraryNewVhd" };
            this.radioAttachLater = new System.Windows.Forms.RadioButton { Location = new System.Drawing.Point(10, 227), Size = new System.Drawing.Size(440, 20), Name = "radioAttachLater", Text = "Attach a virtual hard disk later" };
            this.btnAdvanced = new System.Windows.Forms.Button { Location = new System.Drawing.Point(10, 257), Size = new System.Drawing.Size(100, 23), Name = "btnAdvanced", Text = "Advanced..." };
            this.radioOsLater = new System.Windows.Forms.RadioButton { Location = new System.Drawing.Point(10, 8), Size = new System.Drawing.Size(440, 20), Name = "radioOsLater", Text = "Install an operating system later", Checked = true };
            this.radioInstallOsFromDriveOrImage = new System.Windows.Forms.RadioButton { Location = new System.Drawing.Point(10, 35), Size = new System.Drawing.Size(440, 20), Name = "radioInstallOsFromDriveOrImage", Text = "Install an operating system from a bootable CD/DVD-ROM" };
            this.panelInstallMedia = new System.Windows.Forms.Panel { Location = new System.Drawing.Point(30, 60), Size = new System.Drawing.Size(450, 60), Name = "panelInstallMedia", Enabled = false };
            this.radioPhysicalDrive = new System.Windows.Forms.RadioButton { Location = new System.Drawing.Point(0, 3), Size = new System.Drawing.Size(130, 20), Name = "radioPhysicalDrive", Text = "Physical CD/DVD drive:" };
            this.comboBoxDrive = new System.Windows.Forms.ComboBox { Location = new System.Drawing.Point(135, 2), Size = new System.Drawing.Size(150, 21), Name = "comboBoxDrive", DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList };
            this.radioIso = new System.Windows.Forms.RadioButton { Location = new System.Drawing.Point(0, 32), Size = new System.Drawing.Size(130, 20), Name = "radioIso", Text = "Image file (.iso):", Checked = true };
            this.textBoxIsoPath = new System.Windows.Forms.TextBox { Location = new System.Drawing.Point(135, 31), Size = new System.Drawing.Size(230, 20), Name = "textBoxIsoPath" };
            this.btnBrowseIso = new System.Windows.Forms.Button { Location = new System.Drawing.Point(370, 29), Size = new System.Drawing.Size(75, 23), Name = "btnBrowseIso", Text = "Browse..." };
            this.radioNetworkInstall = new System.Windows.Forms.RadioButton { Location = new System.Drawing.Point(10, 128), Size = new System.Drawing.Size(440, 20), Name = "radioNetworkInstall", Text = "Install an operating system from a network-based installation server" };
            this.listViewSummary = new System.Windows.Forms.ListView { Location = new System.Drawing.Point(10, 8), Size = new System.Drawing.Size(470, 250), Name = "listViewSummary", View = System.Windows.Forms.View.Details, FullRowSelect = true, HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None };
            this.checkBoxSaveAsTemplate = new System.Windows.Forms.CheckBox { Location = new System.Drawing.Point(10, 268), Size = new System.Drawing.Size(300, 20), Name = "checkBoxSaveAsTemplate", Text = "Save the settings as a template" };
            this.labelTemplateName = new System.Windows.Forms.Label { Location = new System.Drawing.Point(10, 296), Size = new System.Drawing.Size(120, 20), Name = "labelTemplateName", Text = "Template name:" };
            this.textBoxTemplateName = new System.Windows.Forms.TextBox { Location = new System.Drawing.Point(140, 294), Size = new System.Drawing.Size(340, 20), Name = "textBoxTemplateName" };
            this.btnPrevious = new System.Windows.Forms.Button { Location = new System.Drawing.Point(345, 415), Size = new System.Drawing.Size(80, 25), Name = "btnPrevious", Text = "< Previous" };
            this.btnNext = new System.Windows.Forms.Button { Location = new System.Drawing.Point(430, 415), Size = new System.Drawing.Size(80, 25), Name = "btnNext", Text = "Next >" };
            this.btnFinish = new System.Windows.Forms.Button { Location = new System.Drawing.Point(515, 415), Size = new System.Drawing.Size(80, 25), Name = "btnFinish", Text = "Finish" };
            this.btnCancel = new System.Windows.Forms.Button { Location = new System.Drawing.Point(600, 415), Size = new System.Drawing.Size(80, 25), Name = "btnCancel", Text = "Cancel", DialogResult = System.Windows.Forms.DialogResult.Cancel };
            this.toolTipNewVhd = new System.Windows.Forms.ToolTip(this.components);
            this.toolTipAttachVhd = new System.Windows.Forms.ToolTip(this.components);
            this.listViewSummary.Columns.Add("Setting", 120);
            this.listViewSummary.Columns.Add("Value", 330);
            this.wizardPages.SuspendLayout();
            this.SuspendLayout();
            this.tabPageSource.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelTemplates, this.comboBoxTemplates, this.buttonCreateFromFileTemplate });
            this.tabPageName.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelName, this.textBoxVmName, this.checkBoxDifferentLocation, this.labelLocation, this.textBoxVmLocation, this.btnBrowseVm, this.checkBoxCreateClusteredVm });
            this.tabPageGeneration.Controls.AddRange(new System.Windows.Forms.Control[] { this.radioGeneration1, this.radioGeneration2, this.labelGeneration2, this.pictureBoxWarning, this.labelGeneration2Warning, this.labelVmVersion, this.comboBoxVmVersions });
            this.tabPageProcessor.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelProcessor, this.numericUpDownProcessor });
            this.tabPageMemory.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelAmountMemory, this.labelStartupRam, this.numericUpDownStartupRam, this.checkBoxDynamicMemory, this.labelMinimumRam, this.numericUpDownMinimumRam, this.labelMaximumRam, this.numericUpDownMaximumRam, this.groupBoxNumaTopology });
            this.groupBoxNumaTopology.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelMaxMemoryBlocksPerNumeNode, this.numericUpDownExtMaxMemoryBlocksPerNumaNode });
            this.tabPageNetworking.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelSwitch, this.comboBoxSwitch, this.pictureBoxNetworkWarning, this.netSettingsControl });
            this.tabPageDisk.Controls.AddRange(new System.Windows.Forms.Control[] { this.radioCreateVhd, this.labelCreateDisk, this.labelCreateDiskPath, this.textBoxNewVhd, this.btnBrowseNewVhd, this.labelCreateDiskSize, this.numericUpDownDiskSize, this.labelMaximumDiskSize, this.labelDiskType, this.comboBoxDiskType, this.radioAttachVhd, this.labelAttachExistingVhd, this.labelExistingDiskPath, this.textBoxAttachVhd, this.btnBrowseAttach, this.radioFromLibrary, this.textBoxLibraryDiskPath, this.textBoxLibraryNewVhd, this.radioAttachLater, this.btnAdvanced });
            this.tabPageInstallOptions.Controls.AddRange(new System.Windows.Forms.Control[] { this.radioOsLater, this.radioInstallOsFromDriveOrImage, this.panelInstallMedia, this.radioNetworkInstall });
            this.panelInstallMedia.Controls.AddRange(new System.Windows.Forms.Control[] { this.radioPhysicalDrive, this.comboBoxDrive, this.radioIso, this.textBoxIsoPath, this.btnBrowseIso });
            this.tabPageSummary.Controls.AddRange(new System.Windows.Forms.Control[] { this.listViewSummary, this.checkBoxSaveAsTemplate, this.labelTemplateName, this.textBoxTemplateName });
            this.wizardPages.Controls.AddRange(new System.Windows.Forms.Control[] { this.tabPageSource, this.tabPageName, this.tabPageGeneration, this.tabPageProcessor, this.tabPageMemory, this.tabPageNetworking, this.tabPageDisk, this.tabPageInstallOptions, this.tabPageSummary, this.tabPageTemplateDisks, this.tabPageTemplateNetworks });
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            this.btnBrowseVm.Click += new System.EventHandler(this.btnBrowseVm_Click);
            this.btnBrowseNewVhd.Click += new System.EventHandler(this.btnBrowseNewVhd_Click);
            this.btnBrowseAttach.Click += new System.EventHandler(this.btnBrowseAttach_Click);
            this.btnBrowseIso.Click += new System.EventHandler(this.btnBrowseIso_Click);
            this.btnAdvanced.Click += new System.EventHandler(this.btnAdvanced_Click);
            this.buttonCreateFromFileTemplate.Click += new System.EventHandler(this.buttonCreateFromFileTemplate_Click);
            this.checkBoxDifferentLocation.CheckedChanged += new System.EventHandler(this.checkBoxDifferentLocation_CheckedChanged);
            this.radioGeneration2.CheckedChanged += new System.EventHandler(this.radioGeneration_CheckedChanged);
            this.radioCreateVhd.CheckedChanged += new System.EventHandler(this.radioVhd_CheckedChanged);
            this.radioAttachVhd.CheckedChanged += new System.EventHandler(this.radioVhd_CheckedChanged);
            this.radioFromLibrary.CheckedChanged += new System.EventHandler(this.radioVhd_CheckedChanged);
            this.radioAttachLater.CheckedChanged += new System.EventHandler(this.radioVhd_CheckedChanged);
            this.radioInstallOsFromDriveOrImage.CheckedChanged += new System.EventHandler(this.radioInstallOsFromDriveOrImage_CheckedChanged);
            this.radioPhysicalDrive.CheckedChanged += new System.EventHandler(this.radioInstallOsFromDriveOrImage_CheckedChanged);
            this.textBoxNewVhd.TextChanged += new System.EventHandler(this.textBoxNewVhd_TextChanged);
            this.textBoxVmName.TextChanged += new System.EventHandler(this.textBoxVmName_TextChanged);
            this.textBoxVmLocation.TextChanged += new System.EventHandler(this.textBoxVmLocation_TextChanged);
            this.textBoxAttachVhd.TextChanged += new System.EventHandler(this.pathTextBox_TextChanged);
            this.textBoxIsoPath.TextChanged += new System.EventHandler(this.pathTextBox_TextChanged);
            this.linkLabelSource.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            this.linkLabelName.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            this.linkLabelGeneration.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            this.linkLabelProcessor.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            this.linkLabelMemory.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            this.linkLabelNetworking.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            this.linkLabelDisk.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            this.linkLabelInstallOptions.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            this.linkLabelSummary.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // CreateVm
            // 
            this.AcceptButton = this.btnNext;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(690, 450);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelHead, this.linkLabelSource, this.linkLabelName, this.linkLabelGeneration, this.linkLabelProcessor, this.linkLabelMemory, this.linkLabelNetworking, this.linkLabelDisk, this.linkLabelInstallOptions, this.linkLabelSummary, this.wizardPages, this.btnPrevious, this.btnNext, this.btnFinish, this.btnCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateVm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New Virtual Machine Wizard";
            this.wizardPages.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label labelHead;
        private System.Windows.Forms.LinkLabel linkLabelSource;
        private System.Windows.Forms.LinkLabel linkLabelName;
        private System.Windows.Forms.LinkLabel linkLabelGeneration;
        private System.Windows.Forms.LinkLabel linkLabelProcessor;
        private System.Windows.Forms.LinkLabel linkLabelMemory;
        private System.Windows.Forms.LinkLabel linkLabelNetworking;
        private System.Windows.Forms.LinkLabel linkLabelDisk;
        private System.Windows.Forms.LinkLabel linkLabelInstallOptions;
        private System.Windows.Forms.LinkLabel linkLabelSummary;
        private System.Windows.Forms.TabControl wizardPages;
        private System.Windows.Forms.TabPage tabPageSource;
        private System.Windows.Forms.TabPage tabPageName;
        private System.Windows.Forms.TabPage tabPageGeneration;
        private System.Windows.Forms.TabPage tabPageProcessor;
        private System.Windows.Forms.TabPage tabPageMemory;
        private System.Windows.Forms.TabPage tabPageNetworking;
        private System.Windows.Forms.TabPage tabPageDisk;
        private System.Windows.Forms.TabPage tabPageInstallOptions;
        private System.Windows.Forms.TabPage tabPageSummary;
        private System.Windows.Forms.TabPage tabPageTemplateDisks;
        private System.Windows.Forms.TabPage tabPageTemplateNetworks;
        private System.Windows.Forms.Label labelTemplates;
        private System.Windows.Forms.ComboBox comboBoxTemplates;
        private System.Windows.Forms.Button buttonCreateFromFileTemplate;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.TextBox textBoxVmName;
        private System.Windows.Forms.CheckBox checkBoxDifferentLocation;
        private System.Windows.Forms.Label labelLocation;
        private System.Windows.Forms.TextBox textBoxVmLocation;
        private System.Windows.Forms.Button btnBrowseVm;
        private System.Windows.Forms.CheckBox checkBoxCreateClusteredVm;
        private System.Windows.Forms.RadioButton radioGeneration1;
        private System.Windows.Forms.RadioButton radioGeneration2;
        private System.Windows.Forms.Label labelGeneration2;
        private System.Windows.Forms.PictureBox pictureBoxWarning;
        private System.Windows.Forms.Label labelGeneration2Warning;
        private System.Windows.Forms.Label labelVmVersion;
        private System.Windows.Forms.ComboBox comboBoxVmVersions;
        private System.Windows.Forms.Label labelProcessor;
        private LorreTro.UI.NumericUpDownExt numericUpDownProcessor;
        private System.Windows.Forms.Label labelAmountMemory;
        private System.Windows.Forms.Label labelStartupRam;
        private LorreTro.UI.NumericUpDownExt numericUpDownStartupRam;
        private System.Windows.Forms.CheckBox checkBoxDynamicMemory;
        private System.Windows.Forms.Label labelMinimumRam;
        private LorreTro.UI.NumericUpDownExt numericUpDownMinimumRam;
        private System.Windows.Forms.Label labelMaximumRam;
        private LorreTro.UI.NumericUpDownExt numericUpDownMaximumRam;
        private System.Windows.Forms.GroupBox groupBoxNumaTopology;
        private System.Windows.Forms.Label labelMaxMemoryBlocksPerNumeNode;
        private LorreTro.UI.NumericUpDownExt numericUpDownExtMaxMemoryBlocksPerNumaNode;
        private System.Windows.Forms.Label labelSwitch;
        private System.Windows.Forms.ComboBox comboBoxSwitch;
        private System.Windows.Forms.PictureBox pictureBoxNetworkWarning;
        private LorreTro.HyperVManager.Plugin.NetworkAdapterSettingsControl netSettingsControl;
        private System.Windows.Forms.RadioButton radioCreateVhd;
        private System.Windows.Forms.Label labelCreateDisk;
        private System.Windows.Forms.Label labelCreateDiskPath;
        private System.Windows.Forms.TextBox textBoxNewVhd;
        private System.Windows.Forms.Button btnBrowseNewVhd;
        private System.Windows.Forms.Label labelCreateDiskSize;
        private LorreTro.UI.NumericUpDownExt numericUpDownDiskSize;
        private System.Windows.Forms.Label labelMaximumDiskSize;
        private System.Windows.Forms.Label labelDiskType;
        private System.Windows.Forms.ComboBox comboBoxDiskType;
        private System.Windows.Forms.RadioButton radioAttachVhd;
        private System.Windows.Forms.Label labelAttachExistingVhd;
        private System.Windows.Forms.Label labelExistingDiskPath;
        private System.Windows.Forms.TextBox textBoxAttachVhd;
        private System.Windows.Forms.Button btnBrowseAttach;
        private System.Windows.Forms.RadioButton radioFromLibrary;
        private System.Windows.Forms.TextBox textBoxLibraryDiskPath;
        private System.Windows.Forms.TextBox textBoxLibraryNewVhd;
        private System.Windows.Forms.RadioButton radioAttachLater;
        private System.Windows.Forms.Button btnAdvanced;
        private System.Windows.Forms.RadioButton radioOsLater;
        private System.Windows.Forms.RadioButton radioInstallOsFromDriveOrImage;
        private System.Windows.Forms.Panel panelInstallMedia;
        private System.Windows.Forms.RadioButton radioPhysicalDrive;
        private System.Windows.Forms.ComboBox comboBoxDrive;
        private System.Windows.Forms.RadioButton radioIso;
        private System.Windows.Forms.TextBox textBoxIsoPath;
        private System.Windows.Forms.Button btnBrowseIso;
        private System.Windows.Forms.RadioButton radioNetworkInstall;
        private System.Windows.Forms.ListView listViewSummary;
        private System.Windows.Forms.CheckBox checkBoxSaveAsTemplate;
        private System.Windows.Forms.Label labelTemplateName;
        private System.Windows.Forms.TextBox textBoxTemplateName;
        private System.Windows.Forms.Button btnPrevious;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ToolTip toolTipNewVhd;
        private System.Windows.Forms.ToolTip toolTipAttachVhd;
    }
}
