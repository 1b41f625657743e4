// Stands in for the Windows WMI service with a Hyper-V host behind it: finds the host a server
// name means. Hosts are plain data files in one folder: LORRETRO_WMI_HOSTS names it, else the
// wmi-hosts folder beside System.Management.dll. "localhost", ".", 127.0.0.1, ::1 and this
// machine's own name mean localhost.xml; another name means <name>.xml, or the file whose HOST
// NAME (or ALIASES) is that name. A name with no file is a host that does not answer.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Xml;

namespace System.Management
{
	internal static class HostDirectory
	{
		public const string FolderVariable = "LORRETRO_WMI_HOSTS";
		public const string SchemaFile = "schema.xml";
		public const string LocalHost = "localhost";

		private static readonly Dictionary<string, Lazy<CimRepository>> Repositories =
			new Dictionary<string, Lazy<CimRepository>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// wmi-hosts beside System.Management.dll where it was installed (CodeBase: a test runner
		/// may load a shadow copy from elsewhere).
		/// </summary>
		public static string DefaultFolder
		{
			get
			{
				var asm = typeof(HostDirectory).Assembly;
				string dll = asm.Location;
				if (Uri.TryCreate(asm.CodeBase, UriKind.Absolute, out var uri) && uri.IsFile) dll = uri.LocalPath;
				return Path.Combine(Path.GetDirectoryName(dll) ?? ".", "wmi-hosts");
			}
		}

		public static string Folder
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable(FolderVariable);
				return Path.GetFullPath(string.IsNullOrEmpty(folder) ? DefaultFolder : folder);
			}
		}

		public static bool IsLocalName(string server)
		{
			if (string.IsNullOrEmpty(server) || server.Trim('.').Length == 0) return true;
			string s = server.TrimEnd('.');
			if (s.Equals(LocalHost, StringComparison.OrdinalIgnoreCase) || s == "127.0.0.1" || s == "::1" || s == "[::1]") return true;
			if (s.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)) return true;
			try
			{
				string own = Dns.GetHostName();
				return s.Split('.')[0].Equals(own.Split('.')[0], StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>The repository of the host, loaded on first use; COMException 0x800706BA when there is none.</summary>
		public static CimRepository Get(string server)
		{
			string folder = Folder;
			string file = FindFile(folder, server);
			if (file == null)
				throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
			Lazy<CimRepository> repo;
			lock (Repositories)
			{
				if (!Repositories.TryGetValue(file, out repo))
				{
					string schema = Path.Combine(folder, SchemaFile);
					// A folder of test hosts may leave the schema out; the shipped one is used then.
					if (!File.Exists(schema)) schema = Path.Combine(DefaultFolder, SchemaFile);
					repo = new Lazy<CimRepository>(() =>
					{
						var loaded = CimRepository.Load(file, schema);
						// The host on this machine takes console connections (ConsolePort).
						if (Path.GetFileNameWithoutExtension(file).Equals(LocalHost, StringComparison.OrdinalIgnoreCase))
							ConsolePort.Serve(loaded);
						return loaded;
					});
					Repositories[file] = repo;
				}
			}
			return repo.Value;
		}

		/// <summary>Whether the host of this name is the one in localhost.xml.</summary>
		public static bool IsLocalHost(string server)
		{
			string file = FindFile(Folder, server);
			return file != null && Path.GetFileNameWithoutExtension(file).Equals(LocalHost, StringComparison.OrdinalIgnoreCase);
		}

		private static string FindFile(string folder, string server)
		{
			if (!Directory.Exists(folder)) return null;
			string name = IsLocalName(server) ? LocalHost : server.Trim().TrimEnd('.');
			var files = Directory.GetFiles(folder, "*.xml")
				.Where(f => !Path.GetFileName(f).Equals(SchemaFile, StringComparison.OrdinalIgnoreCase)).ToList();
			string shortName = name.Split('.')[0];
			var byFile = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase))
				?? files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(shortName, StringComparison.OrdinalIgnoreCase));
			if (byFile != null) return byFile;
			foreach (var f in files)
			{
				var names = HostNames(f);
				if (names.Any(n => n.Equals(name, StringComparison.OrdinalIgnoreCase) || n.Equals(shortName, StringComparison.OrdinalIgnoreCase)))
					return f;
			}
			return null;
		}

		/// <summary>
		/// The local file of a Windows path on the host: X:\dir\file on host H is
		/// &lt;hosts folder&gt;/&lt;H's host file name without .xml&gt;.files/X/dir/file (\\server\share\x is
		/// .files/UNC/server/share/x). On the host that is this machine (localhost.xml), a full path
		/// of this machine's own file system (/dir/file) is that file itself, as a local path is on
		/// Windows. The folder the path lies in is made when missing.
		/// </summary>
		public static string MapHostPath(CimRepository repo, string windowsPath)
		{
			if (string.IsNullOrEmpty(windowsPath)) throw new ArgumentException("No path given", nameof(windowsPath));
			string root = Path.Combine(Path.GetDirectoryName(repo.FilePath) ?? ".", Path.GetFileNameWithoutExtension(repo.FilePath) + ".files");
			string p = windowsPath.Replace('/', '\\');
			string[] parts;
			if (IsOwnPath(repo, windowsPath))
				parts = new[] { Path.GetFullPath(windowsPath) }; // a rooted part: Path.Combine below gives it alone
			else if (p.StartsWith(@"\\", StringComparison.Ordinal))
				parts = new[] { "UNC" }.Concat(p.Substring(2).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
			else if (p.Length >= 2 && char.IsLetter(p[0]) && p[1] == ':')
				parts = new[] { char.ToUpperInvariant(p[0]).ToString() }.Concat(p.Substring(2).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
			else
				throw new ArgumentException("Not a full Windows path: " + windowsPath, nameof(windowsPath));
			string local = Path.Combine(new[] { root }.Concat(parts).ToArray());
			string folder = Path.GetDirectoryName(local);
			if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
			return local;
		}

		/// <summary>Whether the path is a full path of this machine's file system (not a Windows one) and the host this machine.</summary>
		public static bool IsOwnPath(CimRepository repo, string path) =>
			Path.DirectorySeparatorChar == '/' && path != null && path.StartsWith("/", StringComparison.Ordinal)
			&& Path.GetFileNameWithoutExtension(repo.FilePath).Equals(LocalHost, StringComparison.OrdinalIgnoreCase);

		/// <summary>The NAME and ALIASES of a host file's HOST element.</summary>
		private static IEnumerable<string> HostNames(string file)
		{
			try
			{
				using (var reader = XmlReader.Create(file))
				{
					reader.MoveToContent();
					var list = new List<string>();
					string n = reader.GetAttribute("NAME");
					if (n != null) list.Add(n);
					string a = reader.GetAttribute("ALIASES");
					if (a != null) list.AddRange(a.Split(',').Select(x => x.Trim()));
					return list;
				}
			}
			catch (XmlException)
			{
				return Enumerable.Empty<string>();
			}
		}
	}
}
