/*
 * Collects a SQL Server instance name and authentication mode, and closes with OK only after a
 * test connection to that instance succeeds. Events from the instance combo box, the
 * authentication list and the user name box all call UpdateState, which enables the credential
 * fields and the OK button. Find adds discovered names to the sqlInstances list, which is bound to
 * the combo box. Test and OK both build settings through DBConnectonSettings, impersonate, call
 * TestConnection and then revert.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace LorreTro.CommonHelpers.Installer
{
    /// <summary>
    /// Asks for a SQL Server instance and login and checks the connection before closing with OK.
    /// </summary>
    public class SQLInstanceSettingsDlg : Form
    {
        private static readonly string[] authenticationTypes = new string[] { "Windows Authentication", "SQL Server Authentication" };
        /// <summary>
        /// Backing list for the instance combo box, owned by this dialog; only Find adds to it and
        /// nothing removes entries.
        /// </summary>
        private readonly List<string> sqlInstances;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Label instanceLabel;
        private System.Windows.Forms.ComboBox SQLInstanceList;
        private System.Windows.Forms.Label authenticationLabel;
        private System.Windows.Forms.ComboBox authenticationList;
        private System.Windows.Forms.Label userNameLabel;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox userNameText;
        private System.Windows.Forms.TextBox passwordText;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.GroupBox gbxSeparator;
        private System.Windows.Forms.Label lConfigureInstance;
        private System.Windows.Forms.Button butFindExistingInstance;
        private System.Windows.Forms.PictureBox pbx;
        private System.Windows.Forms.Label lNote;
        private System.Windows.Forms.Button testConnectionButton;

        /// <summary>
        /// Disposes the component container only on an explicit Dispose, not from the finalizer;
        /// base.Dispose then releases the form and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls and wires their events. AcceptButton makes Enter raise
        /// the OK click only while OK is enabled, and Esc maps to Cancel. The password box has no
        /// handler because the password never affects the OK state.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SQLInstanceSettingsDlg));
            this.okButton = new System.Windows.Forms.Button();
            this.instanceLabel = new System.Windows.Forms.Label();
            this.SQLInstanceList = new System.Windows.Forms.ComboBox();
            this.authenticationLabel = new System.Windows.Forms.Label();
            this.authenticationList = new System.Windows.Forms.ComboBox();
            this.userNameLabel = new System.Windows.Forms.Label();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.userNameText = new System.Windows.Forms.TextBox();
            this.passwordText = new System.Windows.Forms.TextBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.gbxSeparator = new System.Windows.Forms.GroupBox();
            this.lConfigureInstance = new System.Windows.Forms.Label();
            this.butFindExistingInstance = new System.Windows.Forms.Button();
            this.pbx = new System.Windows.Forms.PictureBox();
            this.lNote = new System.Windows.Forms.Label();
            this.testConnectionButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbx)).BeginInit();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(152, 228);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 22);
            this.okButton.TabIndex = 11;
            this.okButton.Text = "&OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // instanceLabel
            // 
            this.instanceLabel.AutoSize = true;
            this.instanceLabel.Location = new System.Drawing.Point(16, 86);
            this.instanceLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.instanceLabel.Name = "instanceLabel";
            this.instanceLabel.Size = new System.Drawing.Size(82, 13);
            this.instanceLabel.TabIndex = 1;
            this.instanceLabel.Text = "Instance Name:";
            // 
            // SQLInstanceList
            // 
            this.SQLInstanceList.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.SQLInstanceList.FormattingEnabled = true;
            this.SQLInstanceList.Location = new System.Drawing.Point(105, 83);
            this.SQLInstanceList.Margin = new System.Windows.Forms.Padding(2);
            this.SQLInstanceList.Name = "SQLInstanceList";
            this.SQLInstanceList.Size = new System.Drawing.Size(263, 21);
            this.SQLInstanceList.TabIndex = 2;
            this.SQLInstanceList.SelectedValueChanged += new System.EventHandler(this.SQLInstanceList_SelectedValueChanged);
            this.SQLInstanceList.TextUpdate += new System.EventHandler(this.SQLInstanceList_TextUpdate);
            // 
            // authenticationLabel
            // 
            this.authenticationLabel.AutoSize = true;
            this.authenticationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.authenticationLabel.Location = new System.Drawing.Point(16, 117);
            this.authenticationLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.authenticationLabel.Name = "authenticationLabel";
            this.authenticationLabel.Size = new System.Drawing.Size(78, 13);
            this.authenticationLabel.TabIndex = 4;
            this.authenticationLabel.Text = "Authentication:";
            // 
            // authenticationList
            // 
            this.authenticationList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.authenticationList.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.authenticationList.FormattingEnabled = true;
            this.authenticationList.Location = new System.Drawing.Point(105, 114);
            this.authenticationList.Margin = new System.Windows.Forms.Padding(2);
            this.authenticationList.Name = "authenticationList";
            this.authenticationList.Size = new System.Drawing.Size(263, 21);
            this.authenticationList.TabIndex = 5;
            this.authenticationList.SelectedIndexChanged += new System.EventHandler(this.authenticationList_SelectedIndexChanged);
            // 
            // userNameLabel
            // 
            this.userNameLabel.AutoSize = true;
            this.userNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.userNameLabel.Location = new System.Drawing.Point(37, 147);
            this.userNameLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new System.Drawing.Size(63, 13);
            this.userNameLabel.TabIndex = 6;
            this.userNameLabel.Text = "&User Name:";
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.passwordLabel.Location = new System.Drawing.Point(37, 176);
            this.passwordLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(56, 13);
            this.passwordLabel.TabIndex = 8;
            this.passwordLabel.Text = "&Password:";
            // 
            // userNameText
            // 
            this.userNameText.Location = new System.Drawing.Point(123, 145);
            this.userNameText.Margin = new System.Windows.Forms.Padding(2);
            this.userNameText.Name = "userNameText";
            this.userNameText.Size = new System.Drawing.Size(244, 20);
            this.userNameText.TabIndex = 7;
            this.userNameText.TextChanged += new System.EventHandler(this.userNameText_TextChanged);
            // 
            // passwordText
            // 
            this.passwordText.Location = new System.Drawing.Point(123, 174);
            this.passwordText.Margin = new System.Windows.Forms.Padding(2);
            this.passwordText.Name = "passwordText";
            this.passwordText.Size = new System.Drawing.Size(244, 20);
            this.passwordText.TabIndex = 9;
            this.passwordText.UseSystemPasswordChar = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(233, 228);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 22);
            this.cancelButton.TabIndex = 12;
            this.cancelButton.Text = "&Cancel";
            // 
            // gbxSeparator
            // 
            this.gbxSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbxSeparator.Location = new System.Drawing.Point(0, 206);
            this.gbxSeparator.Margin = new System.Windows.Forms.Padding(0);
            this.gbxSeparator.Name = "gbxSeparator";
            this.gbxSeparator.Padding = new System.Windows.Forms.Padding(0);
            this.gbxSeparator.Size = new System.Drawing.Size(424, 3);
            this.gbxSeparator.TabIndex = 10;
            this.gbxSeparator.TabStop = false;
            // 
            // lConfigureInstance
            // 
            this.lConfigureInstance.AutoSize = true;
            this.lConfigureInstance.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lConfigureInstance.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lConfigureInstance.Location = new System.Drawing.Point(10, 11);
            this.lConfigureInstance.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lConfigureInstance.Name = "lConfigureInstance";
            this.lConfigureInstance.Size = new System.Drawing.Size(228, 13);
            this.lConfigureInstance.TabIndex = 0;
            this.lConfigureInstance.Text = "Configure SQL Server Instance Access";
            // 
            // butFindExistingInstance
            // 
            this.butFindExistingInstance.Location = new System.Drawing.Point(373, 82);
            this.butFindExistingInstance.Margin = new System.Windows.Forms.Padding(2);
            this.butFindExistingInstance.Name = "butFindExistingInstance";
            this.butFindExistingInstance.Size = new System.Drawing.Size(38, 22);
            this.butFindExistingInstance.TabIndex = 3;
            this.butFindExistingInstance.Text = "Find";
            this.butFindExistingInstance.UseVisualStyleBackColor = true;
            this.butFindExistingInstance.Click += new System.EventHandler(this.butFindExistingInstance_Click);
            // 
            // pbx
            // 
            this.pbx.Location = new System.Drawing.Point(16, 29);
            this.pbx.Margin = new System.Windows.Forms.Padding(0);
            this.pbx.Name = "pbx";
            this.pbx.Size = new System.Drawing.Size(18, 20);
            this.pbx.TabIndex = 13;
            this.pbx.TabStop = false;
            // 
            // lNote
            // 
            this.lNote.Location = new System.Drawing.Point(39, 29);
            this.lNote.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lNote.Name = "lNote";
            this.lNote.Size = new System.Drawing.Size(370, 47);
            this.lNote.TabIndex = 14;
            this.lNote.Text = resources.GetString("lNote.Text");
            // 
            // testConnectionButton
            // 
            this.testConnectionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.testConnectionButton.Location = new System.Drawing.Point(314, 228);
            this.testConnectionButton.Name = "testConnectionButton";
            this.testConnectionButton.Size = new System.Drawing.Size(95, 22);
            this.testConnectionButton.TabIndex = 15;
            this.testConnectionButton.Text = "Test connection";
            this.testConnectionButton.UseVisualStyleBackColor = true;
            this.testConnectionButton.Click += new System.EventHandler(this.testConnectionButton_Click);
            // 
            // SQLInstanceSettingsDlg
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(422, 273);
            this.ControlBox = false;
            this.Controls.Add(this.testConnectionButton);
            this.Controls.Add(this.lNote);
            this.Controls.Add(this.pbx);
            this.Controls.Add(this.butFindExistingInstance);
            this.Controls.Add(this.lConfigureInstance);
            this.Controls.Add(this.gbxSeparator);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.passwordText);
            this.Controls.Add(this.userNameText);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.userNameLabel);
            this.Controls.Add(this.authenticationList);
            this.Controls.Add(this.authenticationLabel);
            this.Controls.Add(this.SQLInstanceList);
            this.Controls.Add(this.instanceLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SQLInstanceSettingsDlg";
            this.Padding = new System.Windows.Forms.Padding(9);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Project Setup";
            ((System.ComponentModel.ISupportInitialize)(this.pbx)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        /// <summary>
        /// InitializeComponent must run first so the controls exist before data binding. Binding
        /// the non-empty authenticationTypes array selects index 0, so Windows Authentication is
        /// the default.
        /// </summary>
        public SQLInstanceSettingsDlg()
        {
            InitializeComponent();

            sqlInstances = new List<string>();

            // Index 0 is Windows Authentication and 1 is SQL Server Authentication; UpdateState
            // and IsWindowsAuthentication rely on that order.
            authenticationList.DataSource = authenticationTypes;
            SQLInstanceList.DataSource = sqlInstances;

            // Starts with nothing selected so the OK button stays disabled until an instance is
            // typed or picked.
            SQLInstanceList.SelectedIndex = -1;
            // Sets the enabled states explicitly once binding has finished, since the state cannot
            // be left to the events raised while binding.
            UpdateState();
        }

        private void UpdateState()
        {
            // User name and password are editable only under SQL Server Authentication.
            Boolean bSQLAuth = authenticationList.SelectedIndex > 0;
            userNameLabel.Enabled = bSQLAuth;
            passwordLabel.Enabled = bSQLAuth;
            userNameText.Enabled = bSQLAuth;
            passwordText.Enabled = bSQLAuth;

            // OK requires an instance name, plus a user name under SQL Server Authentication; the
            // password may be empty.
            bool okState = (!bSQLAuth || userNameText.Text.Length > 0);
            // For example, under SQL Server Authentication with user "sa" and an empty instance,
            // okState is true but OK stays disabled until an instance name is entered.
            okButton.Enabled = okState && SQLInstanceList.Text.Length > 0;
        }

        /// <summary>
        /// Returns the combo box text, so a typed name that is not in the list is accepted as well.
        /// </summary>
        public string SQLInstance
        {
          get { return SQLInstanceList.Text; }
        }

        public bool IsWindowsAuthentication
        {
            get
            {
                return authenticationList.SelectedIndex == 0;
            }
        }

        public string UserName
        {
            get
            {
                return userNameText.Text;
            }
        }

        public string Password
        {
            get
            {
                return passwordText.Text;
            }
        }

        private void authenticationList_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void SQLInstanceList_TextUpdate(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void userNameText_TextChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void butFindExistingInstance_Click(object sender, EventArgs e)
        {
            string[] instanceNames = null;

            // The previous cursor is saved and then restored in the finally block, so the wait
            // cursor goes away even when discovery throws.
            var ci = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // Any failure during discovery is treated as finding no instances.
                instanceNames = LorreTro.Helpers.NativeMethods.GetServers();
            }
            catch
            {
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = ci;
            }

            // When nothing is found, the existing list and combo box contents are left as they
            // were.
            if (instanceNames == null || instanceNames.Length == 0)
            {
                MessageBox.Show("There are no SQL instances discovered on this computer. Please install Microsoft SQL Express or Microsoft SQL Server.");
                return;
            }

            foreach (string instanceName in instanceNames)
            {
                // Adds only names not already listed, so repeated searches or typed entries do not
                // duplicate.
                if (!sqlInstances.Contains(instanceName))
                {
                    sqlInstances.Add(instanceName);
                }
            }

            // Refresh combo box items
            SQLInstanceList.DataSource = null;
            // The list is the same object each time, so the binding is cleared and set again to
            // make the combo box show the new entries.
            SQLInstanceList.Items.Clear();
            SQLInstanceList.DataSource = sqlInstances;
        }

        private void SQLInstanceList_SelectedValueChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void testConnectionButton_Click(object sender, EventArgs e)
        {
            var ci = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            // The settings are captured once, so both messages name the same instance that was
            // tested.
            var cs = DBConnectonSettings;

            // The connection test runs under the identity set here and is undone by Revert below;
            // an exception from TestConnection would skip the revert and cursor reset.
            UserRights.ImpersonateAsNonSystem();

            if (!InstallDatabaseHelper.TestConnection(cs))
            {
                MessageBox.Show(string.Format("Cannot connect to {0}.", cs.InstanceName));
            }
            else
            {
                MessageBox.Show(string.Format("Successfully connected to {0}.", cs.InstanceName));
            }

            UserRights.Revert();

            System.Windows.Forms.Cursor.Current = ci;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            var ci = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            var cs = DBConnectonSettings;

            UserRights.ImpersonateAsNonSystem();

            if (!InstallDatabaseHelper.TestConnection(cs))
            {
                // On failure DialogResult stays unset, so the dialog remains open.
                MessageBox.Show(string.Format("Cannot connect to {0}.", cs.InstanceName));
            }
            else
            {
                // The dialog closes with OK only after a successful connection test; on failure it
                // stays open for correction.
                DialogResult = DialogResult.OK;
                UserRights.Revert();
                // Close does not end this handler; execution continues below, where the cursor is
                // restored.
                Close();
            }
            UserRights.Revert();
            System.Windows.Forms.Cursor.Current = ci;
        }

        public DatabaseConnectionSettings DBConnectonSettings
        {
            get
            {
                // A new settings object is built on every read from the current control values;
                // credentials are filled in only for SQL Server Authentication.
                var dcs = new DatabaseConnectionSettings();
                // The provider is fixed, so the dialog only ever produces SqlClient settings.
                dcs.Provider = "System.Data.SqlClient";
                dcs.InstanceName = SQLInstance;
                dcs.IntegratedSecurity = IsWindowsAuthentication;
                // Under Windows Authentication, UserName and Password keep their defaults, so text
                // left in the disabled boxes is not passed on.
                if (!dcs.IntegratedSecurity)
                {
                    dcs.UserName = UserName;
                    dcs.Password = Password;
                }
                return dcs;
             }
        }
    }
}
