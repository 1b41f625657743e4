namespace LorreTro.HyperVManager.Plugin
{
    partial class NetworkAdapterSettingsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControlSettings = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.groupBoxVlan = new System.Windows.Forms.GroupBox();
            this.textBoxVlan = new System.Windows.Forms.TextBox();
            this.label56 = new System.Windows.Forms.Label();
            this.checkBoxMacSpoofing = new System.Windows.Forms.CheckBox();
            this.checkBoxVlan = new System.Windows.Forms.CheckBox();
            this.groupBoxMac = new System.Windows.Forms.GroupBox();
            this.label55 = new System.Windows.Forms.Label();
            this.label54 = new System.Windows.Forms.Label();
            this.label53 = new System.Windows.Forms.Label();
            this.label52 = new System.Windows.Forms.Label();
            this.label51 = new System.Windows.Forms.Label();
            this.textBoxMac6 = new System.Windows.Forms.TextBox();
            this.textBoxMac5 = new System.Windows.Forms.TextBox();
            this.textBoxMac4 = new System.Windows.Forms.TextBox();
            this.textBoxMac3 = new System.Windows.Forms.TextBox();
            this.textBoxMac2 = new System.Windows.Forms.TextBox();
            this.textBoxMac1 = new System.Windows.Forms.TextBox();
            this.radioMacStatic = new System.Windows.Forms.RadioButton();
            this.radioMacDynamic = new System.Windows.Forms.RadioButton();
            this.tabPageAdvanced = new System.Windows.Forms.TabPage();
            this.groupBoxBandwidth = new System.Windows.Forms.GroupBox();
            this.numericUpDownBandwidthMax = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownBandwidthMin = new System.Windows.Forms.NumericUpDown();
            this.label88 = new System.Windows.Forms.Label();
            this.label87 = new System.Windows.Forms.Label();
            this.label86 = new System.Windows.Forms.Label();
            this.label85 = new System.Windows.Forms.Label();
            this.label84 = new System.Windows.Forms.Label();
            this.checkBoxClusterMonitored = new System.Windows.Forms.CheckBox();
            this.groupBoxHardwareAcceleration = new System.Windows.Forms.GroupBox();
            this.label83 = new System.Windows.Forms.Label();
            this.label82 = new System.Windows.Forms.Label();
            this.label81 = new System.Windows.Forms.Label();
            this.numericUpDownExtTaskOffloading = new LorreTro.UI.NumericUpDownExt();
            this.checkBoxSrIov = new System.Windows.Forms.CheckBox();
            this.checkBoxVmq = new System.Windows.Forms.CheckBox();
            this.label79 = new System.Windows.Forms.Label();
            this.comboBoxMirroring = new System.Windows.Forms.ComboBox();
            this.checkBoxRouterGuard = new System.Windows.Forms.CheckBox();
            this.checkBoxNicTeaming = new System.Windows.Forms.CheckBox();
            this.checkBoxDhcpGuard = new System.Windows.Forms.CheckBox();
            this.tabControlSettings.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.groupBoxVlan.SuspendLayout();
            this.groupBoxMac.SuspendLayout();
            this.tabPageAdvanced.SuspendLayout();
            this.groupBoxBandwidth.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownBandwidthMax)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownBandwidthMin)).BeginInit();
            this.groupBoxHardwareAcceleration.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExtTaskOffloading)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControlSettings
            // 
            this.tabControlSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControlSettings.Controls.Add(this.tabPageGeneral);
            this.tabControlSettings.Controls.Add(this.tabPageAdvanced);
            this.tabControlSettings.Location = new System.Drawing.Point(3, 3);
            this.tabControlSettings.Name = "tabControlSettings";
            this.tabControlSettings.SelectedIndex = 0;
            this.tabControlSettings.Size = new System.Drawing.Size(387, 313);
            this.tabControlSettings.TabIndex = 30;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.groupBoxVlan);
            this.tabPageGeneral.Controls.Add(this.checkBoxMacSpoofing);
            this.tabPageGeneral.Controls.Add(this.checkBoxVlan);
            this.tabPageGeneral.Controls.Add(this.groupBoxMac);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(379, 287);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // groupBoxVlan
            // 
            this.groupBoxVlan.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxVlan.Controls.Add(this.textBoxVlan);
            this.groupBoxVlan.Controls.Add(this.label56);
            this.groupBoxVlan.Location = new System.Drawing.Point(6, 158);
            this.groupBoxVlan.Name = "groupBoxVlan";
            this.groupBoxVlan.Size = new System.Drawing.Size(363, 100);
            this.groupBoxVlan.TabIndex = 16;
            this.groupBoxVlan.TabStop = false;
            this.groupBoxVlan.Text = "VLAN ID";
            // 
            // textBoxVlan
            // 
            this.textBoxVlan.Location = new System.Drawing.Point(25, 59);
            this.textBoxVlan.MaxLength = 4;
            this.textBoxVlan.Name = "textBoxVlan";
            this.textBoxVlan.ShortcutsEnabled = false;
            this.textBoxVlan.Size = new System.Drawing.Size(63, 20);
            this.textBoxVlan.TabIndex = 12;
            this.textBoxVlan.TextChanged += new System.EventHandler(this.textBoxVlan_TextChanged);
            this.textBoxVlan.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxVlan_KeyPress);
            // 
            // label56
            // 
            this.label56.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label56.Location = new System.Drawing.Point(6, 22);
            this.label56.Name = "label56";
            this.label56.Size = new System.Drawing.Size(351, 34);
            this.label56.TabIndex = 0;
            this.label56.Text = "The VLAN identifier specifies the virtual LAN that this virtual machine will use" +
    " for all network communications through this netwok adapter.";
            // 
            // checkBoxMacSpoofing
            // 
            this.checkBoxMacSpoofing.AutoSize = true;
            this.checkBoxMacSpoofing.Location = new System.Drawing.Point(6, 111);
            this.checkBoxMacSpoofing.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxMacSpoofing.Name = "checkBoxMacSpoofing";
            this.checkBoxMacSpoofing.Size = new System.Drawing.Size(168, 17);
            this.checkBoxMacSpoofing.TabIndex = 14;
            this.checkBoxMacSpoofing.Text = "Enable MAC address spoofing";
            this.checkBoxMacSpoofing.UseVisualStyleBackColor = true;
            this.checkBoxMacSpoofing.CheckedChanged += new System.EventHandler(this.checkBoxMacSpoofing_CheckedChanged);
            // 
            // checkBoxVlan
            // 
            this.checkBoxVlan.AutoSize = true;
            this.checkBoxVlan.Location = new System.Drawing.Point(6, 133);
            this.checkBoxVlan.Name = "checkBoxVlan";
            this.checkBoxVlan.Size = new System.Drawing.Size(176, 17);
            this.checkBoxVlan.TabIndex = 15;
            this.checkBoxVlan.Text = "Enable virtual LAN identification";
            this.checkBoxVlan.UseVisualStyleBackColor = true;
            this.checkBoxVlan.CheckedChanged += new System.EventHandler(this.checkBoxVlan_CheckedChanged);
            // 
            // groupBoxMac
            // 
            this.groupBoxMac.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxMac.Controls.Add(this.label55);
            this.groupBoxMac.Controls.Add(this.label54);
            this.groupBoxMac.Controls.Add(this.label53);
            this.groupBoxMac.Controls.Add(this.label52);
            this.groupBoxMac.Controls.Add(this.label51);
            this.groupBoxMac.Controls.Add(this.textBoxMac6);
            this.groupBoxMac.Controls.Add(this.textBoxMac5);
            this.groupBoxMac.Controls.Add(this.textBoxMac4);
            this.groupBoxMac.Controls.Add(this.textBoxMac3);
            this.groupBoxMac.Controls.Add(this.textBoxMac2);
            this.groupBoxMac.Controls.Add(this.textBoxMac1);
            this.groupBoxMac.Controls.Add(this.radioMacStatic);
            this.groupBoxMac.Controls.Add(this.radioMacDynamic);
            this.groupBoxMac.Location = new System.Drawing.Point(6, 9);
            this.groupBoxMac.Name = "groupBoxMac";
            this.groupBoxMac.Size = new System.Drawing.Size(363, 92);
            this.groupBoxMac.TabIndex = 13;
            this.groupBoxMac.TabStop = false;
            this.groupBoxMac.Text = "MAC Address";
            // 
            // label55
            // 
            this.label55.AutoSize = true;
            this.label55.Location = new System.Drawing.Point(231, 68);
            this.label55.Name = "label55";
            this.label55.Size = new System.Drawing.Size(10, 13);
            this.label55.TabIndex = 3;
            this.label55.Text = "-";
            // 
            // label54
            // 
            this.label54.AutoSize = true;
            this.label54.Location = new System.Drawing.Point(186, 68);
            this.label54.Name = "label54";
            this.label54.Size = new System.Drawing.Size(10, 13);
            this.label54.TabIndex = 3;
            this.label54.Text = "-";
            // 
            // label53
            // 
            this.label53.AutoSize = true;
            this.label53.Location = new System.Drawing.Point(144, 68);
            this.label53.Name = "label53";
            this.label53.Size = new System.Drawing.Size(10, 13);
            this.label53.TabIndex = 3;
            this.label53.Text = "-";
            // 
            // label52
            // 
            this.label52.AutoSize = true;
            this.label52.Location = new System.Drawing.Point(99, 68);
            this.label52.Name = "label52";
            this.label52.Size = new System.Drawing.Size(10, 13);
            this.label52.TabIndex = 3;
            this.label52.Text = "-";
            // 
            // label51
            // 
            this.label51.AutoSize = true;
            this.label51.Location = new System.Drawing.Point(54, 68);
            this.label51.Name = "label51";
            this.label51.Size = new System.Drawing.Size(10, 13);
            this.label51.TabIndex = 3;
            this.label51.Text = "-";
            // 
            // textBoxMac6
            // 
            this.textBoxMac6.Location = new System.Drawing.Point(247, 65);
            this.textBoxMac6.MaxLength = 2;
            this.textBoxMac6.Name = "textBoxMac6";
            this.textBoxMac6.ShortcutsEnabled = false;
            this.textBoxMac6.Size = new System.Drawing.Size(23, 20);
            this.textBoxMac6.TabIndex = 9;
            this.textBoxMac6.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBoxMac6.TextChanged += new System.EventHandler(this.textBoxMac_TextChanged);
            this.textBoxMac6.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxMac_KeyPress);
            // 
            // textBoxMac5
            // 
            this.textBoxMac5.Location = new System.Drawing.Point(202, 65);
            this.textBoxMac5.MaxLength = 2;
            this.textBoxMac5.Name = "textBoxMac5";
            this.textBoxMac5.ShortcutsEnabled = false;
            this.textBoxMac5.Size = new System.Drawing.Size(23, 20);
            this.textBoxMac5.TabIndex = 8;
            this.textBoxMac5.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBoxMac5.TextChanged += new System.EventHandler(this.textBoxMac_TextChanged);
            this.textBoxMac5.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxMac_KeyPress);
            // 
            // textBoxMac4
            // 
            this.textBoxMac4.Location = new System.Drawing.Point(157, 65);
            this.textBoxMac4.MaxLength = 2;
            this.textBoxMac4.Name = "textBoxMac4";
            this.textBoxMac4.ShortcutsEnabled = false;
            this.textBoxMac4.Size = new System.Drawing.Size(23, 20);
            this.textBoxMac4.TabIndex = 7;
            this.textBoxMac4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBoxMac4.TextChanged += new System.EventHandler(this.textBoxMac_TextChanged);
            this.textBoxMac4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxMac_KeyPress);
            // 
            // textBoxMac3
            // 
            this.textBoxMac3.Location = new System.Drawing.Point(115, 65);
            this.textBoxMac3.MaxLength = 2;
            this.textBoxMac3.Name = "textBoxMac3";
            this.textBoxMac3.ShortcutsEnabled = false;
            this.textBoxMac3.Size = new System.Drawing.Size(23, 20);
            this.textBoxMac3.TabIndex = 6;
            this.textBoxMac3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBoxMac3.TextChanged += new System.EventHandler(this.textBoxMac_TextChanged);
            this.textBoxMac3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxMac_KeyPress);
            // 
            // textBoxMac2
            // 
            this.textBoxMac2.Location = new System.Drawing.Point(70, 65);
            this.textBoxMac2.MaxLength = 2;
            this.textBoxMac2.Name = "textBoxMac2";
            this.textBoxMac2.ShortcutsEnabled = false;
            this.textBoxMac2.Size = new System.Drawing.Size(23, 20);
            this.textBoxMac2.TabIndex = 5;
            this.textBoxMac2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBoxMac2.TextChanged += new System.EventHandler(this.textBoxMac_TextChanged);
            this.textBoxMac2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxMac_KeyPress);
            // 
            // textBoxMac1
            // 
            this.textBoxMac1.Location = new System.Drawing.Point(25, 65);
            this.textBoxMac1.MaxLength = 2;
            this.textBoxMac1.Name = "textBoxMac1";
            this.textBoxMac1.ShortcutsEnabled = false;
            this.textBoxMac1.Size = new System.Drawing.Size(23, 20);
            this.textBoxMac1.TabIndex = 4;
            this.textBoxMac1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBoxMac1.TextChanged += new System.EventHandler(this.textBoxMac_TextChanged);
            this.textBoxMac1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxMac_KeyPress);
            // 
            // radioMacStatic
            // 
            this.radioMacStatic.AutoSize = true;
            this.radioMacStatic.Location = new System.Drawing.Point(6, 42);
            this.radioMacStatic.Name = "radioMacStatic";
            this.radioMacStatic.Size = new System.Drawing.Size(52, 17);
            this.radioMacStatic.TabIndex = 3;
            this.radioMacStatic.TabStop = true;
            this.radioMacStatic.Text = "Static";
            this.radioMacStatic.UseVisualStyleBackColor = true;
            this.radioMacStatic.CheckedChanged += new System.EventHandler(this.radioMac_CheckedChanged);
            // 
            // radioMacDynamic
            // 
            this.radioMacDynamic.AutoSize = true;
            this.radioMacDynamic.Location = new System.Drawing.Point(6, 19);
            this.radioMacDynamic.Name = "radioMacDynamic";
            this.radioMacDynamic.Size = new System.Drawing.Size(66, 17);
            this.radioMacDynamic.TabIndex = 2;
            this.radioMacDynamic.TabStop = true;
            this.radioMacDynamic.Text = "Dynamic";
            this.radioMacDynamic.UseVisualStyleBackColor = true;
            this.radioMacDynamic.CheckedChanged += new System.EventHandler(this.radioMac_CheckedChanged);
            // 
            // tabPageAdvanced
            // 
            this.tabPageAdvanced.Controls.Add(this.groupBoxBandwidth);
            this.tabPageAdvanced.Controls.Add(this.checkBoxClusterMonitored);
            this.tabPageAdvanced.Controls.Add(this.groupBoxHardwareAcceleration);
            this.tabPageAdvanced.Controls.Add(this.label79);
            this.tabPageAdvanced.Controls.Add(this.comboBoxMirroring);
            this.tabPageAdvanced.Controls.Add(this.checkBoxRouterGuard);
            this.tabPageAdvanced.Controls.Add(this.checkBoxNicTeaming);
            this.tabPageAdvanced.Controls.Add(this.checkBoxDhcpGuard);
            this.tabPageAdvanced.Location = new System.Drawing.Point(4, 22);
            this.tabPageAdvanced.Name = "tabPageAdvanced";
            this.tabPageAdvanced.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageAdvanced.Size = new System.Drawing.Size(379, 287);
            this.tabPageAdvanced.TabIndex = 1;
            this.tabPageAdvanced.Text = "Advanced";
            this.tabPageAdvanced.UseVisualStyleBackColor = true;
            // 
            // groupBoxBandwidth
            // 
            this.groupBoxBandwidth.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxBandwidth.Controls.Add(this.numericUpDownBandwidthMax);
            this.groupBoxBandwidth.Controls.Add(this.numericUpDownBandwidthMin);
            this.groupBoxBandwidth.Controls.Add(this.label88);
            this.groupBoxBandwidth.Controls.Add(this.label87);
            this.groupBoxBandwidth.Controls.Add(this.label86);
            this.groupBoxBandwidth.Controls.Add(this.label85);
            this.groupBoxBandwidth.Controls.Add(this.label84);
            this.groupBoxBandwidth.Location = new System.Drawing.Point(173, 11);
            this.groupBoxBandwidth.Name = "groupBoxBandwidth";
            this.groupBoxBandwidth.Size = new System.Drawing.Size(200, 128);
            this.groupBoxBandwidth.TabIndex = 22;
            this.groupBoxBandwidth.TabStop = false;
            this.groupBoxBandwidth.Text = "Bandwidth Management";
            // 
            // numericUpDownBandwidthMax
            // 
            this.numericUpDownBandwidthMax.DecimalPlaces = 1;
            this.numericUpDownBandwidthMax.Location = new System.Drawing.Point(76, 100);
            this.numericUpDownBandwidthMax.Maximum = new decimal(new int[] {
            999999999,
            0,
            0,
            0});
            this.numericUpDownBandwidthMax.Name = "numericUpDownBandwidthMax";
            this.numericUpDownBandwidthMax.Size = new System.Drawing.Size(79, 20);
            this.numericUpDownBandwidthMax.TabIndex = 7;
            this.numericUpDownBandwidthMax.ValueChanged += new System.EventHandler(this.numericUpDownBandwidthMax_ValueChanged);
            // 
            // numericUpDownBandwidthMin
            // 
            this.numericUpDownBandwidthMin.DecimalPlaces = 1;
            this.numericUpDownBandwidthMin.Location = new System.Drawing.Point(76, 69);
            this.numericUpDownBandwidthMin.Maximum = new decimal(new int[] {
            999999999,
            0,
            0,
            0});
            this.numericUpDownBandwidthMin.Name = "numericUpDownBandwidthMin";
            this.numericUpDownBandwidthMin.Size = new System.Drawing.Size(79, 20);
            this.numericUpDownBandwidthMin.TabIndex = 6;
            this.numericUpDownBandwidthMin.ValueChanged += new System.EventHandler(this.numericUpDownBandwidthMin_ValueChanged);
            // 
            // label88
            // 
            this.label88.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label88.Location = new System.Drawing.Point(6, 20);
            this.label88.Name = "label88";
            this.label88.Size = new System.Drawing.Size(188, 51);
            this.label88.TabIndex = 3;
            this.label88.Text = "Specify how this network adapter utilizes network bandwidth (0 for unrestricted).";
            // 
            // label87
            // 
            this.label87.AutoSize = true;
            this.label87.Location = new System.Drawing.Point(6, 102);
            this.label87.Name = "label87";
            this.label87.Size = new System.Drawing.Size(54, 13);
            this.label87.TabIndex = 2;
            this.label87.Text = "Maximum:";
            // 
            // label86
            // 
            this.label86.AutoSize = true;
            this.label86.Location = new System.Drawing.Point(6, 76);
            this.label86.Name = "label86";
            this.label86.Size = new System.Drawing.Size(51, 13);
            this.label86.TabIndex = 2;
            this.label86.Text = "Minimum:";
            // 
            // label85
            // 
            this.label85.AutoSize = true;
            this.label85.Location = new System.Drawing.Point(161, 102);
            this.label85.Name = "label85";
            this.label85.Size = new System.Drawing.Size(33, 13);
            this.label85.TabIndex = 1;
            this.label85.Text = "Mbps";
            // 
            // label84
            // 
            this.label84.AutoSize = true;
            this.label84.Location = new System.Drawing.Point(161, 76);
            this.label84.Name = "label84";
            this.label84.Size = new System.Drawing.Size(33, 13);
            this.label84.TabIndex = 1;
            this.label84.Text = "Mbps";
            // 
            // checkBoxClusterMonitored
            // 
            this.checkBoxClusterMonitored.AutoSize = true;
            this.checkBoxClusterMonitored.Location = new System.Drawing.Point(6, 70);
            this.checkBoxClusterMonitored.Name = "checkBoxClusterMonitored";
            this.checkBoxClusterMonitored.Size = new System.Drawing.Size(113, 17);
            this.checkBoxClusterMonitored.TabIndex = 20;
            this.checkBoxClusterMonitored.Text = "Protected network";
            this.checkBoxClusterMonitored.UseVisualStyleBackColor = true;
            this.checkBoxClusterMonitored.CheckedChanged += new System.EventHandler(this.checkBoxClusterMonitored_CheckedChanged);
            // 
            // groupBoxHardwareAcceleration
            // 
            this.groupBoxHardwareAcceleration.Controls.Add(this.label83);
            this.groupBoxHardwareAcceleration.Controls.Add(this.label82);
            this.groupBoxHardwareAcceleration.Controls.Add(this.label81);
            this.groupBoxHardwareAcceleration.Controls.Add(this.numericUpDownExtTaskOffloading);
            this.groupBoxHardwareAcceleration.Controls.Add(this.checkBoxSrIov);
            this.groupBoxHardwareAcceleration.Controls.Add(this.checkBoxVmq);
            this.groupBoxHardwareAcceleration.Location = new System.Drawing.Point(9, 145);
            this.groupBoxHardwareAcceleration.Name = "groupBoxHardwareAcceleration";
            this.groupBoxHardwareAcceleration.Size = new System.Drawing.Size(364, 130);
            this.groupBoxHardwareAcceleration.TabIndex = 23;
            this.groupBoxHardwareAcceleration.TabStop = false;
            this.groupBoxHardwareAcceleration.Text = "Hardware Acceleration";
            // 
            // label83
            // 
            this.label83.AutoSize = true;
            this.label83.Location = new System.Drawing.Point(197, 101);
            this.label83.Name = "label83";
            this.label83.Size = new System.Drawing.Size(70, 13);
            this.label83.TabIndex = 5;
            this.label83.Text = "Offloaded SA";
            // 
            // label82
            // 
            this.label82.AutoSize = true;
            this.label82.Location = new System.Drawing.Point(5, 101);
            this.label82.Name = "label82";
            this.label82.Size = new System.Drawing.Size(92, 13);
            this.label82.TabIndex = 4;
            this.label82.Text = "Maximum number:";
            // 
            // label81
            // 
            this.label81.AutoSize = true;
            this.label81.Location = new System.Drawing.Point(5, 76);
            this.label81.Name = "label81";
            this.label81.Size = new System.Drawing.Size(106, 13);
            this.label81.TabIndex = 3;
            this.label81.Text = "IPsec task offloading";
            // 
            // numericUpDownExtTaskOffloading
            // 
            this.numericUpDownExtTaskOffloading.Location = new System.Drawing.Point(103, 99);
            this.numericUpDownExtTaskOffloading.Maximum = new decimal(new int[] {
            4096,
            0,
            0,
            0});
            this.numericUpDownExtTaskOffloading.Name = "numericUpDownExtTaskOffloading";
            this.numericUpDownExtTaskOffloading.Size = new System.Drawing.Size(88, 20);
            this.numericUpDownExtTaskOffloading.TabIndex = 2;
            this.numericUpDownExtTaskOffloading.ValueChanged += new System.EventHandler(this.numericUpDownExtTaskOffloading_ValueChanged);
            // 
            // checkBoxSrIov
            // 
            this.checkBoxSrIov.AutoSize = true;
            this.checkBoxSrIov.Location = new System.Drawing.Point(6, 47);
            this.checkBoxSrIov.Name = "checkBoxSrIov";
            this.checkBoxSrIov.Size = new System.Drawing.Size(98, 17);
            this.checkBoxSrIov.TabIndex = 9;
            this.checkBoxSrIov.Text = "Enable SR-IOV";
            this.checkBoxSrIov.UseVisualStyleBackColor = true;
            this.checkBoxSrIov.CheckedChanged += new System.EventHandler(this.checkBoxSrIov_CheckedChanged);
            // 
            // checkBoxVmq
            // 
            this.checkBoxVmq.AutoSize = true;
            this.checkBoxVmq.Location = new System.Drawing.Point(6, 24);
            this.checkBoxVmq.Name = "checkBoxVmq";
            this.checkBoxVmq.Size = new System.Drawing.Size(86, 17);
            this.checkBoxVmq.TabIndex = 8;
            this.checkBoxVmq.Text = "Enable VMQ";
            this.checkBoxVmq.UseVisualStyleBackColor = true;
            this.checkBoxVmq.CheckedChanged += new System.EventHandler(this.checkBoxVmq_CheckedChanged);
            // 
            // label79
            // 
            this.label79.AutoSize = true;
            this.label79.Location = new System.Drawing.Point(6, 96);
            this.label79.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label79.Name = "label79";
            this.label79.Size = new System.Drawing.Size(71, 13);
            this.label79.TabIndex = 24;
            this.label79.Text = "Port mirroring:";
            // 
            // comboBoxMirroring
            // 
            this.comboBoxMirroring.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxMirroring.FormattingEnabled = true;
            this.comboBoxMirroring.Location = new System.Drawing.Point(9, 118);
            this.comboBoxMirroring.Margin = new System.Windows.Forms.Padding(2);
            this.comboBoxMirroring.Name = "comboBoxMirroring";
            this.comboBoxMirroring.Size = new System.Drawing.Size(150, 21);
            this.comboBoxMirroring.TabIndex = 21;
            this.comboBoxMirroring.SelectedIndexChanged += new System.EventHandler(this.comboBoxMirroring_SelectedIndexChanged);
            // 
            // checkBoxRouterGuard
            // 
            this.checkBoxRouterGuard.AutoSize = true;
            this.checkBoxRouterGuard.Location = new System.Drawing.Point(6, 50);
            this.checkBoxRouterGuard.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxRouterGuard.Name = "checkBoxRouterGuard";
            this.checkBoxRouterGuard.Size = new System.Drawing.Size(126, 17);
            this.checkBoxRouterGuard.TabIndex = 19;
            this.checkBoxRouterGuard.Text = "Enable Router Guard";
            this.checkBoxRouterGuard.UseVisualStyleBackColor = true;
            this.checkBoxRouterGuard.CheckedChanged += new System.EventHandler(this.checkBoxRouterGuard_CheckedChanged);
            // 
            // checkBoxNicTeaming
            // 
            this.checkBoxNicTeaming.AutoSize = true;
            this.checkBoxNicTeaming.Location = new System.Drawing.Point(6, 11);
            this.checkBoxNicTeaming.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxNicTeaming.Name = "checkBoxNicTeaming";
            this.checkBoxNicTeaming.Size = new System.Drawing.Size(120, 17);
            this.checkBoxNicTeaming.TabIndex = 17;
            this.checkBoxNicTeaming.Text = "Enable NIC teaming";
            this.checkBoxNicTeaming.UseVisualStyleBackColor = true;
            this.checkBoxNicTeaming.CheckedChanged += new System.EventHandler(this.checkBoxNicTeaming_CheckedChanged);
            // 
            // checkBoxDhcpGuard
            // 
            this.checkBoxDhcpGuard.AutoSize = true;
            this.checkBoxDhcpGuard.Location = new System.Drawing.Point(6, 30);
            this.checkBoxDhcpGuard.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxDhcpGuard.Name = "checkBoxDhcpGuard";
            this.checkBoxDhcpGuard.Size = new System.Drawing.Size(124, 17);
            this.checkBoxDhcpGuard.TabIndex = 18;
            this.checkBoxDhcpGuard.Text = "Enable DHCP Guard";
            this.checkBoxDhcpGuard.UseVisualStyleBackColor = true;
            this.checkBoxDhcpGuard.CheckedChanged += new System.EventHandler(this.checkBoxDhcpGuard_CheckedChanged);
            // 
            // NetworkAdapterSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControlSettings);
            this.Name = "NetworkAdapterSettingsControl";
            this.Size = new System.Drawing.Size(393, 319);
            this.tabControlSettings.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.groupBoxVlan.ResumeLayout(false);
            this.groupBoxVlan.PerformLayout();
            this.groupBoxMac.ResumeLayout(false);
            this.groupBoxMac.PerformLayout();
            this.tabPageAdvanced.ResumeLayout(false);
            this.tabPageAdvanced.PerformLayout();
            this.groupBoxBandwidth.ResumeLayout(false);
            this.groupBoxBandwidth.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownBandwidthMax)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownBandwidthMin)).EndInit();
            this.groupBoxHardwareAcceleration.ResumeLayout(false);
            this.groupBoxHardwareAcceleration.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExtTaskOffloading)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControlSettings;
        private System.Windows.Forms.TabPage tabPageGeneral;
        private System.Windows.Forms.GroupBox groupBoxVlan;
        private System.Windows.Forms.TextBox textBoxVlan;
        private System.Windows.Forms.Label label56;
        private System.Windows.Forms.CheckBox checkBoxMacSpoofing;
        private System.Windows.Forms.CheckBox checkBoxVlan;
        private System.Windows.Forms.GroupBox groupBoxMac;
        private System.Windows.Forms.Label label55;
        private System.Windows.Forms.Label label54;
        private System.Windows.Forms.Label label53;
        private System.Windows.Forms.Label label52;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.TextBox textBoxMac6;
        private System.Windows.Forms.TextBox textBoxMac5;
        private System.Windows.Forms.TextBox textBoxMac4;
        private System.Windows.Forms.TextBox textBoxMac3;
        private System.Windows.Forms.TextBox textBoxMac2;
        private System.Windows.Forms.TextBox textBoxMac1;
        private System.Windows.Forms.RadioButton radioMacStatic;
        private System.Windows.Forms.RadioButton radioMacDynamic;
        private System.Windows.Forms.TabPage tabPageAdvanced;
        private System.Windows.Forms.GroupBox groupBoxBandwidth;
        private System.Windows.Forms.NumericUpDown numericUpDownBandwidthMax;
        private System.Windows.Forms.NumericUpDown numericUpDownBandwidthMin;
        private System.Windows.Forms.Label label88;
        private System.Windows.Forms.Label label87;
        private System.Windows.Forms.Label label86;
        private System.Windows.Forms.Label label85;
        private System.Windows.Forms.Label label84;
        private System.Windows.Forms.CheckBox checkBoxClusterMonitored;
        private System.Windows.Forms.GroupBox groupBoxHardwareAcceleration;
        private System.Windows.Forms.Label label83;
        private System.Windows.Forms.Label label82;
        private System.Windows.Forms.Label label81;
        private UI.NumericUpDownExt numericUpDownExtTaskOffloading;
        private System.Windows.Forms.CheckBox checkBoxSrIov;
        private System.Windows.Forms.CheckBox checkBoxVmq;
        private System.Windows.Forms.Label label79;
        private System.Windows.Forms.ComboBox comboBoxMirroring;
        private System.Windows.Forms.CheckBox checkBoxRouterGuard;
        private System.Windows.Forms.CheckBox checkBoxNicTeaming;
        private System.Windows.Forms.CheckBox checkBoxDhcpGuard;
    }
}
