// Stands in for DiscUtils' VHDX format (the DiscUtils.Vhdx package, not served) and, through
// it, for the VHDX files of the WMI stand-in's Hyper-V host (its Image Management Service): VHDX
// written and read after the VHDX format specification (MS-VHDX 1.0): file type identifier, two
// headers and two region tables (CRC-32C), an empty log, the metadata region (file parameters,
// virtual disk size, page 83 id, sector sizes, parent locator) and the block allocation table.
// Blocks are whole: a block written to is FULLY_PRESENT (in a differencing disk it first takes the
// parent's data), an absent block reads as zeros or, in a differencing disk, from the parent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DiscUtils.Streams;

namespace DiscUtils.Vhdx
{
	internal sealed class VhdxFile : IDisposable
	{
		private const long KB = 1024, MB = 1024 * KB;
		private const long HeaderOffset1 = 64 * KB, HeaderOffset2 = 128 * KB, RegionOffset1 = 192 * KB, RegionOffset2 = 256 * KB;
		private const long LogOffset = 1 * MB, LogLength = 1 * MB, MetadataOffset = 2 * MB, MetadataLength = 1 * MB, BatOffset = 3 * MB;

		private static readonly Guid BatRegion = new Guid("2DC27766-F623-4200-9D64-115E9BFD4A08");
		private static readonly Guid MetadataRegion = new Guid("8B7CA206-4790-4B9A-B8FE-575F050F886E");
		private static readonly Guid FileParametersItem = new Guid("CAA16737-FA36-4D43-B3B6-33F0AA44E76B");
		private static readonly Guid VirtualDiskSizeItem = new Guid("2FA54224-CD1B-4876-B211-5DBED83BF4B8");
		private static readonly Guid Page83Item = new Guid("BECA12AB-B2E6-4523-93EF-C309E000C746");
		private static readonly Guid LogicalSectorItem = new Guid("8141BF1D-A96F-4709-BA47-F233A8FAAB5F");
		private static readonly Guid PhysicalSectorItem = new Guid("CDA348C7-445D-4471-9CC9-E9885251C556");
		private static readonly Guid ParentLocatorItem = new Guid("A8D35F2D-B30B-454D-ABF7-D3D84834AB0C");
		private static readonly Guid ParentLocatorType = new Guid("B04AEFB7-D19E-4A81-B789-25B8E9445913");

		private const ulong NotPresent = 0, FullyPresent = 6;

		private readonly FileStream file;
		private ulong[] bat;

		public ulong Size { get; private set; }
		public uint BlockSize { get; private set; }
		public uint LogicalSectorSize { get; private set; }
		public uint PhysicalSectorSize { get; private set; }
		public bool IsFixed { get; private set; }
		public bool HasParent { get; private set; }
		public Guid DiskId { get; private set; }
		public Guid DataWriteGuid { get; private set; }
		/// <summary>The parent locator entries (parent_linkage, relative_path, absolute_win32_path).</summary>
		public Dictionary<string, string> ParentLocator { get; private set; } = new Dictionary<string, string>();
		/// <summary>The parent's content, for a differencing disk whose parent was opened.</summary>
		public SparseStream Parent;
		public bool CanWrite => file.CanWrite;

		private VhdxFile(FileStream file)
		{
			this.file = file;
		}

		public static bool IsVhdx(string path)
		{
			using (var f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				var sig = new byte[8];
				return f.Read(sig, 0, 8) == 8 && Encoding.ASCII.GetString(sig) == "vhdxfile";
			}
		}

		private long ChunkRatio => (1L << 23) * LogicalSectorSize / BlockSize;
		private long DataBlocks => (long)((Size + BlockSize - 1) / BlockSize);
		private long BatEntries => (DataBlocks + ChunkRatio - 1) / ChunkRatio * (ChunkRatio + 1);
		private long BatIndex(long block) => block + block / ChunkRatio;

		#region Create

