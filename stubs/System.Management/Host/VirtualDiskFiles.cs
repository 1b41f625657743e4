// Stands in for the Windows WMI service with a Hyper-V host behind it: the virtual hard disk
// files the Image Management Service works on. They are real files (HostDirectory.MapHostPath):
// VHD through DiscUtils, VHDX through the DiscUtils.Vhdx stand-in (VhdxFile, Disk). What the
// service reports (format, type, sizes, parent, id) is read from the file; a new size, type or
// format is made by writing a new file and copying the disk's data into it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DiscUtils;
using DiscUtils.Streams;
using DiscUtils.Vhdx;
using VhdDisk = DiscUtils.Vhd.Disk;
using VhdImage = DiscUtils.Vhd.DiskImageFile;

namespace System.Management
{
	/// <summary>What Msvm_VirtualHardDiskSettingData and Msvm_VirtualHardDiskState tell of a disk file.</summary>
	internal sealed class VirtualDiskFacts
	{
		// Format: 2 VHD, 3 VHDX. Type: 2 fixed, 3 dynamic, 4 differencing.
		public const ushort Vhd = 2, Vhdx = 3, Fixed = 2, Dynamic = 3, Differencing = 4;

		public ushort Format;
		public ushort Type;
		public ulong MaxInternalSize;
		public uint BlockSize;
		public uint LogicalSectorSize;
		public uint PhysicalSectorSize;
		public string VirtualDiskId;
		/// <summary>The parent as the file names it (a Windows path); null for no parent.</summary>
		public string ParentPath;
		public string ParentRelativePath;
		public Guid ParentLink;
		/// <summary>The id a child links to: the VHD footer's unique id, the VHDX DataWriteGuid.</summary>
		public Guid LinkId;
		public ulong FileSize;
	}

	/// <summary>A disk's virtual content (through its parents), read and written by offset.</summary>
	internal abstract class VirtualDiskContent : IDisposable
	{
		public abstract long Length { get; }
		/// <summary>The ranges that may hold data (others read as zeros or as the parent's).</summary>
		public abstract IEnumerable<KeyValuePair<long, long>> Extents { get; }
		public abstract void Read(long position, byte[] buffer, int offset, int count);
		public abstract void Write(long position, byte[] buffer, int offset, int count);
		public abstract void Dispose();
	}

	internal static class VirtualDiskFiles
	{
		private const long MB = 1024 * 1024;

		public static bool IsVhdxPath(string windowsPath) => windowsPath.EndsWith(".vhdx", StringComparison.OrdinalIgnoreCase);
		public static bool IsVhdPath(string windowsPath) => windowsPath.EndsWith(".vhd", StringComparison.OrdinalIgnoreCase);

