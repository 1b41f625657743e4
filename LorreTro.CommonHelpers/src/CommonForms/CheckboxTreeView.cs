/*
 * A TreeView that ignores double-clicks on a node's check box and selects the node under the mouse
 * on a right-click before normal handling.
 */
using System;
using System.Windows.Forms;

namespace LorreTro.CommonHelpers.CommonForms
{
    public class CheckboxTreeView : TreeView
    {
        private const int WM_LBUTTONDBLCLK = 0x0203;

        private const int WM_RBUTTONDOWN = 0x0204;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONDBLCLK)
            {
                // The Point(int) constructor takes x from the low 16 bits of the packed LParam and
                // y from the high 16 bits.
                TreeViewHitTestInfo info = HitTest(new System.Drawing.Point((int)m.LParam));

                if (info != null && info.Location == TreeViewHitTestLocations.StateImage)
                {
                    m.Result = IntPtr.Zero;
                    return;
                }
            }
            else if (m.Msg == WM_RBUTTONDOWN)
            {
                TreeViewHitTestInfo info = HitTest(new System.Drawing.Point((int)m.LParam));

                if (info != null)
                {
                    // Set before base.WndProc, so SelectedNode already names the clicked node when
                    // the default right-click handling runs.
                    SelectedNode = info.Node;
                }
            }

            base.WndProc(ref m);
        }
    }
}
