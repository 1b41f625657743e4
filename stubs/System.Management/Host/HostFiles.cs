// Stands in for the Windows WMI service with a Hyper-V host behind it: the files of the host that
// its host file lists under FILES (the virtual machines' disks, disc images such as the
// integration services setup disc). None is shipped: each one missing is made when the host is
// loaded, at its place under <host>.files (HostDirectory.MapHostPath). DISK is an empty virtual
// hard disk of its TYPE (Fixed or Dynamic) and SIZE in bytes, VHD or VHDX by its extension
// (VirtualDiskFiles.Create); ISO is an empty ISO 9660 disc image, its volume named after the file.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DiscUtils.Iso9660;

namespace System.Management
{
	internal static class HostFiles
	{
		public static void Make(CimRepository repo, XElement files)
		{
			foreach (var entry in files?.Elements() ?? Enumerable.Empty<XElement>())
			{
				string path = (string)entry.Attribute("PATH");
				string local = HostDirectory.MapHostPath(repo, path);
				if (File.Exists(local)) continue;
				// Made under another name and then moved in place, so a process loading the same
				// host at once never sees half a file.
				string made = local + "." + Guid.NewGuid().ToString("N");
				try
				{
					if (entry.Name == "DISK") MakeDisk(repo, entry, path, made);
					else if (entry.Name == "ISO") new CDBuilder { VolumeIdentifier = VolumeName(path) }.Build(made);
					else throw new InvalidOperationException($"WMI data: unknown host file {entry.Name} ({path}) in {repo.FilePath}");
					if (!File.Exists(local)) File.Move(made, local);
				}
				finally
				{
					if (File.Exists(made)) File.Delete(made);
				}
			}
		}

		private static void MakeDisk(CimRepository repo, XElement entry, string path, string local)
		{
			string type = (string)entry.Attribute("TYPE");
			bool vhdx = VirtualDiskFiles.IsVhdxPath(path);
			if (!vhdx && !VirtualDiskFiles.IsVhdPath(path) || type != "Fixed" && type != "Dynamic")
				throw new InvalidOperationException($"WMI data: host file DISK {path} needs a .vhd or .vhdx path and TYPE Fixed or Dynamic, in {repo.FilePath}");
			VirtualDiskFiles.Create(local, vhdx ? VirtualDiskFacts.Vhdx : VirtualDiskFacts.Vhd, type == "Fixed" ? VirtualDiskFacts.Fixed : VirtualDiskFacts.Dynamic,
				(ulong)entry.Attribute("SIZE"), 0, 0, 0, null, null, path);
		}

		/// <summary>The file's name as an ISO 9660 volume identifier (upper-case letters, digits and _).</summary>
		private static string VolumeName(string path) =>
			new string(Path.GetFileNameWithoutExtension(path.Substring(path.LastIndexOf('\\') + 1)).ToUpperInvariant()
				.Select(ch => ch >= 'A' && ch <= 'Z' || ch >= '0' && ch <= '9' ? ch : '_').Take(32).ToArray());
	}
}
