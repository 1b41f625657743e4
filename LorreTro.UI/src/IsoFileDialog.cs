using System.Management;
using System.Windows.Forms;
using LorreTro.WMI;

namespace LorreTro.UI
{
    /// <summary>
    /// Picks an ISO image on the host a scope names (any namespace of it): the host's folders and
    /// files as WMI lists them, starting in the folder of <c>path</c> when one is given. Returns
    /// the chosen file's path on the host, or null when cancelled.
    /// </summary>
    public static class IsoFileDialog
    {
        public static string ShowDialog(IWin32Window owner, ManagementScope scope, string path)
        {
            var filters = new[] { new FileExtensions { Description = "ISO image files", Extensions = new[] { "iso" } } };
            var dir = string.IsNullOrEmpty(path) ? null : path.Substring(0, path.LastIndexOf('\\') + 1);
            using (var dialog = new WmiOpenFileDialog(dir, OpenDialogMode.File, filters, scope.GetScope(WmiConnectionType.CimV2)))
                return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.FilePath : null;
        }
    }
}
