namespace LorreTro.CommonHelpers.CommonForms
{
	partial class SelectServersForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.buttonIPDiscovery = new System.Windows.Forms.Button();
			this.buttonADDiscovery = new System.Windows.Forms.Button();
			this.buttonRemove = new System.Windows.Forms.Button();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOk = new System.Windows.Forms.Button();
			this.dataGridViewServers = new System.Windows.Forms.DataGridView();
			this.ColumnSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnOS = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnVirtualization = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.labelText = new System.Windows.Forms.Label();
			this.waitProgressComponent1 = new WaitProgressComponent();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewServers)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.buttonIPDiscovery);
			this.panel1.Controls.Add(this.buttonADDiscovery);
			this.panel1.Controls.Add(this.buttonRemove);
			this.panel1.Controls.Add(this.buttonAdd);
			this.panel1.Controls.Add(this.buttonCancel);
			this.panel1.Controls.Add(this.buttonOk);
			this.panel1.Controls.Add(this.dataGridViewServers);
			this.panel1.Controls.Add(this.labelText);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(539, 242);
			this.panel1.TabIndex = 16;
			// 
			// buttonIPDiscovery
			// 
			this.buttonIPDiscovery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonIPDiscovery.Location = new System.Drawing.Point(273, 209);
			this.buttonIPDiscovery.Name = "buttonIPDiscovery";
			this.buttonIPDiscovery.Size = new System.Drawing.Size(86, 23);
			this.buttonIPDiscovery.TabIndex = 22;
			this.buttonIPDiscovery.Text = "IP Discovery";
			this.buttonIPDiscovery.UseVisualStyleBackColor = true;
			this.buttonIPDiscovery.Click += new System.EventHandler(this.buttonIPDiscovery_Click);
			// 
			// buttonADDiscovery
			// 
			this.buttonADDiscovery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonADDiscovery.Location = new System.Drawing.Point(179, 209);
			this.buttonADDiscovery.Name = "buttonADDiscovery";
			this.buttonADDiscovery.Size = new System.Drawing.Size(86, 23);
			this.buttonADDiscovery.TabIndex = 21;
			this.buttonADDiscovery.Text = "AD Discovery";
			this.buttonADDiscovery.UseVisualStyleBackColor = true;
			this.buttonADDiscovery.Click += new System.EventHandler(this.buttonADDiscovery_Click);
			// 
			// buttonRemove
			// 
			this.buttonRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonRemove.Location = new System.Drawing.Point(96, 209);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(75, 23);
			this.buttonRemove.TabIndex = 20;
			this.buttonRemove.Text = "Remove";
			this.buttonRemove.UseVisualStyleBackColor = true;
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// buttonAdd
			// 
			this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonAdd.Location = new System.Drawing.Point(13, 209);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(75, 23);
			this.buttonAdd.TabIndex = 19;
			this.buttonAdd.Text = "Add";
			this.buttonAdd.UseVisualStyleBackColor = true;
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(450, 209);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 18;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(367, 209);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 17;
			this.buttonOk.Text = "Ok";
			this.buttonOk.UseVisualStyleBackColor = true;
			// 
			// dataGridViewServers
			// 
			this.dataGridViewServers.AllowUserToAddRows = false;
			this.dataGridViewServers.AllowUserToDeleteRows = false;
			this.dataGridViewServers.AllowUserToResizeRows = false;
			this.dataGridViewServers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.dataGridViewServers.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dataGridViewServers.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dataGridViewServers.CausesValidation = false;
			this.dataGridViewServers.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.Raised;
			this.dataGridViewServers.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
			this.dataGridViewServers.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
			this.dataGridViewServers.ColumnHeadersHeight = 25;
			this.dataGridViewServers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dataGridViewServers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.ColumnSelect,
			this.ColumnName,
			this.ColumnOS,
			this.ColumnVirtualization});
			this.dataGridViewServers.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.dataGridViewServers.Location = new System.Drawing.Point(15, 28);
			this.dataGridViewServers.Name = "dataGridViewServers";
			this.dataGridViewServers.ReadOnly = true;
			this.dataGridViewServers.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			this.dataGridViewServers.RowHeadersVisible = false;
			this.dataGridViewServers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridViewServers.Size = new System.Drawing.Size(512, 175);
			this.dataGridViewServers.TabIndex = 16;
			this.dataGridViewServers.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewServers_CellContentClick);
			this.dataGridViewServers.SelectionChanged += new System.EventHandler(this.dataGridViewServers_SelectionChanged);
			// 
			// ColumnSelect
			// 
			this.ColumnSelect.FillWeight = 15F;
			this.ColumnSelect.HeaderText = "";
			this.ColumnSelect.MinimumWidth = 25;
			this.ColumnSelect.Name = "ColumnSelect";
			this.ColumnSelect.ReadOnly = true;
			// 
			// ColumnName
			// 
			this.ColumnName.FillWeight = 99.6087F;
			this.ColumnName.HeaderText = "Computer Name";
			this.ColumnName.MinimumWidth = 40;
			this.ColumnName.Name = "ColumnName";
			this.ColumnName.ReadOnly = true;
			// 
			// ColumnOS
			// 
			this.ColumnOS.FillWeight = 99.6087F;
			this.ColumnOS.HeaderText = "Operating System";
			this.ColumnOS.MinimumWidth = 40;
			this.ColumnOS.Name = "ColumnOS";
			this.ColumnOS.ReadOnly = true;
			// 
			// ColumnVirtualization
			// 
			this.ColumnVirtualization.FillWeight = 99.6087F;
			this.ColumnVirtualization.HeaderText = "Virtualization Software";
			this.ColumnVirtualization.MinimumWidth = 40;
			this.ColumnVirtualization.Name = "ColumnVirtualization";
			this.ColumnVirtualization.ReadOnly = true;
			// 
			// labelText
			// 
			this.labelText.AutoSize = true;
			this.labelText.Location = new System.Drawing.Point(12, 11);
			this.labelText.Name = "labelText";
			this.labelText.Size = new System.Drawing.Size(143, 13);
			this.labelText.TabIndex = 15;
			this.labelText.Text = "Select servers for monitoring:";
			// 
			// waitProgressComponent1
			// 
			this.waitProgressComponent1.ActiveButtons = WaitProgressComponentButtons.None;
			this.waitProgressComponent1.BackColor = System.Drawing.SystemColors.Control;
			this.waitProgressComponent1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.waitProgressComponent1.CurrentOperationName = "";
			this.waitProgressComponent1.Location = new System.Drawing.Point(94, 80);
			this.waitProgressComponent1.Name = "waitProgressComponent1";
			this.waitProgressComponent1.Size = new System.Drawing.Size(350, 73);
			this.waitProgressComponent1.TabIndex = 15;
			this.waitProgressComponent1.Visible = false;
			// 
			// SelectServersForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(539, 242);
			this.Controls.Add(this.waitProgressComponent1);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MinimumSize = new System.Drawing.Size(350, 270);
			this.Name = "SelectServersForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Hyper-V Servers";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SelectServersForm_FormClosing);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewServers)).EndInit();
			this.ResumeLayout(false);
		}

		private WaitProgressComponent waitProgressComponent1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button buttonIPDiscovery;
		private System.Windows.Forms.Button buttonADDiscovery;
		private System.Windows.Forms.Button buttonRemove;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.DataGridView dataGridViewServers;
		private System.Windows.Forms.DataGridViewCheckBoxColumn ColumnSelect;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnName;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnOS;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnVirtualization;
		private System.Windows.Forms.Label labelText;
	}
}
