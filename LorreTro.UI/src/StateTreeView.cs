using System.Drawing;
using System.Windows.Forms;

namespace LorreTro.UI
{
    /// <summary>
    /// TreeView with three-state check boxes. Checking or unchecking a node does the same to all its
    /// children. A parent is fully checked when all its children are, unchecked when none is, and
    /// partly checked otherwise. A partly checked node keeps Checked true, so a walk over checked
    /// nodes reaches its checked children; StateImageIndex tells the three states apart.
    /// </summary>
    public class StateTreeView : TreeView
    {
        /// <summary>StateImageIndex of an unchecked node.</summary>
        public const int UncheckedState = 0;

        /// <summary>StateImageIndex of a node checked with all its children.</summary>
        public const int CheckedState = 1;

        /// <summary>StateImageIndex of a node with only some children checked.</summary>
        public const int MixedState = 2;

        /// <summary>Set while the check marks of children and parents are brought in line.</summary>
        private bool _updatingStates;

        public StateTreeView()
        {
            StateImageList = CreateStateImages();
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            // The checks made below raise this again for each changed node; those only pass the
            // event on.
            if (!_updatingStates)
            {
                _updatingStates = true;
                try
                {
                    SetCheckedWithChildren(e.Node, e.Node.Checked);
                    for (var parent = e.Node.Parent; parent != null; parent = parent.Parent)
                        UpdateParentState(parent);
                }
                finally
                {
                    _updatingStates = false;
                }
            }
            base.OnAfterCheck(e);
        }

        private static void SetCheckedWithChildren(TreeNode node, bool isChecked)
        {
            if (node.Checked != isChecked)
                node.Checked = isChecked;
            node.StateImageIndex = isChecked ? CheckedState : UncheckedState;
            foreach (TreeNode child in node.Nodes)
                SetCheckedWithChildren(child, isChecked);
        }

        private static void UpdateParentState(TreeNode parent)
        {
            bool anyChecked = false, allChecked = true;
            foreach (TreeNode child in parent.Nodes)
            {
                // A child checked before it was added to the tree has no state image yet; it
                // counts as fully checked.
                var childAll = child.Checked && child.StateImageIndex != MixedState;
                anyChecked |= child.Checked;
                allChecked &= childAll;
            }

            if (parent.Checked != anyChecked)
                parent.Checked = anyChecked;
            parent.StateImageIndex = allChecked ? CheckedState : anyChecked ? MixedState : UncheckedState;
        }

        /// <summary>Check box images in the order of the state constants.</summary>
        private static ImageList CreateStateImages()
        {
            var images = new ImageList { ImageSize = new Size(16, 16) };
            foreach (var state in new[] { UncheckedState, CheckedState, MixedState })
            {
                var bitmap = new Bitmap(16, 16);
                using (var g = Graphics.FromImage(bitmap))
                {
                    var box = new Rectangle(2, 2, 13, 13);
                    if (state == MixedState)
                        ControlPaint.DrawMixedCheckBox(g, box, ButtonState.Checked);
                    else
                        ControlPaint.DrawCheckBox(g, box, state == CheckedState ? ButtonState.Checked : ButtonState.Normal);
                }
                images.Images.Add(bitmap);
            }
            return images;
        }
    }
}