		/// <summary>Writes a new VHDX: fixed (all blocks allocated), dynamic, or differencing (parentLocator set).</summary>
		public static void Create(string path, ulong size, uint blockSize, uint logicalSectorSize, uint physicalSectorSize, bool isFixed,
			Guid parentDataWriteGuid, string parentRelativePath, string parentAbsolutePath)
		{
			using (var f = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite))
			{
				var v = new VhdxFile(f)
				{
					Size = size, BlockSize = blockSize, LogicalSectorSize = logicalSectorSize, PhysicalSectorSize = physicalSectorSize,
					IsFixed = isFixed, HasParent = parentAbsolutePath != null, DiskId = Guid.NewGuid(), DataWriteGuid = Guid.NewGuid()
				};
				if (v.HasParent)
				{
					v.ParentLocator["parent_linkage"] = parentDataWriteGuid.ToString("B");
					if (parentRelativePath != null) v.ParentLocator["relative_path"] = parentRelativePath;
					v.ParentLocator["absolute_win32_path"] = parentAbsolutePath;
				}
				var id = new byte[64 * KB];
				Encoding.ASCII.GetBytes("vhdxfile").CopyTo(id, 0);
				Encoding.Unicode.GetBytes("Microsoft Windows 10.0.14393.0").CopyTo(id, 8);
				v.WriteAt(0, id);
				v.WriteHeaders(1);
				var region = new byte[64 * KB];
				Encoding.ASCII.GetBytes("regi").CopyTo(region, 0);
				BitConverter.GetBytes(2u).CopyTo(region, 8);
				long batLength = RoundUp(v.BatEntries * 8, MB);
				WriteRegionEntry(region, 16, BatRegion, BatOffset, (uint)batLength);
				WriteRegionEntry(region, 48, MetadataRegion, MetadataOffset, (uint)MetadataLength);
				BitConverter.GetBytes(Crc32C(region)).CopyTo(region, 4);
				v.WriteAt(RegionOffset1, region);
				v.WriteAt(RegionOffset2, region);
				v.WriteMetadata();
				v.bat = new ulong[v.BatEntries];
				long end = BatOffset + batLength;
				if (isFixed)
				{
					for (long b = 0; b < v.DataBlocks; b++)
					{
						v.bat[v.BatIndex(b)] = ((ulong)(end / MB) << 20) | FullyPresent;
						end += blockSize;
					}
				}
				v.WriteBat();
				f.SetLength(Math.Max(f.Length, end));
			}
		}

		private static void WriteRegionEntry(byte[] region, int at, Guid id, long offset, uint length)
		{
			id.ToByteArray().CopyTo(region, at);
			BitConverter.GetBytes(offset).CopyTo(region, at + 16);
			BitConverter.GetBytes(length).CopyTo(region, at + 24);
			BitConverter.GetBytes(1u).CopyTo(region, at + 28);
		}

		private void WriteHeaders(ulong sequence)
		{
			var h = new byte[4 * KB];
			Encoding.ASCII.GetBytes("head").CopyTo(h, 0);
			BitConverter.GetBytes(sequence).CopyTo(h, 8);
			Guid.NewGuid().ToByteArray().CopyTo(h, 16);
			DataWriteGuid.ToByteArray().CopyTo(h, 32);
			BitConverter.GetBytes((ushort)1).CopyTo(h, 66);
			BitConverter.GetBytes((uint)LogLength).CopyTo(h, 68);
			BitConverter.GetBytes((ulong)LogOffset).CopyTo(h, 72);
			BitConverter.GetBytes(Crc32C(h)).CopyTo(h, 4);
			WriteAt(HeaderOffset1, h);
			h[4] = h[5] = h[6] = h[7] = 0;
			BitConverter.GetBytes(sequence + 1).CopyTo(h, 8);
			BitConverter.GetBytes(Crc32C(h)).CopyTo(h, 4);
			WriteAt(HeaderOffset2, h);
		}

