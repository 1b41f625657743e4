/*
 * Lets the user view and change remote install settings for a list of servers. The constructor
 * fills a details list from the given settings objects and builds a context menu whose items edit
 * the install credentials, service credentials, data source or WFP audit flag of every selected
 * row. Each edit writes into the settings objects held in the row Tags, then rebuilds the whole
 * list from those same objects so the grid matches them. The mouse-down handler has to run before
 * the menu opens, because it sets the audit item's text, which the audit handler later reads to
 * choose between on and off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.CommonHelpers.CommonData;

namespace LorreTro.CommonHelpers.Installer
{
    /// <summary>
    /// Shows one row per server. Each row's Tag holds the RemoteInstallerSettings object that the
    /// context-menu actions change in place, and RemoteServersSettings returns those same objects
    /// in row order.
    /// </summary>
    public class RemoteInstallParametersForm : Form
    {
        /// <summary>
        /// One placeholder is shared by the data source, install credentials and service
        /// credentials columns, so a null in any of them shows the same text.
        /// </summary>
        const string DefaultParameterText = "default";
        /// <summary>
        /// Both texts are written to WFPAuditItem.Text by the mouse-down handler. The audit handler
        /// compares only against the enable text, ignoring case, so any other text means disable.
        /// </summary>
        const string DisableWFPMenuItemName = "Disable WFP audit";
        const string EnableWFPMenuItemName = "Enable WFP audit";
        private System.ComponentModel.IContainer components;

        private ListView listViewServers;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private Button buttonOK;
        private Button buttonCancel;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader4;
        /// <summary>
        /// This menu is built in the constructor but is only attached to the list by the mouse-down
        /// handler, so it never opens over empty space.
        /// </summary>
        private ContextMenu ServerContextMenu;
        private MenuItem WFPAuditItem;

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
            this.listViewServers = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listViewServers
            // 
            this.listViewServers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5});
            this.listViewServers.FullRowSelect = true;
            this.listViewServers.Location = new System.Drawing.Point(12, 12);
            this.listViewServers.Name = "listViewServers";
            this.listViewServers.Size = new System.Drawing.Size(860, 138);
            this.listViewServers.TabIndex = 0;
            this.listViewServers.UseCompatibleStateImageBehavior = false;
            this.listViewServers.View = System.Windows.Forms.View.Details;
            this.listViewServers.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listViewServers_MouseDown);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 200;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Enable WFP Audit";
            this.columnHeader2.Width = 150;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Data Source";
            this.columnHeader3.Width = 150;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Install Credentials";
            this.columnHeader4.Width = 150;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Service Credentials";
            this.columnHeader5.Width = 150;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(286, 156);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(524, 156);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // RemoteInstallParametersForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(884, 190);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.listViewServers);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RemoteInstallParametersForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Remote Install Parameters";
            this.ResumeLayout(false);

        }

        #endregion
        public RemoteInstallParametersForm(IEnumerable<RemoteInstallerSettings> serversParametersList)
        {
            // Has to come first, because FillServersList adds rows to listViewServers, which is
            // only created here.
            InitializeComponent();

            // The rows hold the caller's objects directly, so each later edit is visible through
            // them.
            FillServersList(serversParametersList);

            ServerContextMenu = new ContextMenu();
            MenuItem editCredentialsItem = new MenuItem ("Edit credentials", EditCredentialsEventHandler);
            MenuItem editServiceCredentialsItem = new MenuItem("Edit service credentials", EditServiceCredentialsEventHandler);
            MenuItem editDatasourceItem = new MenuItem("Edit data source", EditDatasourceEventHandler);
            // The text of this item is switched between enable and disable in MouseDown.
            // ChangeWFPStateEventHandler reads that text to pick the action.
            WFPAuditItem = new MenuItem(EnableWFPMenuItemName, ChangeWFPStateEventHandler);

            ServerContextMenu.MenuItems.Add(editCredentialsItem);
            ServerContextMenu.MenuItems.Add(editServiceCredentialsItem);
            ServerContextMenu.MenuItems.Add(editDatasourceItem);
            ServerContextMenu.MenuItems.Add(WFPAuditItem);
        }

        /// <summary>
        /// Does nothing visible when no row is selected, apart from rebuilding the list.
        /// </summary>
        void ChangeWFPStateEventHandler(object sender, EventArgs e)
        {
            // The action follows the row that was under the pointer when the menu opened, but it
            // is applied to every selected row. Example: right-clicking a row with audit on while
            // two rows are selected turns audit off for both.
            if (string.Compare(EnableWFPMenuItemName, WFPAuditItem.Text, true) == 0 )
            {
                foreach (ListViewItem item in listViewServers.SelectedItems)
                {
                    RemoteInstallerSettings settings = (RemoteInstallerSettings)item.Tag;

                    // Writes through the Tag reference, so the change is kept in the settings
                    // object rather than only in the displayed text.
                    settings.EnableWFPAudit = true;
                }
            }
            else
            {
                foreach (ListViewItem item in listViewServers.SelectedItems)
                {
                    RemoteInstallerSettings settings = (RemoteInstallerSettings)item.Tag;

                    settings.EnableWFPAudit = false;
                }
            }
            // Rebuilds every row from the Tag objects so the new values show. Clearing the items
            // also clears the selection.
            FillServersList(GetAllServersSettings());
        }

        /// <summary>
        /// Edits the management service credentials of all selected servers at once. Nothing
        /// happens if no row is selected.
        /// </summary>
        void EditServiceCredentialsEventHandler(object sender, EventArgs e)
        {
            try
            {
                // The dialog is created before the selection is checked, and it is simply not
                // shown when nothing is selected.
                ServiceAccountForm sform = new ServiceAccountForm();
                List<RemoteInstallerSettings> selectedServers = GetSelectedServers();
                if (selectedServers.Count !=  0)
                {
                    // The dialog is prefilled only when all selected servers share the user name
                    // (case-insensitive) and password (case-sensitive). Otherwise it opens blank.
                    bool credentialsEqual = true;

                    foreach (RemoteInstallerSettings currentServerSettings in selectedServers)
                    {
                        // Each server is compared against the whole list, so any mismatch is
                        // already found on the first server and the break ends the scan.
                        if (selectedServers.Exists(o => CredentialsDiffer(o.ManagementServiceCredentials, currentServerSettings.ManagementServiceCredentials)))
                        {
                            credentialsEqual = false;
                            break;
                        }
                    }
                    // First is valid here because the list is not empty. If every server's
                    // credentials are null they count as equal, but the null check still leaves
                    // the dialog blank.
                    if (credentialsEqual && selectedServers.First<RemoteInstallerSettings>().ManagementServiceCredentials != null)
                    {
                        ServerCredentials creds = selectedServers.First<RemoteInstallerSettings>().ManagementServiceCredentials;
                        sform.UserName = creds.UserName;
                        sform.Password = creds.Password;
                    }

                    // When the dialog is cancelled, no server is changed and the list is not
                    // rebuilt.
                    if (sform.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                    {
                        foreach (RemoteInstallerSettings item in selectedServers)
                        {
                            // Each server receives its own new ServerCredentials instance.
                            item.ManagementServiceCredentials = new ServerCredentials(sform.UserName, sform.Password);
                        }
                        // Rebuilding shows the new user names. The password is never shown in the
                        // grid.
                        FillServersList(GetAllServersSettings());

                    }
                }

            }
            catch (Exception ex)
            {
                // The error is passed to the policy and shown, and the parameters dialog stays
                // open.
                ExceptionPolicy.HandleException(ex);
                MessageBox.Show(string.Format("Exception occurred while performing action. Details: {0}", ex.Message), AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
        /// <summary>
        /// Same flow as the service credentials, applied to the install connection credentials.
        /// </summary>
        void EditCredentialsEventHandler(object sender, EventArgs e)
        {
            try
            {
                ServiceAccountForm sform = new ServiceAccountForm();
                List<RemoteInstallerSettings> selectedServers = GetSelectedServers();
                if (selectedServers.Count != 0)
                {
                    bool credentialsEqual = true;

                    foreach (RemoteInstallerSettings currentServerSettings in selectedServers)
                    {
                        if (selectedServers.Exists(o => CredentialsDiffer(o.ConnectionSettings, currentServerSettings.ConnectionSettings)))
                        {
                            credentialsEqual = false;
                            break;
                        }
                    }
                    if (credentialsEqual && selectedServers.First<RemoteInstallerSettings>().ConnectionSettings != null)
                    {
                        ServerCredentials creds = selectedServers.First<RemoteInstallerSettings>().ConnectionSettings;
                        sform.UserName = creds.UserName;
                        sform.Password = creds.Password;
                    }

                    if (sform.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                    {
                        foreach (RemoteInstallerSettings item in selectedServers)
                        {
                            // Overwrites the install credentials of every selected server,
                            // including any that had different credentials before.
                            item.ConnectionSettings = new ServerCredentials(sform.UserName, sform.Password);
                        }
                        FillServersList(GetAllServersSettings());

                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
                MessageBox.Show(string.Format("Exception occurred while performing action. Details: {0}", ex.Message), AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Unlike the credential editors, this one compares data sources with the != operator, not
        /// with CredentialsDiffer.
        /// </summary>
        void EditDatasourceEventHandler(object sender, EventArgs e)
        {
            try
            {
                List<RemoteInstallerSettings> selectedServers = GetSelectedServers();
                if (selectedServers.Count != 0)
                {
                    bool dbsettingsEqual = true;

                    foreach (RemoteInstallerSettings currentServerSettings in selectedServers)
                    {
                        // Two servers whose settings are both null count as equal here, so the
                        // dialog then receives null.
                        if ( selectedServers.Exists(o => o.DBConnectionSettings != currentServerSettings.DBConnectionSettings ) )
                        {
                            dbsettingsEqual = false;
                            break;
                        }
                    }

                    // When the selected servers differ, null is passed and the dialog starts with
                    // the compact option checked.
                    DataSourceSettingsForm form = new DataSourceSettingsForm( dbsettingsEqual ? selectedServers.First<RemoteInstallerSettings>().DBConnectionSettings : null );
                    if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        DatabaseConnectionSettings dbsettings = form.DBSettings;

                        // The selection is read again after the modal dialog closes. Nothing in
                        // this form changes it while the dialog is open, so this is the same set
                        // as before.
                        IEnumerable<RemoteInstallerSettings> allSelectedServers = GetSelectedServers();
                        foreach (RemoteInstallerSettings item in allSelectedServers)
                        {
                            // All selected servers share the one settings instance returned by the
                            // dialog.
                            item.DBConnectionSettings = dbsettings;
                        }

                        FillServersList(GetAllServersSettings());
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
                MessageBox.Show(string.Format("Exception occurred while performing action. Details: {0}", ex.Message), AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Builds a new list in SelectedItems order, holding the Tag objects themselves, so changes
        /// to its elements reach the rows.
        /// </summary>
        private List<RemoteInstallerSettings> GetSelectedServers()
        {
            List<RemoteInstallerSettings> servers = new List<RemoteInstallerSettings>();

            foreach (ListViewItem item in listViewServers.SelectedItems)
            {
                servers.Add((RemoteInstallerSettings)item.Tag);
            }

            return servers;
        }
        /// <summary>
        /// Treats two nulls as equal and exactly one null as different. Example: ("Admin","Pw") and
        /// ("admin","Pw") are the same; ("Admin","Pw") and ("Admin","pw") differ, because only the
        /// user name ignores case.
        /// </summary>
        private static bool CredentialsDiffer(ServerCredentials a, ServerCredentials b)
        {
            if (a == null || b == null)
            {
                // When a is null and b is not, this returns true. When both are null, it returns
                // false.
                return !(a == null && b == null);
            }
            return string.Compare(a.UserName, b.UserName, true) != 0 ||
                   string.Compare(a.Password, b.Password, false) != 0;
        }
        /// <summary>
        /// Returns the rows' Tag objects in display order. Because every edit rebuilds the list
        /// from this, the order stays as the constructor first received it.
        /// </summary>
        private List<RemoteInstallerSettings> GetAllServersSettings()
        {
            List<RemoteInstallerSettings> servers = new List<RemoteInstallerSettings>();

            foreach (ListViewItem item in listViewServers.Items)
            {
                servers.Add((RemoteInstallerSettings)item.Tag);
            }

            return servers;
        }

        /// <summary>
        /// Null settings are shown as "default". The Tag keeps the settings object so edits survive
        /// a rebuild.
        /// </summary>
        private void FillServersList(IEnumerable<RemoteInstallerSettings> serversList)
        {
            // Clearing first stops a rebuild from adding each server twice.
            listViewServers.Items.Clear();

            foreach (RemoteInstallerSettings settings in serversList)
            {
                // Throws if the sequence holds a null entry, since ServerName is read with no
                // check.
                ListViewItem item = new ListViewItem( settings.ServerName );
                item.SubItems.Add( settings.EnableWFPAudit ? "Yes" : "No");
                // The data source column shows whatever the settings object's ToString returns.
                item.SubItems.Add(settings.DBConnectionSettings == null ? DefaultParameterText : settings.DBConnectionSettings.ToString());
                // The credential columns show the user name only.
                item.SubItems.Add(settings.ConnectionSettings == null ? DefaultParameterText : settings.ConnectionSettings.UserName);
                item.SubItems.Add(settings.ManagementServiceCredentials == null ? DefaultParameterText : settings.ManagementServiceCredentials.UserName);
                item.Tag = settings;
                listViewServers.Items.Add(item);
            }
        }

        /// <summary>
        /// Runs on every mouse press, before a right-click menu appears, so the audit item text
        /// matches the row under the pointer. Pressing on empty space removes the menu.
        /// </summary>
        private void listViewServers_MouseDown(object sender, MouseEventArgs e)
        {
            // GetItemAt returns null when the press lands below the last row or outside any item.
            ListViewItem item = listViewServers.GetItemAt(e.X, e.Y);

            if (item != null)
            {
                RemoteInstallerSettings settings = (RemoteInstallerSettings)item.Tag;
                // The text follows the row under the pointer, not the selection. A mixed selection
                // therefore gets whichever action that one row suggests.
                if (settings.EnableWFPAudit)
                {
                    WFPAuditItem.Text = DisableWFPMenuItemName;
                }
                else
                {
                    WFPAuditItem.Text = EnableWFPMenuItemName;
                }

                // The menu is attached on the press itself, so the right-click that follows opens
                // it over the row.
                listViewServers.ContextMenu = ServerContextMenu;
            }
            else
            {
                listViewServers.ContextMenu = null;
            }
        }

        /// <summary>
        /// Each read returns a new list holding the same edited objects. Edits are applied as they
        /// are made, so this property reflects them even after Cancel.
        /// </summary>
        public List<RemoteInstallerSettings> RemoteServersSettings
        {
            get
            {
                return GetAllServersSettings();
            }
        }

        /// <summary>
        /// Sets the result explicitly before closing, even though the designer already gives the
        /// button OK.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Close then ends the modal loop, and ShowDialog returns OK.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }
    }
}
