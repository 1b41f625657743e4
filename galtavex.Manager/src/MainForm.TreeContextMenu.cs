/*
 * Refreshes the menu state whenever the tree's context menu opens, once the form's window handle
 * exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.License.Tools;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Properties;
using LorreTro.UI;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        private IList<TreeNode> _nodeClipboard = new List<TreeNode>();

        private async void ContextMenuStripTreeOpening(object sender, CancelEventArgs e)
        {
            // Yields through the thread pool until the handle exists, because Invoke throws
            // without one.
            while (!IsHandleCreated)
                await Task.Factory.StartNew(() => Thread.Sleep(0));

            // Invoke blocks this handler until UpdateMenu finishes.
            Invoke((Action)(() =>
            {
                // The menus are updated for the selection on the UI thread.
                UpdateMenu();
            }));
        }
    }
}
