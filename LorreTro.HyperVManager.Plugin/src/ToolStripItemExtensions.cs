using System.Windows.Forms;

namespace LorreTro.HyperVManager.Plugin
{
    internal static class ToolStripItemExtensions
    {
        /// <summary>
        /// The context menu a menu item belongs to, through its parent items; null when the item is
        /// on a toolbar or in no menu.
        /// </summary>
        public static ContextMenuStrip GetContextMenuStrip(this ToolStripItem item)
        {
            while (item.OwnerItem != null)
                item = item.OwnerItem;
            return item.Owner as ContextMenuStrip;
        }
    }
}
