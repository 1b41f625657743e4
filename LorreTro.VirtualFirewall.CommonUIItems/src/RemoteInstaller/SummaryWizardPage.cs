using System;
using System.Collections.Generic;
using System.Text;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonHelper.RemoteInstaller;
using LorreTro.VirtualFirewall.CommonUIItems.Wizard.Pages;

namespace LorreTro.VirtualFirewall.CommonUIItems.RemoteInstaller
{
    /// <summary>
    /// Last page: shows the management server and the hosts with their service accounts before
    /// the installation starts.
    /// </summary>
    public class SummaryWizardPage : BasePage
    {
        private System.Windows.Forms.TextBox summaryTextBox;

        public SummaryWizardPage(Wizard.WizardDialog wd)
            : base(wd)
        {
            InitializeComponent();

            ActionName = "Summary";
            ActionDescription = "Check the installation parameters and press Finish to continue";
        }

        /// <summary>
        /// Rebuilt each time the page is reached, from what the earlier pages stored.
        /// </summary>
        public override bool WorkBeforeShow()
        {
            HostConnectionSettings managementServer = (HostConnectionSettings)wd["ManagementServerWizardPage"]["ManagementServer"];
            List<HostServiceInstallerSettings> hosts = (List<HostServiceInstallerSettings>)wd["SelectHostsWizardPage"]["HostsSettings"];

            StringBuilder summary = new StringBuilder();
            summary.AppendFormat("Management server: {0}{1}{1}", managementServer.HostName, Environment.NewLine);
            summary.AppendLine("Target hosts:");
            foreach (HostServiceInstallerSettings host in hosts)
            {
                summary.AppendFormat("{0}; service account: {1}; auto-reboot: {2}{3}",
                    host.TargetServerConnectionSettings.HostName, host.ServiceCredentials.UserName,
                    host.RebootAllowed ? "allowed" : "not allowed", Environment.NewLine);
            }
            summaryTextBox.Text = summary.ToString();

            return base.WorkBeforeShow();
        }

        private void InitializeComponent()
        {
            this.summaryTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // summaryTextBox
            // 
            this.summaryTextBox.Location = new System.Drawing.Point(3, 3);
            this.summaryTextBox.Multiline = true;
            this.summaryTextBox.Name = "summaryTextBox";
            this.summaryTextBox.ReadOnly = true;
            this.summaryTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.summaryTextBox.Size = new System.Drawing.Size(474, 305);
            this.summaryTextBox.TabIndex = 0;
            // 
            // SummaryWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.summaryTextBox);
            this.Name = "SummaryWizardPage";
            this.Size = new System.Drawing.Size(480, 311);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
