using System.Linq;
using System.Management;
using System.Windows.Forms;
using LorreTro.UI;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Browses the folders and files of the host a WMI scope is connected to (WmiOpenFileDialog).
    /// </summary>
    internal interface IRemoteFileBrowser
    {
        /// <summary>"Description|*.ext1;*.ext2", as a file dialog's filter.</summary>
        string FileExtensionFilter { get; set; }

        /// <summary>The folder chosen, or null when the user cancels.</summary>
        string BrowseForFolder();

        /// <summary>The file chosen, or null when the user cancels.</summary>
        string BrowseForFile();
    }

    internal static class RemoteFileBrowserFactory
    {
        public static IRemoteFileBrowser CreateInstance(IWin32Window owner, ManagementScope scope, string initialDirectory, string fileName = null)
        {
            return new WmiFileBrowser(owner, scope, initialDirectory);
        }

        private sealed class WmiFileBrowser : IRemoteFileBrowser
        {
            private readonly IWin32Window _owner;
            private readonly ManagementScope _scope;
            private readonly string _initialDirectory;

            public WmiFileBrowser(IWin32Window owner, ManagementScope scope, string initialDirectory)
            {
                _owner = owner;
                _scope = scope;
                _initialDirectory = string.IsNullOrEmpty(initialDirectory) ? null : initialDirectory;
            }

            public string FileExtensionFilter { get; set; }

            public string BrowseForFolder() => Browse(OpenDialogMode.Folder, null);

            public string BrowseForFile()
            {
                var filter = (FileExtensionFilter ?? string.Empty).Split('|');
                return Browse(OpenDialogMode.File, filter.Length < 2 ? null : new[]
                {
                    new FileExtensions { Description = filter[0], Extensions = filter[1].Split(';').Select(e => e.TrimStart('*', '.')).ToArray() }
                });
            }

            private string Browse(OpenDialogMode mode, FileExtensions[] filters)
            {
                using (var dialog = new WmiOpenFileDialog(_initialDirectory, mode, filters, _scope))
                    return dialog.ShowDialog(_owner) == DialogResult.OK ? dialog.FilePath : null;
            }
        }
    }
}
