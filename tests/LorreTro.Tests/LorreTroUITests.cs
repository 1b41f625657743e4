using System.Linq;
using System.Windows.Forms;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using HierarchyLogger = log4net.Repository.Hierarchy.Logger;
using LorreTro.Helpers;
using LorreTro.UI;
using Xunit;

namespace LorreTro.Tests
{
    public class LorreTroUITests
    {
        // A group of tests as TestClusterForm lists them: group -> tests.
        private static StateTreeView MakeTree(out TreeNode group, out TreeNode first, out TreeNode second)
        {
            var tree = new StateTreeView { CheckBoxes = true };
            var root = new TreeNode("All");
            group = new TreeNode("Network");
            first = new TreeNode("List Adapters");
            second = new TreeNode("Validate IP");
            group.Nodes.Add(first);
            group.Nodes.Add(second);
            root.Nodes.Add(group);
            root.Nodes.Add(new TreeNode("Inventory"));
            tree.Nodes.Add(root);
            return tree;
        }

        [Fact]
        public void CheckingParentChecksAllChildren()
        {
            using (var tree = MakeTree(out var group, out var first, out var second))
            {
                group.Checked = true;

                Assert.True(first.Checked && second.Checked);
                Assert.Equal(StateTreeView.CheckedState, first.StateImageIndex);
                Assert.Equal(StateTreeView.CheckedState, group.StateImageIndex);

                group.Checked = false;

                Assert.False(first.Checked || second.Checked);
                Assert.Equal(StateTreeView.UncheckedState, second.StateImageIndex);
            }
        }

        [Fact]
        public void SomeChildrenCheckedMakesParentsPartlyCheckedUpToTheRoot()
        {
            using (var tree = MakeTree(out var group, out var first, out var second))
            {
                var root = tree.Nodes[0];
                first.Checked = true;

                // Partly checked parents stay Checked, so TestClusterForm and ObjectTreeView walk
                // into them and pick the checked children.
                Assert.True(group.Checked);
                Assert.Equal(StateTreeView.MixedState, group.StateImageIndex);
                Assert.True(root.Checked);
                Assert.Equal(StateTreeView.MixedState, root.StateImageIndex);

                second.Checked = true;
                Assert.Equal(StateTreeView.CheckedState, group.StateImageIndex);
                Assert.Equal(StateTreeView.MixedState, root.StateImageIndex);

                first.Checked = second.Checked = false;
                Assert.False(group.Checked || root.Checked);
                Assert.Equal(StateTreeView.UncheckedState, root.StateImageIndex);
            }
        }

        [Fact]
        public void WaitCursorRestoresThePreviousCursor()
        {
            var before = Cursor.Current = Cursors.Hand;
            using (new WaitCursor())
                Assert.Same(Cursors.WaitCursor, Cursor.Current);
            Assert.Same(before, Cursor.Current);

            using (var waitCursor = new WaitCursor(Cursors.Cross))
            {
                Assert.Same(Cursors.Cross, Cursor.Current);
                waitCursor.Restore();
                Assert.Same(before, Cursor.Current);
            }
            Assert.Same(before, Cursor.Current);
        }

        [Fact]
        public void TimeMeterLogsOnceWhenDisposedEarly()
        {
            var repository = (Hierarchy)LogManager.GetRepository(typeof(TimeMeter).Assembly);
            var logger = (HierarchyLogger)LogManager.GetLogger(typeof(TimeMeter)).Logger;
            var appender = new MemoryAppender();
            repository.Configured = true;
            logger.Level = log4net.Core.Level.Debug;
            logger.AddAppender(appender);
            try
            {
                // As the guest console does: stopped before the message loop, then the using ends.
                using (var tm = new TimeMeter("Starting VMConsole"))
                    tm.Dispose();

                var events = appender.GetEvents();
                Assert.Single(events);
                Assert.StartsWith("Starting VMConsole", events[0].RenderedMessage);
            }
            finally
            {
                logger.RemoveAppender(appender);
            }
        }

        [Fact]
        public void SliderTabExpandsToItsControlAndCollapsesToTheHeader()
        {
            using (var form = new Form())
            {
                var slider = new SliderTabControl { Dock = DockStyle.Fill };
                form.Controls.Add(slider);
                var id = slider.AddTab(new Panel { Height = 100 }, "Details");
                var element = slider.Controls[0];
                form.Show();

                slider.ExpandTab(id);
                element.Refresh();
                Assert.Equal(100 + 27, element.Height);

                slider.CollapseTab(id);
                element.Refresh();
                Assert.Equal(27, element.Height);
            }
        }

        [Fact]
        public void MessageLinkIsShownOnlyOnceSet()
        {
            using (var plain = new MessageLinkForm("License violation", "text"))
            using (var notInstalled = new NotInstalledMessage("Encryptor", "http://localhost/encryptor"))
            {
                plain.Show();
                notInstalled.Show();

                Assert.False(plain.Controls.OfType<LinkLabel>().Single().Visible);
                var link = notInstalled.Controls.OfType<LinkLabel>().Single();
                Assert.True(link.Visible);
                Assert.Equal("http://localhost/encryptor", link.Links[0].LinkData);
            }
        }
    }
}
