using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LorreTro.CommonHelpers.CommonForms;
using LorreTro.VirtualFirewall.CommonDataTypes;

namespace LorreTro.VirtualFirewall.CommonUIItems.RemoteInstaller
{
    /// <summary>
    /// Asks for one or more target hosts (names separated by commas, semicolons or spaces) and the
    /// account to install on them with.
    /// </summary>
    public class AddHostForm : Form
    {
        private Label labelHostNames;
        private TextBox hostNamesTextBox;
        private AuthenticationSelector authenticationSelector;
        private Button buttonOk;
        private Button buttonCancel;

        public AddHostForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One entry per host name entered, each with the chosen account; filled when OK is
        /// pressed.
        /// </summary>
        public List<HostConnectionSettings> SelectedHosts { get; private set; } = new List<HostConnectionSettings>();

        private void buttonOk_Click(object sender, EventArgs e)
        {
            string[] hostNames = hostNamesTextBox.Text.Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (hostNames.Length == 0)
            {
                MessageBox.Show("Please enter a host name.", AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (!authenticationSelector.IsValid)
            {
                MessageBox.Show(AuthenticationSelector.IncorrectDataMessageText, AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            SelectedHosts = hostNames.Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(o => new HostConnectionSettings(o, authenticationSelector.UserName, authenticationSelector.Password)).ToList();
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            labelHostNames = new Label();
            hostNamesTextBox = new TextBox();
            authenticationSelector = new AuthenticationSelector();
            buttonOk = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // labelHostNames
            // 
            labelHostNames.AutoSize = true;
            labelHostNames.Location = new System.Drawing.Point(12, 15);
            labelHostNames.Name = "labelHostNames";
            labelHostNames.Size = new System.Drawing.Size(67, 13);
            labelHostNames.TabIndex = 0;
            labelHostNames.Text = "Host names:";
            // 
            // hostNamesTextBox
            // 
            hostNamesTextBox.Location = new System.Drawing.Point(92, 12);
            hostNamesTextBox.Name = "hostNamesTextBox";
            hostNamesTextBox.Size = new System.Drawing.Size(286, 20);
            hostNamesTextBox.TabIndex = 1;
            // 
            // authenticationSelector
            // 
            authenticationSelector.Location = new System.Drawing.Point(12, 42);
            authenticationSelector.Name = "authenticationSelector";
            authenticationSelector.Size = new System.Drawing.Size(366, 102);
            authenticationSelector.TabIndex = 2;
            // 
            // buttonOk
            // 
            buttonOk.Location = new System.Drawing.Point(222, 152);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new System.Drawing.Size(75, 23);
            buttonOk.TabIndex = 3;
            buttonOk.Text = "OK";
            buttonOk.UseVisualStyleBackColor = true;
            buttonOk.Click += new EventHandler(buttonOk_Click);
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(303, 152);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 4;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // AddHostForm
            // 
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(390, 187);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOk);
            Controls.Add(authenticationSelector);
            Controls.Add(hostNamesTextBox);
            Controls.Add(labelHostNames);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddHostForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Add target hosts";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
