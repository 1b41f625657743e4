/*
 * Dialog for choosing one template rule and a traffic direction; after it closes with OK the
 * caller reads SelectedRule and Direction. The Apply button closes the dialog only when a template
 * is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using LorreTro.VirtualFirewall.CommonDataTypes;

namespace LorreTro.VirtualFirewall.CommonUIItems
{
    public partial class RuleTemplatesForm : Form
    {
        #region Constructors

        public RuleTemplatesForm()
        {
            InitializeComponent();
            directionComboBox.Items.Add(TrafficDirection.Inbound);
            directionComboBox.Items.Add(TrafficDirection.Outbound);
            // Inbound is preselected, so Direction has a value from the start.
            directionComboBox.SelectedIndex = 0;
        }

        public RuleTemplatesForm(List<Rule> templates)
            : this()
        {
            FillTemplatesList(templates);
        }

        #endregion

        #region Private methods

        private void FillTemplatesList(List<Rule> templates)
        {
            templatesListView.Items.Clear();

            foreach (Rule currentTemplate in templates)
            {
                ListViewItem item = new ListViewItem(currentTemplate.Name);
                item.SubItems.Add(currentTemplate.Description);
                item.Tag = currentTemplate;
                // Every template goes into the first group, and the list view sorts items by name
                // in ascending order.
                item.Group = templatesListView.Groups[0];
                templatesListView.Items.Add(item);
            }
        }

        #endregion

        #region Public members

        public Rule SelectedRule
        {
            get
            {
                Rule selectedTemplate = null;
                // MultiSelect is off, so at most one item can be selected; a null result means
                // nothing is selected.
                if(templatesListView.SelectedItems != null && templatesListView.SelectedItems.Count != 0)
                {
                    selectedTemplate = (Rule)templatesListView.SelectedItems[0].Tag;
                }
                return selectedTemplate;
            }
        }

        public TrafficDirection Direction
        {
            get
            {
                // The combo box is a drop-down list holding only the two directions, so the cast
                // always succeeds.
                return (TrafficDirection)directionComboBox.SelectedItem;
            }
        }

        #endregion

        #region Event handlers

        private void OKButton_Click(object sender, EventArgs e)
        {
            if (SelectedRule == null)
            {
                MessageBox.Show("Please select template rule.", AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Setting DialogResult closes the modal dialog with OK; without a selection it stays
            // open.
            DialogResult = DialogResult.OK;
        }

        #endregion
    }
}
