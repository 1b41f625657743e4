using System;
using System.Collections;
using System.Windows.Forms;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// The pickers' common form: a prompt over a list of items (shown by their text); OK needs a
    /// selected item, and a double-click picks it.
    /// </summary>
    public class SelectItemForm : Form
    {
        protected Label labelPrompt;
        protected ListBox listBoxItems;
        protected Button buttonOk;
        protected Button buttonCancel;

        public SelectItemForm()
        {
            InitializeComponent();
        }

        protected SelectItemForm(string title, string prompt, IEnumerable items)
            : this()
        {
            Text = title;
            labelPrompt.Text = prompt;
            foreach (var item in items)
                listBoxItems.Items.Add(item);
            if (listBoxItems.Items.Count > 0)
                listBoxItems.SelectedIndex = 0;
            buttonOk.Enabled = listBoxItems.SelectedItem != null;
        }

        protected object SelectedItem => listBoxItems.SelectedItem;

        private void listBoxItems_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonOk.Enabled = listBoxItems.SelectedItem != null;
        }

        private void listBoxItems_DoubleClick(object sender, EventArgs e)
        {
            if (listBoxItems.SelectedItem == null)
                return;
            DialogResult = DialogResult.OK;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelPrompt = new Label { Location = new System.Drawing.Point(12, 9), Size = new System.Drawing.Size(360, 20), Name = "labelPrompt" };
            this.listBoxItems = new ListBox { Location = new System.Drawing.Point(12, 32), Size = new System.Drawing.Size(360, 160), Name = "listBoxItems", TabIndex = 0, Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
            this.buttonOk = new Button { Location = new System.Drawing.Point(216, 202), Size = new System.Drawing.Size(75, 23), Name = "buttonOk", Text = "OK", DialogResult = DialogResult.OK, TabIndex = 1, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            this.buttonCancel = new Button { Location = new System.Drawing.Point(297, 202), Size = new System.Drawing.Size(75, 23), Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, TabIndex = 2, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            this.listBoxItems.SelectedIndexChanged += new EventHandler(this.listBoxItems_SelectedIndexChanged);
            this.listBoxItems.DoubleClick += new EventHandler(this.listBoxItems_DoubleClick);
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(384, 237);
            this.Controls.AddRange(new Control[] { this.labelPrompt, this.listBoxItems, this.buttonOk, this.buttonCancel });
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectItemForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
        }

        #endregion
    }
}
