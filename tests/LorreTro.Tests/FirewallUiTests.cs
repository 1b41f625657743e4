using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Windows.Forms;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonHelper.RemoteInstaller;
using LorreTro.VirtualFirewall.CommonUIItems.RemoteInstaller;
using LorreTro.VirtualFirewall.CommonUIItems.Wizard;
using LorreTro.VirtualFirewall.CommonUIItems.Wizard.Exceptions;
using LorreTro.VirtualFirewall.CommonUIItems.Wizard.Pages;
using Xunit;

namespace LorreTro.Tests
{
    [Collection("WMI host")]
    public class FirewallUiTests
    {
        /// <summary>
        /// Runs drive once the form is shown (by the caller) and closes it when done tells so (or
        /// after a minute); message boxes opened meanwhile are closed and their captions collected.
        /// </summary>
        private static List<string> Drive(Form form, Action drive, Func<bool> done = null)
        {
            var boxes = new List<string>();
            var deadline = DateTime.Now.AddSeconds(60);
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    boxes.Add(box.Text);
                    box.Close();
                }
                if (done != null && (done() || DateTime.Now > deadline))
                {
                    done = null;
                    form.Close();
                }
            };
            form.Shown += (s, e) =>
            {
                timer.Start();
                drive();
            };
            form.FormClosed += (s, e) => timer.Dispose();
            return boxes;
        }

        private static void Click(Control owner, string buttonName)
        {
            ((Button)owner.Controls.Find(buttonName, true).Single()).PerformClick();
        }

        [Fact]
        public void RemoteInstallWizardStepsForwardAndBackAndRefusesAForeignPage()
        {
            // Built as RemoteInstallerWizard.RunWizard builds it.
            var wd = new WizardDialog { WindowTitle = "Remote installation wizard", WizardHeaderMsg = "Host Management Service remote installation" };
            var serverPage = new ManagementServerWizardPage(wd) { DialogButtons = WindowButtons.NextCancel };
            var hostsPage = new SelectHostsWizardPage(wd) { DialogButtons = WindowButtons.BackNextCancel };
            var summaryPage = new SummaryWizardPage(wd) { DialogButtons = WindowButtons.BackNextCancel };
            serverPage.Initialize(null, hostsPage);
            hostsPage.Initialize(serverPage, summaryPage);
            summaryPage.Initialize(hostsPage, null);
            wd.PageAdd(serverPage);
            wd.PageAdd(hostsPage);
            wd.PageAdd(summaryPage);

            var foreign = new BasePage(new WizardDialog(), "Foreign");
            foreign.Initialize(serverPage, null);
            Assert.Throws<PageInsertException>(() => wd.PageAdd(foreign));

            var visited = new List<BasePage>();
            wd.ActualPageChange += (s, e) => visited.Add(wd.ActualPage);
            wd.BeforeShow += (s, e) => Drive(wd.MainWindow, () =>
            {
                Click(wd.MainWindow, "nextButton");
                Click(wd.MainWindow, "backButton");
                Click(wd.MainWindow, "nextButton");
                Click(wd.MainWindow, "nextButton");
                Click(wd.MainWindow, "nextButton");
            });

            Assert.Equal(DialogResult.OK, wd.ShowWizard());
            Assert.Equal(new BasePage[] { hostsPage, serverPage, hostsPage, summaryPage }, visited);
            Assert.Equal("mgmt-server", ((HostConnectionSettings)wd["ManagementServerWizardPage"]["ManagementServer"]).HostName);
            Assert.Empty((List<HostServiceInstallerSettings>)wd["SelectHostsWizardPage"]["HostsSettings"]);
        }

        [Fact]
        public void ServiceAccountFormRefusesAnAccountThatCannotBeValidated()
        {
            using (var form = new ServiceAccountForm { UserName = @"LAB\svc-vfw", Password = "secret" })
            {
                DialogResult afterOk = DialogResult.None;
                var boxes = Drive(form, () =>
                {
                    ((IButtonControl)form.AcceptButton).PerformClick();
                    afterOk = form.DialogResult;
                    form.DialogResult = DialogResult.Cancel;
                });
                form.ShowDialog();

                Assert.Equal(DialogResult.None, afterOk);
                Assert.Equal(new[] { AssemblyProperties.AssemblyProduct }, boxes);
            }
        }

        [Fact]
        public void InstallerFormRefusesThisMachineAndAHostItCannotReach()
        {
            string cwd = Environment.CurrentDirectory;
            string work = Path.Combine(Path.GetTempPath(), "p025-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            using (new PrivateWmiHosts())
            {
                try
                {
                    // Off Windows the copy to \\host\c$ is a file of that name in the working
                    // directory, removed again by the installer.
                    Environment.CurrentDirectory = work;
                    string package = Path.Combine(work, "HostManagementService.msi");
                    File.WriteAllText(package, "package");
                    var management = new HostConnectionSettings("mgmt-server");
                    var service = new ServerCredentials(@"LAB\svc-vfw", "secret");
                    string thisMachine = Dns.GetHostEntry("localhost").HostName;
                    var hosts = new List<HostServiceInstallerSettings>
                    {
                        new HostServiceInstallerSettings(new HostConnectionSettings(thisMachine), management, service),
                        new HostServiceInstallerSettings(new HostConnectionSettings("nohost"), management, service)
                    };

                    var rows = new Dictionary<string, string[]>();
                    using (var form = new RemoteInstallerForm(hosts, package))
                    {
                        var list = (ListView)form.Controls.Find("serversListView", true).Single();
                        Func<IEnumerable<string>> statuses = () => list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text);
                        Assert.All(statuses(), s => Assert.Equal("Available", s));
                        Drive(form, () => Click(form, "startButton"),
                            () => statuses().All(s => s == "Completed" || s == "Failed"));
                        form.ShowDialog();
                        foreach (ListViewItem item in list.Items)
                            rows[item.Text] = new[] { item.SubItems[1].Text, item.SubItems[2].Text };
                    }

                    Assert.Equal("Failed", rows[thisMachine][0]);
                    Assert.StartsWith("Can't use remote installer for local machine.", rows[thisMachine][1]);
                    Assert.Equal("Failed", rows["nohost"][0]);
                    Assert.DoesNotContain(Directory.GetFiles(work), f => f != package);
                }
                finally
                {
                    Environment.CurrentDirectory = cwd;
                    Directory.Delete(work, true);
                }
            }
        }
    }
}