		/// <summary>Writes the metadata region anew from the properties (also after a new parent).</summary>
		private void WriteMetadata()
		{
			var m = new byte[MetadataLength];
			Encoding.ASCII.GetBytes("metadata").CopyTo(m, 0);
			var items = new List<Tuple<Guid, byte[], uint>>
			{
				Tuple.Create(FileParametersItem, BitConverter.GetBytes(BlockSize).Concat(BitConverter.GetBytes((IsFixed ? 1u : 0u) | (HasParent ? 2u : 0u))).ToArray(), 4u),
				Tuple.Create(VirtualDiskSizeItem, BitConverter.GetBytes(Size), 6u),
				Tuple.Create(Page83Item, DiskId.ToByteArray(), 6u),
				Tuple.Create(LogicalSectorItem, BitConverter.GetBytes(LogicalSectorSize), 6u),
				Tuple.Create(PhysicalSectorItem, BitConverter.GetBytes(PhysicalSectorSize), 6u)
			};
			if (HasParent) items.Add(Tuple.Create(ParentLocatorItem, LocatorBytes(), 4u));
			BitConverter.GetBytes((ushort)items.Count).CopyTo(m, 10);
			int data = (int)(64 * KB);
			for (int i = 0; i < items.Count; i++)
			{
				int e = 32 + i * 32;
				items[i].Item1.ToByteArray().CopyTo(m, e);
				BitConverter.GetBytes((uint)data).CopyTo(m, e + 16);
				BitConverter.GetBytes((uint)items[i].Item2.Length).CopyTo(m, e + 20);
				BitConverter.GetBytes(items[i].Item3).CopyTo(m, e + 24);
				items[i].Item2.CopyTo(m, data);
				data += (int)RoundUp(items[i].Item2.Length, 8);
			}
			WriteAt(MetadataOffset, m);
		}

		private byte[] LocatorBytes()
		{
			var entries = ParentLocator.ToList();
			var ms = new MemoryStream();
			var head = new byte[20 + entries.Count * 12];
			ParentLocatorType.ToByteArray().CopyTo(head, 0);
			BitConverter.GetBytes((ushort)entries.Count).CopyTo(head, 18);
			ms.Write(head, 0, head.Length);
			for (int i = 0; i < entries.Count; i++)
			{
				byte[] k = Encoding.Unicode.GetBytes(entries[i].Key), val = Encoding.Unicode.GetBytes(entries[i].Value);
				int at = 20 + i * 12;
				BitConverter.GetBytes((uint)ms.Position).CopyTo(head, at);
				ms.Write(k, 0, k.Length);
				BitConverter.GetBytes((uint)ms.Position).CopyTo(head, at + 4);
				ms.Write(val, 0, val.Length);
				BitConverter.GetBytes((ushort)k.Length).CopyTo(head, at + 8);
				BitConverter.GetBytes((ushort)val.Length).CopyTo(head, at + 10);
			}
			var result = ms.ToArray();
			head.CopyTo(result, 0);
			return result;
		}

		private void WriteBat()
		{
			var b = new byte[bat.Length * 8];
			for (int i = 0; i < bat.Length; i++) BitConverter.GetBytes(bat[i]).CopyTo(b, i * 8);
			WriteAt(BatOffset, b);
		}

		#endregion

		#region Open

		public static VhdxFile Open(string path, bool writable)
		{
			var f = new FileStream(path, FileMode.Open, writable ? FileAccess.ReadWrite : FileAccess.Read, FileShare.ReadWrite);
			try
			{
				var v = new VhdxFile(f);
				v.Load();
				return v;
			}
			catch
			{
				f.Dispose();
				throw;
			}
		}

