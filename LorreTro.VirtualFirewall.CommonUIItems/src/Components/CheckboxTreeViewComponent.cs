/*
 * Keeps a tree's checkboxes consistent: a user check cascades to every descendant and re-evaluates
 * each ancestor, while checkbox double-clicks are swallowed and right-clicks select the node under
 * the cursor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LorreTro.VirtualFirewall.CommonUIItems.Components
{
	public class CheckboxTreeViewComponent : TreeView
	{
		private const int WM_LBUTTONDBLCLK = 0x203;
		private const int WM_RBUTTONDOWN = 0x204;

		public CheckboxTreeViewComponent()
		{
			AfterCheck += CheckboxTreeViewComponent_AfterCheck;
		}

		private void UpdateChildNodes(TreeNode node)
		{
			foreach (TreeNode child in node.Nodes)
			{
				child.Checked = node.Checked;
				UpdateChildNodes(child);
			}
		}

		/// <summary>
		/// A parent ends up checked only when all its children are; unchecking one of three
		/// siblings unchecks the parent and, in turn, each ancestor.
		/// </summary>
		private void UpdateParentNodes(TreeNode node)
		{
			if (node.Parent != null)
			{
				bool allChecked = true;
				foreach (TreeNode child in node.Parent.Nodes)
				{
					if (!child.Checked)
					{
						allChecked = false;
						break;
					}
				}
				node.Parent.Checked = allChecked;
				UpdateParentNodes(node.Parent);
			}
		}

		private void CheckboxTreeViewComponent_AfterCheck(object sender, TreeViewEventArgs e)
		{
			// Checked changes made in code report Unknown and are ignored, so the cascading
			// assignments below do not re-enter this handler.
			if (e.Action == TreeViewAction.Unknown)
			{
				return;
			}
			UpdateChildNodes(e.Node);
			UpdateParentNodes(e.Node);
		}

		/// <summary>
		/// Setting Checked here raises AfterCheck with Unknown, which is skipped, so descendants
		/// are updated explicitly.
		/// </summary>
		public void SelectAll()
		{
			foreach (TreeNode node in Nodes)
			{
				node.Checked = true;
				UpdateChildNodes(node);
			}
		}

		public void ClearSelection()
		{
			foreach (TreeNode node in Nodes)
			{
				node.Checked = false;
				UpdateChildNodes(node);
			}
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_LBUTTONDBLCLK)
			{
				// The Point(int) constructor splits LParam into x (low word) and y (high word)
				// client coordinates.
				var hitInfo = HitTest(new Point((int) m.LParam));
				if (hitInfo != null &&
					hitInfo.Location == TreeViewHitTestLocations.StateImage)
				{
					m.Result = System.IntPtr.Zero;
					return;
				}
			}
			else
				if (m.Msg == WM_RBUTTONDOWN)
				{
					var hitInfo = HitTest(new Point((int) m.LParam));
					if (hitInfo != null)
					{
						SelectedNode = hitInfo.Node;
					}
				}

			base.WndProc(ref m);
		}
	}
}
