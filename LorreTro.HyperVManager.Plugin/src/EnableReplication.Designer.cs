namespace LorreTro.HyperVManager.Plugin
{
    partial class EnableReplication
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonEnable = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.listBoxDisks = new System.Windows.Forms.ListBox();
            this.radioButtonKerberos = new System.Windows.Forms.RadioButton();
            this.radioButtonHttps = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.labelIntendedPurpose = new System.Windows.Forms.Label();
            this.labelExpirationDate = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.labelIssuedBy = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.labelIssuedTo = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonSelectCertificate = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.numericUpDownExtPort = new LorreTro.UI.NumericUpDownExt();
            this.checkBoxCompression = new System.Windows.Forms.CheckBox();
            this.comboBoxFrequency = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.radioButtonLatest = new System.Windows.Forms.RadioButton();
            this.radioButtonAdditional = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.numericUpDownExtRecoveryPoints = new LorreTro.UI.NumericUpDownExt();
            this.numericUpDownExtVss = new LorreTro.UI.NumericUpDownExt();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.dateTimePickerTime = new System.Windows.Forms.DateTimePicker();
            this.dateTimePickerDate = new System.Windows.Forms.DateTimePicker();
            this.radioButtonSchedule = new System.Windows.Forms.RadioButton();
            this.radioButtonImmediately = new System.Windows.Forms.RadioButton();
            this.groupBoxReplResync = new System.Windows.Forms.GroupBox();
            this.comboBoxReplTo = new System.Windows.Forms.ComboBox();
            this.comboBoxReplFrom = new System.Windows.Forms.ComboBox();
            this.labelReplTo = new System.Windows.Forms.Label();
            this.labelReplFrom = new System.Windows.Forms.Label();
            this.radioButtonReplAutoRange = new System.Windows.Forms.RadioButton();
            this.radioButtonReplAuto = new System.Windows.Forms.RadioButton();
            this.radioButtonReplManual = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExtPort)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExtRecoveryPoints)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExtVss)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.groupBoxReplResync.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonEnable
            // 
            this.buttonEnable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonEnable.Enabled = false;
            this.buttonEnable.Location = new System.Drawing.Point(175, 476);
            this.buttonEnable.Margin = new System.Windows.Forms.Padding(2);
            this.buttonEnable.Name = "buttonEnable";
            this.buttonEnable.Size = new System.Drawing.Size(121, 23);
            this.buttonEnable.TabIndex = 23;
            this.buttonEnable.Text = "Enable Replication";
            this.buttonEnable.UseVisualStyleBackColor = true;
            this.buttonEnable.Click += new System.EventHandler(this.buttonEnable_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(300, 476);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(2);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(56, 23);
            this.buttonCancel.TabIndex = 24;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // listBoxDisks
            // 
            this.listBoxDisks.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listBoxDisks.FormattingEnabled = true;
            this.listBoxDisks.Location = new System.Drawing.Point(9, 317);
            this.listBoxDisks.Margin = new System.Windows.Forms.Padding(2);
            this.listBoxDisks.Name = "listBoxDisks";
            this.listBoxDisks.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.listBoxDisks.Size = new System.Drawing.Size(351, 43);
            this.listBoxDisks.TabIndex = 22;
            this.listBoxDisks.SelectedIndexChanged += new System.EventHandler(this.listBoxDisks_SelectedIndexChanged);
            // 
            // radioButtonKerberos
            // 
            this.radioButtonKerberos.AutoSize = true;
            this.radioButtonKerberos.Checked = true;
            this.radioButtonKerberos.Location = new System.Drawing.Point(13, 37);
            this.radioButtonKerberos.Margin = new System.Windows.Forms.Padding(2);
            this.radioButtonKerberos.Name = "radioButtonKerberos";
            this.radioButtonKerberos.Size = new System.Drawing.Size(67, 17);
            this.radioButtonKerberos.TabIndex = 3;
            this.radioButtonKerberos.TabStop = true;
            this.radioButtonKerberos.Text = "Kerberos";
            this.radioButtonKerberos.UseVisualStyleBackColor = true;
            this.radioButtonKerberos.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonHttps
            // 
            this.radioButtonHttps.AutoSize = true;
            this.radioButtonHttps.Location = new System.Drawing.Point(13, 59);
            this.radioButtonHttps.Margin = new System.Windows.Forms.Padding(2);
            this.radioButtonHttps.Name = "radioButtonHttps";
            this.radioButtonHttps.Size = new System.Drawing.Size(104, 17);
            this.radioButtonHttps.TabIndex = 4;
            this.radioButtonHttps.Text = "Certificate based";
            this.radioButtonHttps.UseVisualStyleBackColor = true;
            this.radioButtonHttps.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 19);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Port:";
            // 
            // labelIntendedPurpose
            // 
            this.labelIntendedPurpose.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelIntendedPurpose.Location = new System.Drawing.Point(100, 64);
            this.labelIntendedPurpose.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelIntendedPurpose.Name = "labelIntendedPurpose";
            this.labelIntendedPurpose.Size = new System.Drawing.Size(247, 14);
            this.labelIntendedPurpose.TabIndex = 9;
            // 
            // labelExpirationDate
            // 
            this.labelExpirationDate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelExpirationDate.Location = new System.Drawing.Point(100, 49);
            this.labelExpirationDate.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelExpirationDate.Name = "labelExpirationDate";
            this.labelExpirationDate.Size = new System.Drawing.Size(247, 14);
            this.labelExpirationDate.TabIndex = 10;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(4, 64);
            this.label13.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(94, 13);
            this.label13.TabIndex = 11;
            this.label13.Text = "Intended Purpose:";
            // 
            // labelIssuedBy
            // 
            this.labelIssuedBy.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelIssuedBy.Location = new System.Drawing.Point(100, 33);
            this.labelIssuedBy.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelIssuedBy.Name = "labelIssuedBy";
            this.labelIssuedBy.Size = new System.Drawing.Size(247, 14);
            this.labelIssuedBy.TabIndex = 12;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(4, 49);
            this.label12.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(82, 13);
            this.label12.TabIndex = 13;
            this.label12.Text = "Expiration Date:";
            // 
            // labelIssuedTo
            // 
            this.labelIssuedTo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelIssuedTo.Location = new System.Drawing.Point(100, 18);
            this.labelIssuedTo.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelIssuedTo.Name = "labelIssuedTo";
            this.labelIssuedTo.Size = new System.Drawing.Size(247, 14);
            this.labelIssuedTo.TabIndex = 14;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(4, 33);
            this.label11.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(56, 13);
            this.label11.TabIndex = 15;
            this.label11.Text = "Issued By:";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(4, 18);
            this.label10.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(57, 13);
            this.label10.TabIndex = 16;
            this.label10.Text = "Issued To:";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.buttonSelectCertificate);
            this.groupBox1.Controls.Add(this.labelIssuedTo);
            this.groupBox1.Controls.Add(this.labelIntendedPurpose);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.labelExpirationDate);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.label12);
            this.groupBox1.Controls.Add(this.labelIssuedBy);
            this.groupBox1.Location = new System.Drawing.Point(9, 123);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox1.Size = new System.Drawing.Size(352, 105);
            this.groupBox1.TabIndex = 17;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "HTTPS Certification";
            // 
            // buttonSelectCertificate
            // 
            this.buttonSelectCertificate.Location = new System.Drawing.Point(7, 81);
            this.buttonSelectCertificate.Margin = new System.Windows.Forms.Padding(2);
            this.buttonSelectCertificate.Name = "buttonSelectCertificate";
            this.buttonSelectCertificate.Size = new System.Drawing.Size(112, 19);
            this.buttonSelectCertificate.TabIndex = 17;
            this.buttonSelectCertificate.Text = "Select Certificate...";
            this.buttonSelectCertificate.UseVisualStyleBackColor = true;
            this.buttonSelectCertificate.Click += new System.EventHandler(this.buttonSelectCertificate_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 301);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(122, 13);
            this.label3.TabIndex = 18;
            this.label3.Text = "Select disks to replicate:";
            // 
            // numericUpDownExtPort
            // 
            this.numericUpDownExtPort.Location = new System.Drawing.Point(48, 17);
            this.numericUpDownExtPort.Margin = new System.Windows.Forms.Padding(2);
            this.numericUpDownExtPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericUpDownExtPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownExtPort.Name = "numericUpDownExtPort";
            this.numericUpDownExtPort.Size = new System.Drawing.Size(50, 20);
            this.numericUpDownExtPort.TabIndex = 19;
            this.numericUpDownExtPort.Value = new decimal(new int[] {
            80,
            0,
            0,
            0});
            // 
            // checkBoxCompression
            // 
            this.checkBoxCompression.AutoSize = true;
            this.checkBoxCompression.Checked = true;
            this.checkBoxCompression.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxCompression.Location = new System.Drawing.Point(9, 99);
            this.checkBoxCompression.Margin = new System.Windows.Forms.Padding(2);
            this.checkBoxCompression.Name = "checkBoxCompression";
            this.checkBoxCompression.Size = new System.Drawing.Size(122, 17);
            this.checkBoxCompression.TabIndex = 20;
            this.checkBoxCompression.Text = "Enable Compression";
            this.checkBoxCompression.UseVisualStyleBackColor = true;
            // 
            // comboBoxFrequency
            // 
            this.comboBoxFrequency.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxFrequency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFrequency.FormattingEnabled = true;
            this.comboBoxFrequency.Location = new System.Drawing.Point(166, 26);
            this.comboBoxFrequency.Margin = new System.Windows.Forms.Padding(2);
            this.comboBoxFrequency.Name = "comboBoxFrequency";
            this.comboBoxFrequency.Size = new System.Drawing.Size(194, 21);
            this.comboBoxFrequency.TabIndex = 21;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(164, 10);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(113, 13);
            this.label4.TabIndex = 22;
            this.label4.Text = "Replication frequency:";
            // 
            // radioButtonLatest
            // 
            this.radioButtonLatest.AutoSize = true;
            this.radioButtonLatest.Checked = true;
            this.radioButtonLatest.Location = new System.Drawing.Point(166, 48);
            this.radioButtonLatest.Margin = new System.Windows.Forms.Padding(2);
            this.radioButtonLatest.Name = "radioButtonLatest";
            this.radioButtonLatest.Size = new System.Drawing.Size(144, 17);
            this.radioButtonLatest.TabIndex = 23;
            this.radioButtonLatest.TabStop = true;
            this.radioButtonLatest.Text = "Only latest recovery point";
            this.radioButtonLatest.UseVisualStyleBackColor = true;
            this.radioButtonLatest.CheckedChanged += new System.EventHandler(this.radioButtonRecPoints_CheckedChanged);
            // 
            // radioButtonAdditional
            // 
            this.radioButtonAdditional.AutoSize = true;
            this.radioButtonAdditional.Location = new System.Drawing.Point(166, 70);
            this.radioButtonAdditional.Margin = new System.Windows.Forms.Padding(2);
            this.radioButtonAdditional.Name = "radioButtonAdditional";
            this.radioButtonAdditional.Size = new System.Drawing.Size(146, 17);
            this.radioButtonAdditional.TabIndex = 24;
            this.radioButtonAdditional.Text = "Additional recovery points";
            this.radioButtonAdditional.UseVisualStyleBackColor = true;
            this.radioButtonAdditional.CheckedChanged += new System.EventHandler(this.radioButtonRecPoints_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.numericUpDownExtPort);
            this.groupBox2.Controls.Add(this.radioButtonKerberos);
            this.groupBox2.Controls.Add(this.radioButtonHttps);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(9, 10);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox2.Size = new System.Drawing.Size(150, 81);
            this.groupBox2.TabIndex = 25;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Specify authentication";
            // 
            // numericUpDownExtRecoveryPoints
            // 
            this.numericUpDownExtRecoveryPoints.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numericUpDownExtRecoveryPoints.Enabled = false;
            this.numericUpDownExtRecoveryPoints.Location = new System.Drawing.Point(320, 69);
            this.numericUpDownExtRecoveryPoints.Margin = new System.Windows.Forms.Padding(2);
            this.numericUpDownExtRecoveryPoints.Maximum = new decimal(new int[] {
            24,
            0,
            0,
            0});
            this.numericUpDownExtRecoveryPoints.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownExtRecoveryPoints.Name = "numericUpDownExtRecoveryPoints";
            this.numericUpDownExtRecoveryPoints.Size = new System.Drawing.Size(40, 20);
            this.numericUpDownExtRecoveryPoints.TabIndex = 26;
            this.numericUpDownExtRecoveryPoints.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // numericUpDownExtVss
            // 
            this.numericUpDownExtVss.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numericUpDownExtVss.Enabled = false;
            this.numericUpDownExtVss.Location = new System.Drawing.Point(320, 97);
            this.numericUpDownExtVss.Margin = new System.Windows.Forms.Padding(2);
            this.numericUpDownExtVss.Maximum = new decimal(new int[] {
            12,
            0,
            0,
            0});
            this.numericUpDownExtVss.Name = "numericUpDownExtVss";
            this.numericUpDownExtVss.Size = new System.Drawing.Size(40, 20);
            this.numericUpDownExtVss.TabIndex = 27;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(180, 92);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(128, 28);
            this.label2.TabIndex = 28;
            this.label2.Text = "VSS snapshot frequency (hours):";
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox3.Controls.Add(this.dateTimePickerTime);
            this.groupBox3.Controls.Add(this.dateTimePickerDate);
            this.groupBox3.Controls.Add(this.radioButtonSchedule);
            this.groupBox3.Controls.Add(this.radioButtonImmediately);
            this.groupBox3.Location = new System.Drawing.Point(9, 233);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(352, 63);
            this.groupBox3.TabIndex = 18;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Schedule Initial Replication";
            // 
            // dateTimePickerTime
            // 
            this.dateTimePickerTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.dateTimePickerTime.CustomFormat = "H:mm";
            this.dateTimePickerTime.Enabled = false;
            this.dateTimePickerTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePickerTime.Location = new System.Drawing.Point(286, 40);
            this.dateTimePickerTime.Name = "dateTimePickerTime";
            this.dateTimePickerTime.ShowUpDown = true;
            this.dateTimePickerTime.Size = new System.Drawing.Size(60, 20);
            this.dateTimePickerTime.TabIndex = 21;
            // 
            // dateTimePickerDate
            // 
            this.dateTimePickerDate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.dateTimePickerDate.Enabled = false;
            this.dateTimePickerDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePickerDate.Location = new System.Drawing.Point(166, 40);
            this.dateTimePickerDate.Name = "dateTimePickerDate";
            this.dateTimePickerDate.Size = new System.Drawing.Size(114, 20);
            this.dateTimePickerDate.TabIndex = 20;
            // 
            // radioButtonSchedule
            // 
            this.radioButtonSchedule.AutoSize = true;
            this.radioButtonSchedule.Location = new System.Drawing.Point(6, 40);
            this.radioButtonSchedule.Name = "radioButtonSchedule";
            this.radioButtonSchedule.Size = new System.Drawing.Size(116, 17);
            this.radioButtonSchedule.TabIndex = 19;
            this.radioButtonSchedule.Text = "Start replication on:";
            this.radioButtonSchedule.UseVisualStyleBackColor = true;
            this.radioButtonSchedule.CheckedChanged += new System.EventHandler(this.radioButtonSchedule_CheckedChanged);
            // 
            // radioButtonImmediately
            // 
            this.radioButtonImmediately.AutoSize = true;
            this.radioButtonImmediately.Checked = true;
            this.radioButtonImmediately.Location = new System.Drawing.Point(6, 19);
            this.radioButtonImmediately.Name = "radioButtonImmediately";
            this.radioButtonImmediately.Size = new System.Drawing.Size(155, 17);
            this.radioButtonImmediately.TabIndex = 18;
            this.radioButtonImmediately.TabStop = true;
            this.radioButtonImmediately.Text = "Start replication immediately";
            this.radioButtonImmediately.UseVisualStyleBackColor = true;
            this.radioButtonImmediately.CheckedChanged += new System.EventHandler(this.radioButtonSchedule_CheckedChanged);
            // 
            // groupBoxReplResync
            // 
            this.groupBoxReplResync.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxReplResync.Controls.Add(this.comboBoxReplTo);
            this.groupBoxReplResync.Controls.Add(this.comboBoxReplFrom);
            this.groupBoxReplResync.Controls.Add(this.labelReplTo);
            this.groupBoxReplResync.Controls.Add(this.labelReplFrom);
            this.groupBoxReplResync.Controls.Add(this.radioButtonReplAutoRange);
            this.groupBoxReplResync.Controls.Add(this.radioButtonReplAuto);
            this.groupBoxReplResync.Controls.Add(this.radioButtonReplManual);
            this.groupBoxReplResync.Location = new System.Drawing.Point(9, 366);
            this.groupBoxReplResync.Name = "groupBoxReplResync";
            this.groupBoxReplResync.Size = new System.Drawing.Size(346, 103);
            this.groupBoxReplResync.TabIndex = 42;
            this.groupBoxReplResync.TabStop = false;
            this.groupBoxReplResync.Text = "Resynchronization";
            // 
            // comboBoxReplTo
            // 
            this.comboBoxReplTo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxReplTo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxReplTo.FormattingEnabled = true;
            this.comboBoxReplTo.Location = new System.Drawing.Point(201, 69);
            this.comboBoxReplTo.Name = "comboBoxReplTo";
            this.comboBoxReplTo.Size = new System.Drawing.Size(78, 21);
            this.comboBoxReplTo.TabIndex = 5;
            // 
            // comboBoxReplFrom
            // 
            this.comboBoxReplFrom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxReplFrom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxReplFrom.FormattingEnabled = true;
            this.comboBoxReplFrom.Location = new System.Drawing.Point(201, 43);
            this.comboBoxReplFrom.Name = "comboBoxReplFrom";
            this.comboBoxReplFrom.Size = new System.Drawing.Size(78, 21);
            this.comboBoxReplFrom.TabIndex = 5;
            // 
            // labelReplTo
            // 
            this.labelReplTo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelReplTo.AutoSize = true;
            this.labelReplTo.Location = new System.Drawing.Point(162, 72);
            this.labelReplTo.Name = "labelReplTo";
            this.labelReplTo.Size = new System.Drawing.Size(23, 13);
            this.labelReplTo.TabIndex = 4;
            this.labelReplTo.Text = "To:";
            // 
            // labelReplFrom
            // 
            this.labelReplFrom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelReplFrom.AutoSize = true;
            this.labelReplFrom.Location = new System.Drawing.Point(162, 46);
            this.labelReplFrom.Name = "labelReplFrom";
            this.labelReplFrom.Size = new System.Drawing.Size(33, 13);
            this.labelReplFrom.TabIndex = 3;
            this.labelReplFrom.Text = "From:";
            // 
            // radioButtonReplAutoRange
            // 
            this.radioButtonReplAutoRange.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.radioButtonReplAutoRange.AutoSize = true;
            this.radioButtonReplAutoRange.Location = new System.Drawing.Point(142, 19);
            this.radioButtonReplAutoRange.Name = "radioButtonReplAutoRange";
            this.radioButtonReplAutoRange.Size = new System.Drawing.Size(198, 17);
            this.radioButtonReplAutoRange.TabIndex = 2;
            this.radioButtonReplAutoRange.Text = "Automatic during the following hours:";
            this.radioButtonReplAutoRange.UseVisualStyleBackColor = true;
            this.radioButtonReplAutoRange.CheckedChanged += new System.EventHandler(this.radioButtonReplResync_CheckedChanged);
            // 
            // radioButtonReplAuto
            // 
            this.radioButtonReplAuto.AutoSize = true;
            this.radioButtonReplAuto.Location = new System.Drawing.Point(7, 42);
            this.radioButtonReplAuto.Name = "radioButtonReplAuto";
            this.radioButtonReplAuto.Size = new System.Drawing.Size(72, 17);
            this.radioButtonReplAuto.TabIndex = 1;
            this.radioButtonReplAuto.Text = "Automatic";
            this.radioButtonReplAuto.UseVisualStyleBackColor = true;
            this.radioButtonReplAuto.CheckedChanged += new System.EventHandler(this.radioButtonReplResync_CheckedChanged);
            // 
            // radioButtonReplManual
            // 
            this.radioButtonReplManual.AutoSize = true;
            this.radioButtonReplManual.Checked = true;
            this.radioButtonReplManual.Location = new System.Drawing.Point(7, 19);
            this.radioButtonReplManual.Name = "radioButtonReplManual";
            this.radioButtonReplManual.Size = new System.Drawing.Size(60, 17);
            this.radioButtonReplManual.TabIndex = 0;
            this.radioButtonReplManual.TabStop = true;
            this.radioButtonReplManual.Text = "Manual";
            this.radioButtonReplManual.UseVisualStyleBackColor = true;
            this.radioButtonReplManual.CheckedChanged += new System.EventHandler(this.radioButtonReplResync_CheckedChanged);
            // 
            // EnableReplication
            // 
            this.AcceptButton = this.buttonEnable;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(371, 510);
            this.Controls.Add(this.groupBoxReplResync);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.numericUpDownExtVss);
            this.Controls.Add(this.numericUpDownExtRecoveryPoints);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.radioButtonAdditional);
            this.Controls.Add(this.radioButtonLatest);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.comboBoxFrequency);
            this.Controls.Add(this.checkBoxCompression);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.listBoxDisks);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonEnable);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(387, 549);
            this.Name = "EnableReplication";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "EnableReplication";
            this.Load += new System.EventHandler(this.EnableReplication_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExtPort)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExtRecoveryPoints)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownExtVss)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBoxReplResync.ResumeLayout(false);
            this.groupBoxReplResync.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonEnable;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ListBox listBoxDisks;
        private System.Windows.Forms.RadioButton radioButtonKerberos;
        private System.Windows.Forms.RadioButton radioButtonHttps;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelIntendedPurpose;
        private System.Windows.Forms.Label labelExpirationDate;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label labelIssuedBy;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label labelIssuedTo;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button buttonSelectCertificate;
        private System.Windows.Forms.Label label3;
        private LorreTro.UI.NumericUpDownExt numericUpDownExtPort;
        private System.Windows.Forms.CheckBox checkBoxCompression;
        private System.Windows.Forms.ComboBox comboBoxFrequency;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.RadioButton radioButtonLatest;
        private System.Windows.Forms.RadioButton radioButtonAdditional;
        private System.Windows.Forms.GroupBox groupBox2;
        private LorreTro.UI.NumericUpDownExt numericUpDownExtRecoveryPoints;
        private LorreTro.UI.NumericUpDownExt numericUpDownExtVss;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.DateTimePicker dateTimePickerTime;
        private System.Windows.Forms.DateTimePicker dateTimePickerDate;
        private System.Windows.Forms.RadioButton radioButtonSchedule;
        private System.Windows.Forms.RadioButton radioButtonImmediately;
        private System.Windows.Forms.GroupBox groupBoxReplResync;
        private System.Windows.Forms.ComboBox comboBoxReplTo;
        private System.Windows.Forms.ComboBox comboBoxReplFrom;
        private System.Windows.Forms.Label labelReplTo;
        private System.Windows.Forms.Label labelReplFrom;
        private System.Windows.Forms.RadioButton radioButtonReplAutoRange;
        private System.Windows.Forms.RadioButton radioButtonReplAuto;
        private System.Windows.Forms.RadioButton radioButtonReplManual;
    }
}