		private void Load()
		{
			var h1 = ReadAt(HeaderOffset1, (int)(4 * KB));
			var h2 = ReadAt(HeaderOffset2, (int)(4 * KB));
			bool ok1 = ValidHeader(h1, "head"), ok2 = ValidHeader(h2, "head");
			if (!ok1 && !ok2) throw new InvalidDataException("Not a valid VHDX file (no valid header)");
			var h = !ok2 || (ok1 && BitConverter.ToUInt64(h1, 8) >= BitConverter.ToUInt64(h2, 8)) ? h1 : h2;
			DataWriteGuid = new Guid(h.Skip(32).Take(16).ToArray());
			var region = ReadAt(RegionOffset1, (int)(64 * KB));
			if (!ValidHeader(region, "regi")) region = ReadAt(RegionOffset2, (int)(64 * KB));
			if (!ValidHeader(region, "regi")) throw new InvalidDataException("Not a valid VHDX file (no valid region table)");
			long batOffset = 0, metaOffset = 0;
			uint batLength = 0;
			for (int i = 0; i < BitConverter.ToUInt32(region, 8); i++)
			{
				int e = 16 + i * 32;
				var id = new Guid(region.Skip(e).Take(16).ToArray());
				if (id == BatRegion)
				{
					batOffset = BitConverter.ToInt64(region, e + 16);
					batLength = BitConverter.ToUInt32(region, e + 24);
				}
				else if (id == MetadataRegion) metaOffset = BitConverter.ToInt64(region, e + 16);
			}
			var m = ReadAt(metaOffset, (int)(64 * KB));
			if (Encoding.ASCII.GetString(m, 0, 8) != "metadata") throw new InvalidDataException("Not a valid VHDX file (no metadata)");
			for (int i = 0; i < BitConverter.ToUInt16(m, 10); i++)
			{
				int e = 32 + i * 32;
				var id = new Guid(m.Skip(e).Take(16).ToArray());
				var item = ReadAt(metaOffset + BitConverter.ToUInt32(m, e + 16), (int)BitConverter.ToUInt32(m, e + 20));
				if (id == FileParametersItem)
				{
					BlockSize = BitConverter.ToUInt32(item, 0);
					uint flags = BitConverter.ToUInt32(item, 4);
					IsFixed = (flags & 1) != 0;
					HasParent = (flags & 2) != 0;
				}
				else if (id == VirtualDiskSizeItem) Size = BitConverter.ToUInt64(item, 0);
				else if (id == Page83Item) DiskId = new Guid(item);
				else if (id == LogicalSectorItem) LogicalSectorSize = BitConverter.ToUInt32(item, 0);
				else if (id == PhysicalSectorItem) PhysicalSectorSize = BitConverter.ToUInt32(item, 0);
				else if (id == ParentLocatorItem)
				{
					for (int k = 0; k < BitConverter.ToUInt16(item, 18); k++)
					{
						int at = 20 + k * 12;
						string key = Encoding.Unicode.GetString(item, (int)BitConverter.ToUInt32(item, at), BitConverter.ToUInt16(item, at + 8));
						ParentLocator[key] = Encoding.Unicode.GetString(item, (int)BitConverter.ToUInt32(item, at + 4), BitConverter.ToUInt16(item, at + 10));
					}
				}
			}
			var b = ReadAt(batOffset, (int)Math.Min(batLength, BatEntries * 8));
			bat = new ulong[BatEntries];
			for (int i = 0; i < bat.Length && i * 8 + 8 <= b.Length; i++) bat[i] = BitConverter.ToUInt64(b, i * 8);
		}

		private static bool ValidHeader(byte[] h, string signature)
		{
			if (Encoding.ASCII.GetString(h, 0, 4) != signature) return false;
			uint stored = BitConverter.ToUInt32(h, 4);
			var copy = (byte[])h.Clone();
			copy[4] = copy[5] = copy[6] = copy[7] = 0;
			return Crc32C(copy) == stored;
		}

		/// <summary>Points a differencing disk at another parent (the parent locator and its linkage).</summary>
		public void SetParent(Guid parentDataWriteGuid, string relativePath, string absolutePath)
		{
			ParentLocator = new Dictionary<string, string> { ["parent_linkage"] = parentDataWriteGuid.ToString("B") };
			if (relativePath != null) ParentLocator["relative_path"] = relativePath;
			ParentLocator["absolute_win32_path"] = absolutePath;
			WriteMetadata();
		}

		/// <summary>Gives the disk the ids of another (a disk written anew in its place keeps its children linked).</summary>
		public void SetIdentity(Guid diskId, Guid dataWriteGuid)
		{
			DiskId = diskId;
			DataWriteGuid = dataWriteGuid;
			WriteHeaders(1);
			WriteMetadata();
		}

