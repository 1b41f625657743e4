// Stands in for the Windows WMI service with a Hyper-V host behind it: the host's files and
// folders as root\cimv2 sees them, CIM_DataFile and Win32_Directory (CIM_LogicalFile), read from
// the host's real files (HostDirectory.MapHostPath) each time a query or path names them; Name is
// the full path (Windows gives it in lower case; here the files' own case is kept, as the files
// behind it are told apart by case). Copy(FileName) copies a file or folder,
// Delete() removes it; both give 0, 9 for an object that is gone, 10 when the target exists.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
	internal static class CIM_LogicalFile
	{
		private const uint Success = 0, InvalidObject = 9, AlreadyExists = 10, UnknownFailure = 8;

		/// <summary>Puts the host's files in the place of the file instances the model had, when <paramref name="cls"/> is a file class.</summary>
		internal static void Refresh(CimRepository repo, CimNamespace ns, CimClass cls)
		{
			if (cls == null || !cls.IsA("CIM_LogicalFile")) return;
			var found = new List<CimData>();
			string root = Path.Combine(Path.GetDirectoryName(repo.FilePath) ?? ".", Path.GetFileNameWithoutExtension(repo.FilePath) + ".files");
			if (Directory.Exists(root))
				foreach (var drive in Directory.GetDirectories(root))
				{
					string letter = Path.GetFileName(drive);
					if (letter.Length != 1 || !char.IsLetter(letter[0])) continue;
					found.Add(Instance(repo, ns, letter + @":\", null));
					foreach (var entry in Directory.EnumerateFileSystemEntries(drive, "*", SearchOption.AllDirectories))
					{
						string windows = letter + @":\" + entry.Substring(drive.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\');
						found.Add(Instance(repo, ns, windows, File.Exists(entry) ? new FileInfo(entry) : null));
					}
				}
			lock (repo.Sync)
			{
				ns.Instances.RemoveAll(i => i.Class.IsA("CIM_LogicalFile"));
				ns.Instances.AddRange(found);
			}
		}

		private static CimData Instance(CimRepository repo, CimNamespace ns, string windowsPath, FileInfo file)
		{
			string name = char.ToLowerInvariant(windowsPath[0]) + windowsPath.Substring(1);
			int slash = name.LastIndexOf('\\');
			string leaf = name.Substring(slash + 1);
			int dot = file == null ? -1 : leaf.LastIndexOf('.');
			var data = new CimData(ns.FindClass(file == null ? "Win32_Directory" : "CIM_DataFile")) { Server = repo.HostName, Namespace = ns.Name };
			data.Values["Name"] = name;
			data.Values["Caption"] = name;
			data.Values["Drive"] = name.Substring(0, 2);
			data.Values["Path"] = leaf.Length == 0 ? "" : name.Substring(2, slash - 1);
			data.Values["FileName"] = dot > 0 ? leaf.Substring(0, dot) : leaf;
			data.Values["Extension"] = dot > 0 ? leaf.Substring(dot + 1) : "";
			data.Values["FileType"] = file == null ? "File Folder" : (dot > 0 ? leaf.Substring(dot + 1) : "") + " File";
			data.Values["CSName"] = repo.HostName;
			if (file != null) data.Values["FileSize"] = (ulong)file.Length;
			return data;
		}

		/// <summary>Copy(FileName): the file (or folder with its content) copied to the full path given.</summary>
		[CimMethod("CIM_LogicalFile", "Copy")]
		private static void Copy(MethodCall call)
		{
			string source = HostDirectory.MapHostPath(call.Repository, (string)call.Target.Get("Name"));
			string target = call["FileName"] as string;
			if (string.IsNullOrEmpty(target))
			{
				call.ReturnValue = UnknownFailure;
				return;
			}
			string local = HostDirectory.MapHostPath(call.Repository, target);
			if (File.Exists(local) || Directory.Exists(local))
				call.ReturnValue = AlreadyExists;
			else if (File.Exists(source))
				File.Copy(source, local);
			else if (Directory.Exists(source))
				CopyFolder(source, local);
			else
				call.ReturnValue = InvalidObject;
		}

		private static void CopyFolder(string source, string target)
		{
			Directory.CreateDirectory(target);
			foreach (var f in Directory.GetFiles(source)) File.Copy(f, Path.Combine(target, Path.GetFileName(f)));
			foreach (var d in Directory.GetDirectories(source)) CopyFolder(d, Path.Combine(target, Path.GetFileName(d)));
		}

		/// <summary>Delete(): the file, or the folder with its content, removed.</summary>
		[CimMethod("CIM_LogicalFile", "Delete")]
		private static void Delete(MethodCall call)
		{
			string local = HostDirectory.MapHostPath(call.Repository, (string)call.Target.Get("Name"));
			if (File.Exists(local)) File.Delete(local);
			else if (Directory.Exists(local)) Directory.Delete(local, true);
			else call.ReturnValue = InvalidObject;
		}
	}
}