		public static VirtualDiskFacts Read(string local)
		{
			var facts = new VirtualDiskFacts { FileSize = (ulong)new FileInfo(local).Length };
			if (VhdxFile.IsVhdx(local))
			{
				using (var v = VhdxFile.Open(local, false))
				{
					facts.Format = VirtualDiskFacts.Vhdx;
					facts.Type = v.HasParent ? VirtualDiskFacts.Differencing : v.IsFixed ? VirtualDiskFacts.Fixed : VirtualDiskFacts.Dynamic;
					facts.MaxInternalSize = v.Size;
					facts.BlockSize = v.IsFixed ? 0 : v.BlockSize;
					facts.LogicalSectorSize = v.LogicalSectorSize;
					facts.PhysicalSectorSize = v.PhysicalSectorSize;
					facts.VirtualDiskId = v.DiskId.ToString("B").ToUpperInvariant();
					facts.LinkId = v.DataWriteGuid;
					if (v.HasParent)
					{
						v.ParentLocator.TryGetValue("absolute_win32_path", out facts.ParentPath);
						v.ParentLocator.TryGetValue("relative_path", out facts.ParentRelativePath);
						if (v.ParentLocator.TryGetValue("parent_linkage", out string link)) Guid.TryParse(link, out facts.ParentLink);
					}
				}
				return facts;
			}
			using (var image = new VhdImage(new FileStream(local, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Ownership.Dispose))
			{
				var info = image.Information;
				facts.Format = VirtualDiskFacts.Vhd;
				facts.MaxInternalSize = (ulong)info.CurrentSize;
				facts.LogicalSectorSize = facts.PhysicalSectorSize = 512;
				facts.VirtualDiskId = image.UniqueId.ToString("B").ToUpperInvariant();
				facts.LinkId = image.UniqueId;
				switch (info.DiskType.ToString())
				{
					case "Fixed":
						facts.Type = VirtualDiskFacts.Fixed;
						break;
					case "Dynamic":
						facts.Type = VirtualDiskFacts.Dynamic;
						facts.BlockSize = (uint)info.DynamicBlockSize;
						break;
					default:
						facts.Type = VirtualDiskFacts.Differencing;
						facts.BlockSize = (uint)info.DynamicBlockSize;
						facts.ParentLink = info.DynamicParentUniqueId;
						var locations = image.GetParentLocations();
						facts.ParentPath = locations.FirstOrDefault(l => l.Length > 1 && l[1] == ':' || l.StartsWith(@"\\", StringComparison.Ordinal));
						facts.ParentRelativePath = locations.FirstOrDefault(l => l != facts.ParentPath && !Path.IsPathRooted(l));
						break;
				}
			}
			return facts;
		}

		/// <summary>
		/// Writes a new disk file. A differencing disk takes the parent's logical sector size and
		/// size (a VHDX one another size where given); the parent is named by its Windows path and opened at its local file.
		/// </summary>
		public static void Create(string local, ushort format, ushort type, ulong size, uint blockSize, uint logicalSectorSize,
			uint physicalSectorSize, string parentWindowsPath, string parentLocal, string windowsPath)
		{
			string relative = parentWindowsPath == null ? null : RelativePath(windowsPath, parentWindowsPath);
			if (format == VirtualDiskFacts.Vhdx)
			{
				Guid link = Guid.Empty;
				if (type == VirtualDiskFacts.Differencing)
				{
					var parent = Read(parentLocal);
					if (size == 0) size = parent.MaxInternalSize;
					logicalSectorSize = parent.LogicalSectorSize;
					link = parent.LinkId;
				}
				if (logicalSectorSize == 0) logicalSectorSize = 512;
				if (physicalSectorSize == 0) physicalSectorSize = 4096;
				if (blockSize == 0) blockSize = type == VirtualDiskFacts.Differencing ? (uint)(2 * MB) : (uint)(32 * MB);
				VhdxFile.Create(local, size, blockSize, logicalSectorSize, physicalSectorSize, type == VirtualDiskFacts.Fixed,
					link, relative, type == VirtualDiskFacts.Differencing ? parentWindowsPath : null);
				return;
			}
			using (var fs = new FileStream(local, FileMode.CreateNew, FileAccess.ReadWrite))
			{
				if (type == VirtualDiskFacts.Fixed)
					VhdDisk.InitializeFixed(fs, Ownership.None, (long)size).Dispose();
				else if (type == VirtualDiskFacts.Dynamic)
					VhdDisk.InitializeDynamic(fs, Ownership.None, (long)size, blockSize == 0 ? 2 * MB : blockSize).Dispose();
				else
					using (var parent = new VhdImage(new FileStream(parentLocal, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Ownership.Dispose))
						VhdDisk.InitializeDifferencing(fs, Ownership.None, parent, Ownership.None, parentWindowsPath, relative,
							File.GetLastWriteTimeUtc(parentLocal)).Dispose();
			}
		}

		/// <summary>The parent's path relative to the child's folder (.\name, ..\dir\name), where both are on one drive or share.</summary>
		private static string RelativePath(string childWindowsPath, string parentWindowsPath)
		{
			var child = childWindowsPath.Split('\\');
			var parent = parentWindowsPath.Split('\\');
			if (!child[0].Equals(parent[0], StringComparison.OrdinalIgnoreCase)) return null;
			int same = 0;
			while (same < child.Length - 1 && same < parent.Length - 1 && child[same].Equals(parent[same], StringComparison.OrdinalIgnoreCase)) same++;
			var up = Enumerable.Repeat("..", child.Length - 1 - same);
			return (same == child.Length - 1 ? ".\\" : "") + string.Join("\\", up.Concat(parent.Skip(same)));
		}

		/// <summary>
		/// Points a differencing disk at another parent file. A parent whose id is not the one the
		/// child was made from is refused unless the mismatch is to be ignored.
		/// </summary>
		public static void SetParent(string childLocal, string childWindowsPath, string parentLocal, string parentWindowsPath, bool ignoreIdMismatch)
		{
			var child = Read(childLocal);
			var parent = Read(parentLocal);
			if (child.Type != VirtualDiskFacts.Differencing) throw new JobFailedException(32773, "The virtual hard disk is not a differencing disk.");
			if (child.Format != parent.Format) throw new JobFailedException(32773, "The parent virtual hard disk has another format.");
			if (!ignoreIdMismatch && child.ParentLink != parent.LinkId)
				throw new JobFailedException(32768, "The identifier of the parent virtual hard disk does not match the one the differencing disk was made from.");
			string relative = RelativePath(childWindowsPath, parentWindowsPath);
			if (child.Format == VirtualDiskFacts.Vhdx)
			{
				using (var v = VhdxFile.Open(childLocal, true))
					v.SetParent(parent.LinkId, relative, parentWindowsPath);
				return;
			}
			VhdSetParent(childLocal, parent.LinkId, File.GetLastWriteTimeUtc(parentLocal), parentWindowsPath, relative);
		}

		/// <summary>Gives a disk written anew the ids of the one it replaces, so differencing disks made from it stay linked.</summary>
		public static void KeepIdentity(string local, VirtualDiskFacts old)
		{
			if (old.Format == VirtualDiskFacts.Vhdx)
			{
				using (var v = VhdxFile.Open(local, true))
					v.SetIdentity(Guid.Parse(old.VirtualDiskId), old.LinkId);
				return;
			}
			using (var f = new FileStream(local, FileMode.Open, FileAccess.ReadWrite))
			{
				var id = BigEndianGuid(old.LinkId);
				// The footer is at the end of the file and, for a dynamic disk, copied at its start.
				foreach (long at in new[] { f.Length - 512, 0L })
				{
					var footer = new byte[512];
					f.Position = at;
					f.Read(footer, 0, 512);
					if (Encoding.ASCII.GetString(footer, 0, 8) != "conectix") continue;
					id.CopyTo(footer, 68);
					Array.Clear(footer, 64, 4);
					uint sum = 0;
					foreach (byte b in footer) sum += b;
					PutBigEndian32(footer, 64, ~sum);
					f.Position = at;
					f.Write(footer, 0, 512);
				}
			}
		}

		/// <summary>A GUID in the field order VHD keeps it (big-endian).</summary>
		private static byte[] BigEndianGuid(Guid g)
		{
			var id = g.ToByteArray();
			Array.Reverse(id, 0, 4);
			Array.Reverse(id, 4, 2);
			Array.Reverse(id, 6, 2);
			return id;
		}

		/// <summary>
		/// Rewrites the parent fields of a VHD dynamic header (unique id, time stamp, name and the
		/// W2ku/W2ru locators in the space they have), with its checksum.
		/// </summary>
		private static void VhdSetParent(string local, Guid parentId, DateTime parentTime, string absolute, string relative)
		{
			using (var f = new FileStream(local, FileMode.Open, FileAccess.ReadWrite))
			{
				var footer = new byte[512];
				f.Position = 0;
				f.Read(footer, 0, 512);
				long dynOffset = BigEndian64(footer, 16);
				var h = new byte[1024];
				f.Position = dynOffset;
				f.Read(h, 0, 1024);
				BigEndianGuid(parentId).CopyTo(h, 40);
				PutBigEndian32(h, 56, (uint)(parentTime - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
				Array.Clear(h, 64, 512);
				var name = Encoding.BigEndianUnicode.GetBytes(absolute.Substring(absolute.LastIndexOf('\\') + 1));
				Array.Copy(name, 0, h, 64, Math.Min(name.Length, 512));
				for (int i = 0; i < 8; i++)
				{
					int e = 576 + i * 24;
					string code = Encoding.ASCII.GetString(h, e, 4);
					string value = code == "W2ku" ? absolute : code == "W2ru" ? relative ?? absolute : null;
					if (value == null) continue;
					uint space = BigEndian32(h, e + 4);
					if (space < 512) space *= 512;
					var data = Encoding.Unicode.GetBytes(value);
					if (data.Length > space) throw new JobFailedException(32773, "The parent path is too long for the virtual hard disk.");
					long at = BigEndian64(h, e + 16);
					f.Position = at;
					f.Write(new byte[space], 0, (int)space);
					f.Position = at;
					f.Write(data, 0, data.Length);
					PutBigEndian32(h, e + 8, (uint)data.Length);
				}
				Array.Clear(h, 36, 4);
				uint sum = 0;
				foreach (byte b in h) sum += b;
				PutBigEndian32(h, 36, ~sum);
				f.Position = dynOffset;
				f.Write(h, 0, 1024);
			}
		}

		private static uint BigEndian32(byte[] b, int at) => (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);
		private static long BigEndian64(byte[] b, int at) => (long)((ulong)BigEndian32(b, at) << 32 | BigEndian32(b, at + 4));

		private static void PutBigEndian32(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		#region Content

		/// <summary>Opens a disk's content through its parents; map turns a parent's Windows path into its local file.</summary>
		public static VirtualDiskContent Open(string local, bool writable, Func<string, string> map)
		{
			var chain = new List<string> { local };
			for (var facts = Read(local); facts.Type == VirtualDiskFacts.Differencing; facts = Read(chain.Last()))
				chain.Add(ParentLocal(chain.Last(), facts, map));
			if (VhdxFile.IsVhdx(local)) return new DiskContent(new Disk(chain, writable ? FileAccess.ReadWrite : FileAccess.Read));
			return new DiskContent(new VhdDisk(chain.Select((f, i) => new VhdImage(new FileStream(f, FileMode.Open, i == 0 && writable ? FileAccess.ReadWrite : FileAccess.Read,
				FileShare.ReadWrite), Ownership.Dispose)).ToList(), Ownership.Dispose));
		}

		/// <summary>The local file of a disk's parent: its absolute path, else its relative one beside the disk.</summary>
		public static string ParentLocal(string local, VirtualDiskFacts facts, Func<string, string> map)
		{
			if (facts.ParentPath != null)
			{
				string p = map(facts.ParentPath);
				if (File.Exists(p)) return p;
			}
			if (facts.ParentRelativePath != null)
			{
				string relative = facts.ParentRelativePath.Replace('\\', '/');
				string p = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(local) ?? ".", relative.StartsWith("./", StringComparison.Ordinal) ? relative.Substring(2) : relative));
				if (File.Exists(p)) return p;
			}
			throw new JobFailedException(32779, $"The parent virtual hard disk '{facts.ParentPath}' was not found.");
		}

		/// <summary>
		/// Copies the data of one disk into another, up to the smaller size. Zeros are left out
		/// where the target reads zeros anyway; a differencing target takes only what differs
		/// from its parent.
		/// </summary>
		public static void Copy(VirtualDiskContent from, VirtualDiskContent to, VirtualDiskContent toParent)
		{
			const int chunk = (int)MB;
			var a = new byte[chunk];
			var b = new byte[chunk];
			long limit = Math.Min(from.Length, to.Length);
			foreach (var extent in from.Extents)
				for (long pos = extent.Key; pos < Math.Min(extent.Key + extent.Value, limit); pos += chunk - pos % chunk)
				{
					int n = (int)Math.Min(Math.Min(chunk - pos % chunk, extent.Key + extent.Value - pos), limit - pos);
					from.Read(pos, a, 0, n);
					if (toParent != null)
					{
						toParent.Read(pos, b, 0, n);
						if (Same(a, b, n)) continue;
					}
					else if (Same(a, null, n)) continue;
					to.Write(pos, a, 0, n);
				}
		}

		private static bool Same(byte[] a, byte[] b, int n)
		{
			for (int i = 0; i < n; i++)
				if (a[i] != (b == null ? 0 : b[i])) return false;
			return true;
		}

		/// <summary>
		/// The least size the disk can be shrunk to: the end of its last partition (MBR or GPT),
		/// else of its last data, in whole megabytes.
		/// </summary>
		public static ulong MinimumSize(VirtualDiskContent content, uint sectorSize)
		{
			var s0 = new byte[512];
			content.Read(0, s0, 0, 512);
			long end = 0;
			if (s0[510] == 0x55 && s0[511] == 0xAA)
			{
				for (int i = 0; i < 4; i++)
				{
					int e = 446 + i * 16;
					if (s0[e + 4] == 0) continue;
					if (s0[e + 4] == 0xEE)
					{
						var gpt = new byte[512];
						content.Read(sectorSize, gpt, 0, 512);
						if (Encoding.ASCII.GetString(gpt, 0, 8) != "EFI PART") continue;
						long entries = BitConverter.ToInt64(gpt, 72);
						int count = BitConverter.ToInt32(gpt, 80), size = BitConverter.ToInt32(gpt, 84);
						var table = new byte[count * size];
						content.Read(entries * sectorSize, table, 0, table.Length);
						for (int k = 0; k < count; k++)
							if (BitConverter.ToInt64(table, k * size) != 0 || BitConverter.ToInt64(table, k * size + 8) != 0)
								end = Math.Max(end, (BitConverter.ToInt64(table, k * size + 40) + 1) * sectorSize);
						end += 33 * sectorSize; // the backup table and header behind the last partition
					}
					else
						end = Math.Max(end, ((long)BitConverter.ToUInt32(s0, e + 8) + BitConverter.ToUInt32(s0, e + 12)) * sectorSize);
				}
			}
			else
				foreach (var extent in content.Extents)
					end = Math.Max(end, extent.Key + extent.Value);
			return (ulong)((Math.Min(end, content.Length) + MB - 1) / MB * MB);
		}

		private sealed class DiskContent : VirtualDiskContent
		{
			private readonly VirtualDisk disk;

			public DiskContent(VirtualDisk disk)
			{
				this.disk = disk;
			}

			public override long Length => disk.Capacity;
			public override IEnumerable<KeyValuePair<long, long>> Extents =>
				disk.Content.Extents.Select(e => new KeyValuePair<long, long>(e.Start, e.Length)).ToList();

			public override void Read(long position, byte[] buffer, int offset, int count)
			{
				disk.Content.Position = position;
				while (count > 0)
				{
					int n = disk.Content.Read(buffer, offset, count);
					if (n <= 0)
					{
						Array.Clear(buffer, offset, count);
						return;
					}
					offset += n;
					count -= n;
				}
			}

			public override void Write(long position, byte[] buffer, int offset, int count)
			{
				disk.Content.Position = position;
				disk.Content.Write(buffer, offset, count);
			}

			public override void Dispose() => disk.Dispose();
		}

		#endregion
	}
}