		#endregion

		#region Content

		/// <summary>The ranges of the virtual disk this file itself holds data for.</summary>
		public IEnumerable<StreamExtent> OwnExtents()
		{
			for (long blk = 0; blk < DataBlocks; blk++)
				if ((bat[BatIndex(blk)] & 7) == FullyPresent)
				{
					long start = blk * BlockSize;
					yield return new StreamExtent(start, Math.Min(BlockSize, (long)Size - start));
				}
		}

		public int Read(long position, byte[] buffer, int offset, int count)
		{
			int done = 0;
			while (done < count && position < (long)Size)
			{
				long blk = position / BlockSize;
				int inBlock = (int)(position % BlockSize);
				int n = (int)Math.Min(Math.Min(count - done, BlockSize - inBlock), (long)Size - position);
				ulong entry = bat[BatIndex(blk)];
				if ((entry & 7) == FullyPresent)
				{
					file.Position = (long)(entry >> 20) * MB + inBlock;
					ReadFully(file, buffer, offset + done, n);
				}
				else if (HasParent && Parent != null)
					ReadParent(position, buffer, offset + done, n);
				else
					Array.Clear(buffer, offset + done, n);
				done += n;
				position += n;
			}
			return done;
		}

		public void Write(long position, byte[] buffer, int offset, int count)
		{
			int done = 0;
			while (done < count)
			{
				long blk = position / BlockSize;
				int inBlock = (int)(position % BlockSize);
				int n = (int)Math.Min(count - done, BlockSize - inBlock);
				long at = EnsureBlock(blk);
				file.Position = at + inBlock;
				file.Write(buffer, offset + done, n);
				done += n;
				position += n;
			}
		}

		/// <summary>The file offset of a block, allocating it (whole, at the end of the file) when absent.</summary>
		private long EnsureBlock(long blk)
		{
			ulong entry = bat[BatIndex(blk)];
			if ((entry & 7) == FullyPresent) return (long)(entry >> 20) * MB;
			long at = RoundUp(file.Length, MB);
			file.SetLength(at + BlockSize);
			if (HasParent && Parent != null)
			{
				var data = new byte[BlockSize];
				long start = blk * BlockSize;
				int n = (int)Math.Min(BlockSize, (long)Size - start);
				ReadParent(start, data, 0, n);
				file.Position = at;
				file.Write(data, 0, n);
			}
			bat[BatIndex(blk)] = ((ulong)(at / MB) << 20) | FullyPresent;
			file.Position = BatOffset + BatIndex(blk) * 8;
			file.Write(BitConverter.GetBytes(bat[BatIndex(blk)]), 0, 8);
			return at;
		}

		#endregion

		private void ReadParent(long position, byte[] buffer, int offset, int count)
		{
			Parent.Position = position;
			ReadFully(Parent, buffer, offset, count);
		}

		private byte[] ReadAt(long offset, int length)
		{
			var b = new byte[length];
			file.Position = offset;
			ReadFully(file, b, 0, length);
			return b;
		}

		private void WriteAt(long offset, byte[] data)
		{
			file.Position = offset;
			file.Write(data, 0, data.Length);
		}

		private static void ReadFully(Stream s, byte[] b, int offset, int count)
		{
			while (count > 0)
			{
				int n = s.Read(b, offset, count);
				if (n <= 0)
				{
					Array.Clear(b, offset, count);
					return;
				}
				offset += n;
				count -= n;
			}
		}

		private static long RoundUp(long value, long unit) => (value + unit - 1) / unit * unit;

		private static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(i =>
		{
			uint c = (uint)i;
			for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0x82F63B78u ^ (c >> 1) : c >> 1;
			return c;
		}).ToArray();

		/// <summary>CRC-32C (Castagnoli), as the VHDX headers and region tables carry it.</summary>
		public static uint Crc32C(byte[] data)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in data) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}

		public void Flush() => file.Flush();

		public void Dispose() => file.Dispose();
	}
}
