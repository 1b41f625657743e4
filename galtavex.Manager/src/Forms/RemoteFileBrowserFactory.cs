using System.Management;
using System.Windows.Forms;

namespace LorreTro.Manager
{
	/// <summary>
	/// Browses the file system of the machine a WMI scope is connected to. Only this machine's
	/// scope is browsed here, with the system's file dialogs.
	/// </summary>
	internal interface IRemoteFileBrowser
	{
		string FileExtensionFilter { get; set; }

		string Title { get; set; }

		/// <summary>The file chosen to be written, or null when the user cancels.</summary>
		string BrowseForSaveAsFile();
	}

	internal static class RemoteFileBrowserFactory
	{
		public static IRemoteFileBrowser CreateInstance(IWin32Window owner, ManagementScope scope, string initialDirectory, string fileName = null)
		{
			return new LocalFileBrowser(owner, initialDirectory, fileName);
		}

		private sealed class LocalFileBrowser : IRemoteFileBrowser
		{
			private readonly IWin32Window _owner;
			private readonly string _initialDirectory;
			private readonly string _fileName;

			public LocalFileBrowser(IWin32Window owner, string initialDirectory, string fileName)
			{
				_owner = owner;
				_initialDirectory = initialDirectory;
				_fileName = fileName;
			}

			public string FileExtensionFilter { get; set; }

			public string Title { get; set; }

			public string BrowseForSaveAsFile()
			{
				using (var dialog = new SaveFileDialog { InitialDirectory = _initialDirectory, FileName = _fileName, Filter = FileExtensionFilter, Title = Title })
				{
					return dialog.ShowDialog(_owner) == DialogResult.OK ? dialog.FileName : null;
				}
			}
		}
	}
}
