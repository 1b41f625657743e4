/*
 * Lets the user build the list of hosts for a remote service install and publishes it to the
 * wizard when moving on. HostsToInstall is the single authority: the Add and Remove buttons and
 * the two context-menu edits change it, then RefreshHostsList rebuilds every grid row from it and
 * stores each settings object in its row's Tag, so that selection, validation and checkbox edits
 * reach the object directly. Grid columns are addressed by index: 0 is the host and install
 * account, 1 is the service account and 2 is the auto-reboot checkbox. OnBeforeNext refuses to
 * advance until each host has a service logon user name, then stores the list under
 * "HostsSettings".
 */
using System;
using System.Windows.Forms;
using LorreTro.VirtualFirewall.CommonUIItems.Wizard.Pages;
using LorreTro.VirtualFirewall.CommonDataTypes;
using System.Collections.Generic;
using LorreTro.VirtualFirewall.CommonHelper.RemoteInstaller;
using System.Linq;

namespace LorreTro.VirtualFirewall.CommonUIItems.RemoteInstaller
{
    /// <summary>
    /// Page used to enter target server credentials
    /// </summary>
    public partial class SelectHostsWizardPage : BasePage
    {
        /// <summary>
        /// Text displayed for server connections that use default credentials
        /// </summary>
        const string DefaultParameterText = "default";

        /// <summary>
        /// Shared by both credential edits; each edit acts on every selected row, not only on the
        /// row under the cursor.
        /// </summary>
        ContextMenu ServerContextMenu;
        /// <summary>
        /// List of servers to install management service
        /// </summary>
        List<HostServiceInstallerSettings> HostsToInstall = new List<HostServiceInstallerSettings>();

        /// <summary>
        /// Page constructor
        /// </summary>
        /// <param name="wd"></param>
        public SelectHostsWizardPage(Wizard.WizardDialog wd)
            : base(wd)
        {
           
            InitializeComponent();
           
            //Set the text to display at the top of the wizard
            ActionName = "Select target hosts";
            ActionDescription = "Select target host connection and service parameters";

            // Both items work on whatever rows are selected when clicked, which is why
            // CellMouseDown adjusts the selection on a right-click before the menu opens.
            ServerContextMenu = new ContextMenu();
            MenuItem editInstallCredentialsMenuItem = new MenuItem("Edit install credentials", new EventHandler(EditInstallCredentialsEventHandler));
            MenuItem editServiceCredentialsMenuItem = new MenuItem("Edit service credentials", new EventHandler(EditServiceCredentialsEventHandler));
            ServerContextMenu.MenuItems.Add(editInstallCredentialsMenuItem);
            ServerContextMenu.MenuItems.Add(editServiceCredentialsMenuItem);
            hostsDataGridView.ContextMenu = ServerContextMenu;
        }
        
