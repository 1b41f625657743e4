using System;
using System.Windows.Forms;
using LorreTro.CommonHelpers.CommonForms;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonUIItems.Wizard.Pages;

namespace LorreTro.VirtualFirewall.CommonUIItems.RemoteInstaller
{
    /// <summary>
    /// Page used to enter the management server the installed services will connect to. On Next
    /// it stores the server's HostConnectionSettings under "ManagementServer".
    /// </summary>
    public class ManagementServerWizardPage : BasePage
    {
        private Label labelServerName;
        private TextBox serverNameTextBox;
        private AuthenticationSelector authenticationSelector;

        /// <summary>
        /// Page constructor. The server starts as the one this console is configured for, else
        /// this machine.
        /// </summary>
        public ManagementServerWizardPage(Wizard.WizardDialog wd)
            : base(wd)
        {
            InitializeComponent();

            ActionName = "Select management server";
            ActionDescription = "Select the management server the Host Management Service will connect to";

            HostConnectionSettings managementServer = HostConnectionSettings.GetManagementHostConnectionSettings();
            serverNameTextBox.Text = managementServer.HostName;
            authenticationSelector.UserName = managementServer.UserName;
            authenticationSelector.Password = managementServer.Password;
        }

        /// <summary>
        /// Fires before the next page is displayed
        /// </summary>
        /// <returns>true if a server name and valid credentials are entered</returns>
        public override bool OnBeforeNext()
        {
            base.OnBeforeNext();

            if (String.IsNullOrEmpty(serverNameTextBox.Text.Trim()))
            {
                MessageBox.Show("Please enter the management server name.", AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (!authenticationSelector.IsValid)
            {
                MessageBox.Show(AuthenticationSelector.IncorrectDataMessageText, AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            this["ManagementServer"] = new HostConnectionSettings(serverNameTextBox.Text.Trim(), authenticationSelector.UserName, authenticationSelector.Password);
            return true;
        }

        private void InitializeComponent()
        {
            this.labelServerName = new System.Windows.Forms.Label();
            this.serverNameTextBox = new System.Windows.Forms.TextBox();
            this.authenticationSelector = new LorreTro.CommonHelpers.CommonForms.AuthenticationSelector();
            this.SuspendLayout();
            // 
            // labelServerName
            // 
            this.labelServerName.AutoSize = true;
            this.labelServerName.Location = new System.Drawing.Point(3, 14);
            this.labelServerName.Name = "labelServerName";
            this.labelServerName.Size = new System.Drawing.Size(96, 13);
            this.labelServerName.TabIndex = 0;
            this.labelServerName.Text = "Management server:";
            // 
            // serverNameTextBox
            // 
            this.serverNameTextBox.Location = new System.Drawing.Point(111, 11);
            this.serverNameTextBox.Name = "serverNameTextBox";
            this.serverNameTextBox.Size = new System.Drawing.Size(258, 20);
            this.serverNameTextBox.TabIndex = 1;
            // 
            // authenticationSelector
            // 
            this.authenticationSelector.Location = new System.Drawing.Point(3, 44);
            this.authenticationSelector.Name = "authenticationSelector";
            this.authenticationSelector.Size = new System.Drawing.Size(366, 102);
            this.authenticationSelector.TabIndex = 2;
            // 
            // ManagementServerWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.authenticationSelector);
            this.Controls.Add(this.serverNameTextBox);
            this.Controls.Add(this.labelServerName);
            this.Name = "ManagementServerWizardPage";
            this.Size = new System.Drawing.Size(480, 311);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
