using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.UI;
using LorreTro.Virtualization.Enums;
using Xunit;

namespace LorreTro.Tests
{
    public class PluginsTests
    {
        // A tab without [PluginAppliesTo], like the Hyper-V Manager's.
        private class EverywherePlugin : EmptyPlugin
        {
            public override string GetName() { return "Everywhere"; }
        }

        [PluginAppliesTo(typeof(Cluster), typeof(VMInfo))]
        private class ClusterAndVmPlugin : EmptyPlugin
        {
            public override string GetName() { return "Cluster and VM"; }
        }

        // A plug-in that lists the VMs of the selection through its base, as the Hyper-V Manager does.
        private class VmListPlugin : EmptyPlugin
        {
            public override string GetName() { return "VMs"; }
            public Task<IReadOnlyList<VMInfo>> ListVms() { return GetSelectedVmInfoListAsync(); }
        }

        private class TreeView : IObjectView
        {
            public object SelectedObject => throw new NotImplementedException();
            public TreeNode SelectedNode => throw new NotImplementedException();
            public HostSelectionMode SelectionType => throw new NotImplementedException();
            public bool InvokeRequired => false;
            public bool InvokePossible => true;
            public object Invoke(Delegate d) => throw new NotImplementedException();
            public T GetSelected<T>() where T : class => throw new NotImplementedException();
            public void UpdateSelectedHosts() => throw new NotImplementedException();
            public Task<object> ProcessActionAsync(string pluginName, string actionName, object context = null) => throw new NotImplementedException();
            public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => throw new NotImplementedException();
            public void ControlSaveLayout(Control control, string prefixName) => throw new NotImplementedException();
            public void ControlRestoreLayout(Control control, string prefixName) => throw new NotImplementedException();
        }

        private class ManagerTreeView : TreeView, IManagerObjectView
        {
            public IReadOnlyList<VMInfo> Vms = new List<VMInfo>();
            public Host[] SelectedHosts => throw new NotImplementedException();
            public VMInfo SelectedVm => throw new NotImplementedException();
            public Task<IReadOnlyList<VMInfo>> GetSelectedVmInfoListAsync() => Task.FromResult(Vms);
            public void UpdateVmList(VmListChangedEventArgs e) => throw new NotImplementedException();
            public VMInfo UpdateVm(VMInfo vmInfo) => throw new NotImplementedException();
        }

        private static object Selected(string kind)
        {
            var host = new Host("hvhost01", "hvhost01");
            switch (kind)
            {
                case "datacenter": return new Datacenter();
                case "cluster": return new Cluster();
                case "host": return host;
                default: return new VMInfo(Guid.NewGuid(), "web01", host, VmComputerSystemState.Running);
            }
        }

        [Theory]
        [InlineData("datacenter", false, false)]
        [InlineData("cluster", false, true)]
        [InlineData("host", true, false)]
        [InlineData("vm", false, true)]
        public void TabShowsOnlyForTheObjectsItsPluginAppliesTo(string kind, bool hostTab, bool clusterAndVmTab)
        {
            var selected = Selected(kind);
            using (var freePlaceholder = new HostDummyPlugin("Monitor"))
            using (var antivirusPlaceholder = new AvDummyPluginCore())
            using (var everywhere = new EverywherePlugin())
            using (var clusterAndVm = new ClusterAndVmPlugin())
            {
                Assert.Equal(hostTab, PluginAppliesToAttribute.AppliesTo(freePlaceholder, selected));
                Assert.Equal(hostTab, PluginAppliesToAttribute.AppliesTo(antivirusPlaceholder, selected));
                Assert.True(PluginAppliesToAttribute.AppliesTo(everywhere, selected));
                Assert.Equal(clusterAndVmTab, PluginAppliesToAttribute.AppliesTo(clusterAndVm, selected));
            }
        }

        [Fact]
        public async Task PluginReachesTheManagerTreeItWasInitializedWith()
        {
            var tree = new ManagerTreeView { Vms = new[] { (VMInfo)Selected("vm") } };
            using (var plugin = new VmListPlugin())
            {
                plugin.Init(tree, null, null);

                Assert.Same(tree.Vms, await plugin.ListVms());
                // A view that is not the Manager's tree fails Init, and MainForm leaves that plug-in out.
                Assert.Throws<InvalidCastException>(() => plugin.Init(new TreeView(), null, null));
            }
        }
    }
}