        /// <summary>
        /// Fires before the next page is displayed
        /// </summary>
        /// <returns>true if service credentials are specified for all hosts</returns>
        public override bool OnBeforeNext()
        {
            // Starts true and can only turn false, so an empty host list passes the check and an
            // empty list is published.
            bool credentialsSpecified = true;

            base.OnBeforeNext();

             // Every row is visited rather than stopping at the first gap, so all hosts missing a
             // service account get marked at once.
             foreach (DataGridViewRow row in hostsDataGridView.Rows)
             {
                 HostServiceInstallerSettings hostInstallSettings = (HostServiceInstallerSettings)row.Tag;
                 if (hostInstallSettings.ServiceCredentials == null || String.IsNullOrEmpty(hostInstallSettings.ServiceCredentials.UserName))
                 {
                     credentialsSpecified = false;
                     // Column 1 holds the service account; the red colour lasts until
                     // RefreshHostsList rebuilds the rows, which any later edit does.
                     row.Cells[1].Style.ForeColor = System.Drawing.Color.Red;
                 }
             }

             if (!credentialsSpecified)
             {
                 MessageBox.Show("Please define service logon account for all installations.", AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
             }
             else
             {
                // Reached only when every row passed the check above.
                this["HostsSettings"] = HostsToInstall;
             }

            return credentialsSpecified;
        }

        HostConnectionSettings ManagementServerSettings
        {
            get
            {
                // Reads the value stored under "ManagementServer" for the key
                // "ManagementServerWizardPage"; the cast throws if that value has another type,
                // and it is read again each time a new host is added.
                return (HostConnectionSettings)wd["ManagementServerWizardPage"]["ManagementServer"];
            }
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            AddHostForm addHostForm = new AddHostForm();
            if (addHostForm.ShowDialog() == DialogResult.OK)
            {
                HostServiceInstallerSettings hostSettings;
                foreach (var currentHost in addHostForm.SelectedHosts)
                {
                    // Host names match without regard to case, so adding "SRV01" while "srv01" is
                    // listed updates the existing entry instead of creating a duplicate.
                    hostSettings = HostsToInstall.FirstOrDefault(o => String.Compare(o.TargetServerConnectionSettings.HostName, currentHost.HostName, true) == 0);
                    if (hostSettings == null)
                    {
                        // A new host's service account starts as the same user name and password
                        // given for connecting to it, and ManagementServerSettings must already be
                        // set in the wizard at this point.
                        hostSettings = new HostServiceInstallerSettings(currentHost, ManagementServerSettings,
                                    new ServerCredentials(currentHost.UserName, currentHost.Password, false));
                        HostsToInstall.Add(hostSettings);
                    }
                    else
                    {
                        // Re-adding a known host replaces only its connection settings; its
                        // service account and reboot choice are kept.
                        hostSettings.TargetServerConnectionSettings = currentHost;
                    }
                }
                
                RefreshHostsList();
            }
        }

        void RefreshHostsList()
        {
            // Rows are rebuilt from scratch each time, which also clears any selection and any red
            // marking left by an earlier OnBeforeNext.
            hostsDataGridView.Rows.Clear();
            DataGridViewRow newRow;

            foreach (HostServiceInstallerSettings host in HostsToInstall)
            {
                newRow = new DataGridViewRow();
                // Cells must follow the column order: display string, service user (or "Not
                // specified" when it is null or empty), then the reboot flag.
                newRow.Cells.AddRange(
                     new DataGridViewTextBoxCell() { Value = GetServerConnectionDisplayString(host.TargetServerConnectionSettings) },
                     new DataGridViewTextBoxCell() { Value = String.IsNullOrEmpty(host.ServiceCredentials.UserName) ? "Not specified" : host.ServiceCredentials.UserName },
                     new DataGridViewCheckBoxCell() { Value = host.RebootAllowed});
                // The Tag is how every other handler gets back to the settings object behind a
                // row.
                newRow.Tag = host;

                hostsDataGridView.Rows.Add(newRow);
            }

            hostsDataGridView.PerformLayout();
        }

        string GetServerConnectionDisplayString(HostConnectionSettings connectionSettings)
        {
            string output = String.Empty;
            // For example, host "srv01" with an empty user name is shown as "srv01; default".
            output = String.Format("{0}; {1}", connectionSettings.HostName, String.IsNullOrEmpty(connectionSettings.UserName) ? DefaultParameterText : connectionSettings.UserName);
            return output;
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            if (hostsDataGridView.SelectedRows != null)
            {
                HostServiceInstallerSettings hostSettings;
                foreach (DataGridViewRow selectedRow in hostsDataGridView.SelectedRows)
                {
                    hostSettings = (HostServiceInstallerSettings)selectedRow.Tag;
                    if (hostSettings != null)
                    {
                        // Removal is by reference to the Tag, so only that exact settings object
                        // leaves the list.
                        HostsToInstall.Remove(hostSettings);
                    }
                }

                RefreshHostsList();
            }
        }

        List<HostServiceInstallerSettings> GetSelectedServers()
        {
            List<HostServiceInstallerSettings> servers = new List<HostServiceInstallerSettings>();
            foreach (DataGridViewRow row in hostsDataGridView.SelectedRows)
            {
                // Collected in the grid's SelectedRows order; the credential editors prefill their
                // form from the first entry.
                servers.Add((HostServiceInstallerSettings)row.Tag);
            }

            return servers;
        }

        void EditInstallCredentialsEventHandler(object sender, EventArgs args)
        {
            try
            {
                ServiceAccountForm serviceAccountForm = new ServiceAccountForm();

                List<HostServiceInstallerSettings> selectedHosts = GetSelectedServers();

                if (selectedHosts.Count != 0)
                {
                    // Becomes false as soon as any two selected hosts differ in install user name
                    // (compared ignoring case) or in password (compared exactly).
                    bool eqaulLogonEntered = true;
                    foreach (HostServiceInstallerSettings currentServerSettings in selectedHosts)
                    {
                        if (selectedHosts.Exists((o) => { return String.Compare(o.TargetServerConnectionSettings.UserName, currentServerSettings.TargetServerConnectionSettings.UserName, true) != 0 || String.Compare(o.TargetServerConnectionSettings.Password, currentServerSettings.TargetServerConnectionSettings.Password, false) != 0; }))
                        {
                            eqaulLogonEntered = false;
                            break;
                        }
                    }

                    // The form is prefilled only when all selected hosts share one install logon;
                    // for example "Admin"/"pw" and "admin"/"pw" count as equal and prefill with
                    // the first host's "Admin", otherwise the form keeps its own defaults.
                    if (eqaulLogonEntered)
                    {
                        HostConnectionSettings firstItem = selectedHosts.First().TargetServerConnectionSettings;
                        serviceAccountForm.UserName = firstItem.UserName;
                        serviceAccountForm.Password = firstItem.Password;
                    }

                    if (serviceAccountForm.ShowDialog(this) == DialogResult.OK)
                    {
                        foreach (HostServiceInstallerSettings server in selectedHosts)
                        {
                            // The connection settings are replaced with a new object holding only
                            // the host name, Guid.Empty and the entered logon, so no other value
                            // from the old settings is carried over.
                            server.TargetServerConnectionSettings = new HostConnectionSettings(server.TargetServerConnectionSettings.HostName, Guid.Empty, serviceAccountForm.UserName, serviceAccountForm.Password);
                        }
                        RefreshHostsList();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the form or from the update is shown here instead of leaving
                // the handler; hosts already changed before the failure stay changed.
                MessageBox.Show(String.Format("Exception occurred while performing action. Details: {0}", ex.Message), AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void EditServiceCredentialsEventHandler(object sender, EventArgs args)
        {
            try
            {
                ServiceAccountForm serviceAccountForm = new ServiceAccountForm();

                List<HostServiceInstallerSettings> selectedHosts = GetSelectedServers();

                if (selectedHosts.Count != 0)
                {
                    // The same equality test as for install credentials, applied to the service
                    // logon instead.
                    bool eqaulLogonEntered = true;
                    foreach (HostServiceInstallerSettings currentServerSettings in selectedHosts)
                    {
                        if (selectedHosts.Exists((o) => { return String.Compare(o.ServiceCredentials.UserName, currentServerSettings.ServiceCredentials.UserName, true) != 0 || String.Compare(o.ServiceCredentials.Password, currentServerSettings.ServiceCredentials.Password, false) != 0; }))
                        {
                            eqaulLogonEntered = false;
                            break;
                        }
                    }

                    if (eqaulLogonEntered)
                    {
                        ServerCredentials firstItem = selectedHosts.First().ServiceCredentials;
                        serviceAccountForm.UserName = firstItem.UserName;
                        serviceAccountForm.Password = firstItem.Password;
                    }

                    if (serviceAccountForm.ShowDialog(this) == DialogResult.OK)
                    {
                        foreach (HostServiceInstallerSettings server in selectedHosts)
                        {
                            // Each host gets its own new ServerCredentials object holding the
                            // entered values.
                            server.ServiceCredentials = new ServerCredentials(serviceAccountForm.UserName, serviceAccountForm.Password, false);
                        }
                        RefreshHostsList();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Exception occurred while performing action. Details: {0}", ex.Message), AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void hostsDataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Committing at once makes a checkbox change raise CellValueChanged on the click
            // itself instead of only when the cell loses focus.
            if (hostsDataGridView.IsCurrentCellDirty)
            {
                hostsDataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void hostsDataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Skips header events (row -1) and the two text columns; only the reboot column writes
            // back.
            if (e.RowIndex != -1 && e.ColumnIndex == 2)
            {
                DataGridViewCheckBoxCell cell = (DataGridViewCheckBoxCell)hostsDataGridView.Rows[e.RowIndex].Cells[2];
                HostServiceInstallerSettings hostSettings = (HostServiceInstallerSettings)hostsDataGridView.Rows[e.RowIndex].Tag;
                // Copies the checkbox state into the settings object, which is what gets
                // published; the grid itself is only a view of the list.
                hostSettings.RebootAllowed = (bool)cell.Value;
            }
        }

        private void hostsDataGridView_MouseUp(object sender, MouseEventArgs e)
        {            
            // The menu opens only when a right-click lands on a cell, not on headers or empty grid
            // area.
            if (e.Button == MouseButtons.Right)
            {
                if (hostsDataGridView.ContextMenu != null)
                {
                    var info = hostsDataGridView.HitTest(e.X, e.Y);
                    if (info.Type == DataGridViewHitTestType.Cell)
                    {
                        hostsDataGridView.ContextMenu.Show(hostsDataGridView, e.Location);
                    }
                }
            }
        }

        private void hostsDataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right && e.RowIndex >= 0)
            {
                // A right-click on an unselected row selects just that row so the menu acts on it;
                // on a row that is already selected the multi-selection stays, letting one edit
                // cover several hosts.
                if (hostsDataGridView.Rows[e.RowIndex].Selected == false)
                {
                    hostsDataGridView.ClearSelection();
                    hostsDataGridView.Rows[e.RowIndex].Selected = true;
                }
            }
        }

        private void hostsDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // The grid's EditMode is EditProgrammatically, so the checkbox is toggled here by
            // hand; the value change then reaches CellValueChanged, which updates RebootAllowed.
            if (e.RowIndex >= 0 && e.ColumnIndex == 2)
            {
                var chkCell = (DataGridViewCheckBoxCell)hostsDataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
                // The cast holds because RefreshHostsList always fills this cell with a bool.
                var newChkCellValue = !(bool)chkCell.Value;
                chkCell.Value = newChkCellValue;
                hostsDataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }
    }
}
