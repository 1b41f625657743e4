/*
 * A modal dialog that lets the user choose between a compact SQL Server database and an existing
 * SQL Server instance, and keeps the choice in a DatabaseConnectionSettings value. Incoming
 * settings and results from the Select dialog both pass through the private DBSettings setter,
 * which updates the radio buttons and text box to match. OK checks the instance choice, rebuilds
 * settings for the compact choice, and closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.CommonHelpers.CommonData;

namespace LorreTro.CommonHelpers.Installer
{
    public class DataSourceSettingsForm : Form
    {
        private System.ComponentModel.IContainer components;

        private Button buttonOK;
        private Button buttonCancel;
        private RadioButton radioButtonSQLCompact;
        private RadioButton radioButtonSQLInstance;
        private TextBox textBoxSQLInstance;
        private Button buttonFind;

        private DatabaseConnectionSettings _DBSettings;
        
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.radioButtonSQLCompact = new System.Windows.Forms.RadioButton();
            this.radioButtonSQLInstance = new System.Windows.Forms.RadioButton();
            this.textBoxSQLInstance = new System.Windows.Forms.TextBox();
            this.buttonFind = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(42, 133);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(210, 133);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // radioButtonSQLCompact
            // 
            this.radioButtonSQLCompact.AutoSize = true;
            this.radioButtonSQLCompact.Checked = true;
            this.radioButtonSQLCompact.Location = new System.Drawing.Point(12, 31);
            this.radioButtonSQLCompact.Name = "radioButtonSQLCompact";
            this.radioButtonSQLCompact.Size = new System.Drawing.Size(144, 17);
            this.radioButtonSQLCompact.TabIndex = 2;
            this.radioButtonSQLCompact.TabStop = true;
            this.radioButtonSQLCompact.Text = "MS SQL Server Compact";
            this.radioButtonSQLCompact.UseVisualStyleBackColor = true;
            this.radioButtonSQLCompact.CheckedChanged += new System.EventHandler(this.radioButtonSQLCompact_CheckedChanged);
            // 
            // radioButtonSQLInstance
            // 
            this.radioButtonSQLInstance.AutoSize = true;
            this.radioButtonSQLInstance.Location = new System.Drawing.Point(12, 70);
            this.radioButtonSQLInstance.Name = "radioButtonSQLInstance";
            this.radioButtonSQLInstance.Size = new System.Drawing.Size(181, 17);
            this.radioButtonSQLInstance.TabIndex = 3;
            this.radioButtonSQLInstance.Text = "Existing MS SQL Server instance";
            this.radioButtonSQLInstance.UseVisualStyleBackColor = true;
            // 
            // textBoxSQLInstance
            // 
            this.textBoxSQLInstance.Enabled = false;
            this.textBoxSQLInstance.Location = new System.Drawing.Point(42, 93);
            this.textBoxSQLInstance.Name = "textBoxSQLInstance";
            this.textBoxSQLInstance.Size = new System.Drawing.Size(181, 20);
            this.textBoxSQLInstance.TabIndex = 4;
            // 
            // buttonFind
            // 
            this.buttonFind.Enabled = false;
            this.buttonFind.Location = new System.Drawing.Point(230, 91);
            this.buttonFind.Name = "buttonFind";
            this.buttonFind.Size = new System.Drawing.Size(75, 23);
            this.buttonFind.TabIndex = 5;
            this.buttonFind.Text = "Select";
            this.buttonFind.UseVisualStyleBackColor = true;
            this.buttonFind.Click += new System.EventHandler(this.buttonFind_Click);
            // 
            // DataSourceSettingsForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(326, 180);
            this.Controls.Add(this.buttonFind);
            this.Controls.Add(this.textBoxSQLInstance);
            this.Controls.Add(this.radioButtonSQLInstance);
            this.Controls.Add(this.radioButtonSQLCompact);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataSourceSettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Data Source";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        public DataSourceSettingsForm()
            : this (null)
        {
        }

        public DataSourceSettingsForm( DatabaseConnectionSettings settings )
        {
            InitializeComponent();

            // This runs after InitializeComponent because the setter writes to controls that don't
            // exist before that call. A null argument leaves the designer default, with the
            // compact option checked.
            DBSettings = settings;
        }

        public DatabaseConnectionSettings DBSettings
        {
            get
            {
                DatabaseConnectionSettings settings = _DBSettings;
                if (settings == null)
                {
                    settings = new DatabaseConnectionSettings();
                    settings.Provider = "System.Data.SqlServerCe.4.0";
                }

                return _DBSettings;
            }

            private set
            {
                _DBSettings = value;
                if (_DBSettings != null)
                {
                    if (_DBSettings.IsCompact)
                    {
                        radioButtonSQLCompact.Checked = true;
                    }
                    else
                    {
                        // Settings that are not compact select the instance option and show their
                        // ToString text in the disabled text box.
                        radioButtonSQLInstance.Checked = true;
                        textBoxSQLInstance.Text = _DBSettings.ToString();
                    }
                }
            }
        }

        private void buttonFind_Click(object sender, EventArgs e)
        {
            SQLInstanceSettingsDlg dlg = new SQLInstanceSettingsDlg();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DatabaseConnectionSettings settings = dlg.DBConnectonSettings;

                // Going through the setter keeps the controls in step with the new settings. If
                // the user cancels, the previous settings stay.
                DBSettings = settings;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (radioButtonSQLInstance.Checked)
            {
                // The instance option is accepted only when stored settings have IsCompact false.
                // Otherwise the method returns without setting DialogResult, so the dialog stays
                // open.
                if (DBSettings == null || DBSettings.IsCompact)
                {
                    MessageBox.Show("Please select SQL Instance to use.");
                    return;
                }

            }

            // The compact choice always discards stored settings and starts fresh, with only the
            // compact provider set.
            if (radioButtonSQLCompact.Checked)
            {
                _DBSettings = new DatabaseConnectionSettings();
                _DBSettings.Provider = "System.Data.SqlServerCe.4.0";
            }

            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void radioButtonSQLCompact_CheckedChanged(object sender, EventArgs e)
        {
            // The two radio buttons share a container and switch each other, so this handler fires
            // on either change and enables Select only while the instance option is checked.
            buttonFind.Enabled = radioButtonSQLInstance.Checked;
        }

    }
}
