using System;
using System.Linq;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The Failover Cluster Manager tab (LorreTro.FailoverClustering.Plugin) on the engine over the
    /// stand-in cluster HVCLU01 (nodes HVNODE01 and HVNODE02: the shared volume on Cluster Disk 1,
    /// Cluster Disk 2 in Available Storage).
    /// </summary>
    [Collection("WMI host")]
    public class FailoverClusterPluginTests
    {
        [Fact]
        public void ClusterDisksAreListedWithTheVolumesOfTheSelectedOne()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var cluster = new Cluster { Id = Guid.NewGuid(), Address = "HVCLU01", DatacenterId = setup.Host.DatacenterId.Value };
                setup.Info.AddCluster(cluster);
                var view = new TestObjectView();
                using (var tab = new PluginTab("LorreTro.FailoverClustering.Plugin.dll", view, setup.Manager))
                {
                    Assert.Equal(CommonNames.FailoverClustering, tab.Plugin.GetName());

                    tab.Select(view, cluster);

                    Assert.Equal(new[] { "Cluster Disk 1|Online|HVNODE01|1024 GB", "Cluster Disk 2|Offline|HVNODE01|200 GB" },
                        tab.Rows("listClusterDisks").OrderBy(p => p));
                    Assert.False(tab.OnUi(() => tab.Get<Label>("labelNotCluster").Visible));

                    tab.OnUi(() => tab.Get<ListView>("listClusterDisks").Items.Cast<ListViewItem>().Single(p => p.Text == "Cluster Disk 2").Selected = true);
                    Assert.Equal(new[] { "Data|F:|NTFS 199 GB free of 200 GB" }, tab.Rows("listClusterDiskVolumes"));
                }
            }
        }

        [Fact]
        public void TabAsksForAClusterWhenAHostIsSelected()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var view = new TestObjectView();
                using (var tab = new PluginTab("LorreTro.FailoverClustering.Plugin.dll", view, setup.Manager))
                {
                    tab.Select(view, setup.Host);

                    Assert.True(tab.OnUi(() => tab.Get<Label>("labelNotCluster").Visible));
                    Assert.False(tab.OnUi(() => tab.Get<ListView>("listClusterDisks").Visible || tab.Get<ToolStrip>("toolStrip1").Visible));
                }
            }
        }
    }
}
