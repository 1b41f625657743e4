/*
 * Builds a three-page wizard (management server, host selection, summary), chains the pages back
 * and next, and shows it. Only when the dialog returns OK does it read the host settings gathered
 * by the host-selection page and open an installer form for those hosts with the given MSI path.
 */
using System.Collections.Generic;
using LorreTro.VirtualFirewall.CommonHelper.RemoteInstaller;
using LorreTro.VirtualFirewall.CommonUIItems.Wizard;

namespace LorreTro.VirtualFirewall.CommonUIItems.RemoteInstaller
{
    /// <summary>
    ///     Remote Installer wizard
    /// </summary>
    public class RemoteInstallerWizard
    {
        public static void RunWizard(string msiFilePath)
        {
            WizardDialog wd = new WizardDialog {WindowTitle = "Remote installation wizard", WizardHeaderMsg = "Host Management Service remote installation"};

 			var lorreTroSecurityLogo = Resource1.LorreTroSecurityLogo;
			ManagementServerWizardPage managementServerPage = new ManagementServerWizardPage(wd) { HeaderImage = lorreTroSecurityLogo, DialogButtons = WindowButtons.NextCancel };
			SelectHostsWizardPage selectHostsPage = new SelectHostsWizardPage(wd) { HeaderImage = lorreTroSecurityLogo, DialogButtons = WindowButtons.BackNextCancel };
			SummaryWizardPage summaryPage = new SummaryWizardPage(wd) { HeaderImage = lorreTroSecurityLogo, DialogButtons = WindowButtons.BackNextCancel };

            // A null back page marks this page as the start, and the null next page on the summary
            // marks it as final.
            managementServerPage.Initialize(null, selectHostsPage);
            selectHostsPage.Initialize(managementServerPage, summaryPage);
            summaryPage.Initialize(selectHostsPage, null);

            wd.PageAdd(managementServerPage);
            wd.PageAdd(selectHostsPage);
            wd.PageAdd(summaryPage);

            if (wd.ShowWizard() == System.Windows.Forms.DialogResult.OK)
            {
                // The cast needs the host-selection page to have stored a List of
                // HostServiceInstallerSettings under the HostsSettings key.
                List<HostServiceInstallerSettings> hosts = (List<HostServiceInstallerSettings>) wd["SelectHostsWizardPage"]["HostsSettings"];
 
                RemoteInstallerForm form = new RemoteInstallerForm(hosts, msiFilePath);
                form.ShowDialog();
            }
        }
    }
}
