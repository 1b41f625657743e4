namespace LorreTro.VirtualFirewall.CommonUIItems.RemoteInstaller
{
    partial class SelectHostsWizardPage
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
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.hostsDataGridView = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column3 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.hostsDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new System.Drawing.Point(321, 175);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 2;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Location = new System.Drawing.Point(402, 175);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 3;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // hostsDataGridView
            // 
            this.hostsDataGridView.AllowUserToAddRows = false;
            this.hostsDataGridView.AllowUserToDeleteRows = false;
            this.hostsDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.hostsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.hostsDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3});
            this.hostsDataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.hostsDataGridView.Location = new System.Drawing.Point(3, 3);
            this.hostsDataGridView.Name = "hostsDataGridView";
            this.hostsDataGridView.RowHeadersVisible = false;
            this.hostsDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.hostsDataGridView.ShowEditingIcon = false;
            this.hostsDataGridView.Size = new System.Drawing.Size(474, 166);
            this.hostsDataGridView.TabIndex = 4;
            this.hostsDataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.hostsDataGridView_CellContentClick);
            this.hostsDataGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.hostsDataGridView_CellMouseDown);
            this.hostsDataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.hostsDataGridView_CellValueChanged);
            this.hostsDataGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.hostsDataGridView_CurrentCellDirtyStateChanged);
            this.hostsDataGridView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.hostsDataGridView_MouseUp);
            // 
            // Column1
            // 
            this.Column1.HeaderText = "Target host";
            this.Column1.MinimumWidth = 180;
            this.Column1.Name = "Column1";
            // 
            // Column2
            // 
            this.Column2.HeaderText = "Service logon account";
            this.Column2.MinimumWidth = 190;
            this.Column2.Name = "Column2";
            // 
            // Column3
            // 
            this.Column3.HeaderText = "Allow auto-reboot";
            this.Column3.MinimumWidth = 95;
            this.Column3.Name = "Column3";
            // 
            // SelectHostsWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.hostsDataGridView);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonAdd);
            this.Name = "SelectHostsWizardPage";
            this.Size = new System.Drawing.Size(480, 311);
            ((System.ComponentModel.ISupportInitialize)(this.hostsDataGridView)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.DataGridView hostsDataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Column3;
    }
}
