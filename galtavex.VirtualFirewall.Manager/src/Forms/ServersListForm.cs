/*
 * Dialog that edits a list of remote servers, each held as a HostConnectionSettings object in the
 * Tag of a list view row. A caller fills it through the SelectedServers setter, shows it modally
 * and, on OK, reads the same property back, which rebuilds the list from the rows' tags in display
 * order. Add merges hosts from AddHostForm into the rows and replaces the settings of a row whose
 * host name matches. Edit swaps a row's settings for new ones built from ServerCredentialsForm,
 * and Remove drops a row. Tags are replaced rather than changed, so the caller's list and its
 * objects are left as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using LorreTro.CommonHelpers.CommonData;
using LorreTro.CommonHelpers.CommonForms;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.CommonUIItems.RemoteInstaller;

namespace LorreTro.VirtualFirewall.Forms
{
    public partial class ServersListForm : Form
    {
        public ServersListForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the given text as the window title instead of the one set in InitializeComponent.
        /// </summary>
        public ServersListForm(string dialogTitle)
            : this()
        {
            this.Text = dialogTitle;
        }

        #region Servers list functionality

        /// <summary>
        /// Setting replaces every row; getting builds a new list each time, so changes to the
        /// returned list do not touch the rows.
        /// </summary>
        public List<HostConnectionSettings> SelectedServers
        {
            set { SetServersList(value); }
            get
            {
                List<HostConnectionSettings> settingsList = new List<HostConnectionSettings>();
                foreach (ListViewItem item in settingsListView.Items)
                {
                    settingsList.Add((HostConnectionSettings)item.Tag);
                }
                return settingsList;
            }
        }

        private void SetServersList(List<HostConnectionSettings> settingsList)
        {
            settingsListView.Items.Clear();
            foreach (HostConnectionSettings settings in settingsList)
            {
                ListViewItem item = new ListViewItem(settings.HostName);
                // The upper-cased host name is the row key that AddItems looks up, so "srv1" and
                // "SRV1" count as the same host.
                item.Name = settings.HostName.ToUpper();
                // A null or empty user name is shown as "default" in the Account column.
                item.SubItems.Add(string.IsNullOrEmpty(settings.UserName) ? "default" : settings.UserName);
                item.Tag = settings;
                settingsListView.Items.Add(item);
            }
        }

        private void AddItems(IEnumerable<HostConnectionSettings> newSettings)
        {
            foreach (HostConnectionSettings settings in newSettings)
            {
                // Looks up the same upper-cased key that SetServersList assigns; -1 means the host
                // is not in the list yet.
                int itemIndex = settingsListView.Items.IndexOfKey(settings.HostName.ToUpper());
                if (itemIndex != -1)
                {
                    // For a host already listed, the row and its position are kept; only its
                    // settings are replaced and its account text refreshed.
                    settingsListView.Items[itemIndex].Tag = settings;
                    RefreshItemText(settingsListView.Items[itemIndex]);
                }
                else
                {
                    ListViewItem item = new ListViewItem(settings.HostName);
                    item.Name = settings.HostName.ToUpper();
                    item.SubItems.Add(string.IsNullOrEmpty(settings.UserName) ? "default" : settings.UserName);
                    item.Tag = settings;
                    settingsListView.Items.Add(item);
                }
            }
        }

        private void RefreshItemText(ListViewItem item)
        {
            HostConnectionSettings tag = (HostConnectionSettings)item.Tag;
            // SubItems[1] is the Account column; the first column keeps the host name text the row
            // was created with.
            item.SubItems[1].Text = string.IsNullOrEmpty(tag.UserName) ? "default" : tag.UserName;
        }

        #endregion

        #region Event handlers

        private void addButton_Click(object sender, EventArgs e)
        {
            AddHostForm form = new AddHostForm();
            // Nothing changes unless the dialog returns OK.
            if (form.ShowDialog() == DialogResult.OK)
            {
                // The dialog gives its hosts in the common data types' form of the settings.
                AddItems(form.SelectedHosts.Select(o => new HostConnectionSettings(o.HostName, o.UserName, o.Password)));
            }
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            if (settingsListView.SelectedItems != null && settingsListView.SelectedItems.Count != 0)
            {
                // Only the first selected row is removed, even when several are selected.
                ListViewItem selectedItem = settingsListView.SelectedItems[0];
                settingsListView.Items.Remove(selectedItem);
            }
        }
        private void editButton_Click(object sender, EventArgs e)
        {
            if (settingsListView.SelectedItems != null && settingsListView.SelectedItems.Count != 0)
            {
                ListViewItem selectedItem = settingsListView.SelectedItems[0];
                HostConnectionSettings settings = (HostConnectionSettings)selectedItem.Tag;
                ServerCredentialsForm form = new ServerCredentialsForm(settings);
                if(form.ShowDialog() == DialogResult.OK)
                {
                    // The host name comes from the old settings; only the user name and password
                    // come from the dialog.
                    HostConnectionSettings newSettings = new HostConnectionSettings(settings.HostName, form.UserName, form.Password);
                    selectedItem.Tag = newSettings;
                    RefreshItemText(selectedItem);
                }
            }
        }

        private void applyButton_Click(object sender, EventArgs e)
        {
            // This result is what ShowDialog returns to the code that opened the form.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        } 
        #endregion
    }
}
