// Stands in for DiscUtils' VHDX format (the DiscUtils.Vhdx package, not served): the disk that
// VirtualDisk.OpenDisk opens for a .vhdx or .avhdx file once this assembly is registered
// (SetupHelper.RegisterAssembly finds DiskFactory by its VirtualDiskFactory attribute). A disk is
// its file and, for a differencing disk, the parents below it (each found by its relative path,
// else its absolute one); its content reads through to the parents, and writes go to its file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DiscUtils.Internal;
using DiscUtils.Streams;

[assembly: InternalsVisibleTo("System.Management")]

namespace DiscUtils.Vhdx
{
	/// <summary>A VHDX disk: its file and, for a differencing disk, the parents below it.</summary>
	public sealed class Disk : VirtualDisk
	{
		private readonly List<DiskLayer> layers = new List<DiskLayer>();
		private readonly SparseStream content;

		/// <summary>Opens the disk file; a differencing disk's parents are opened read-only.</summary>
		public Disk(string path, FileAccess access)
		{
			layers.Add(new DiskLayer(path, access));
			while (layers.Last().NeedsParent) layers.Add(new DiskLayer(ParentPath(layers.Last()), FileAccess.Read));
			content = Stack();
		}

		/// <summary>Opens a disk whose chain is given: the disk file first, then each parent.</summary>
		internal Disk(IEnumerable<string> chain, FileAccess access)
		{
			layers.AddRange(chain.Select((f, i) => new DiskLayer(f, i == 0 ? access : FileAccess.Read)));
			content = Stack();
		}

		private SparseStream Stack()
		{
			SparseStream stacked = null;
			for (int i = layers.Count - 1; i >= 0; i--) stacked = layers[i].OpenContent(stacked, Ownership.None);
			return stacked;
		}

		private static string ParentPath(DiskLayer child)
		{
			var locator = child.File.ParentLocator;
			var paths = new List<string>();
			if (locator.TryGetValue("relative_path", out string relative))
				paths.Add(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(child.Path)) ?? ".", relative.Replace('\\', Path.DirectorySeparatorChar)));
			if (locator.TryGetValue("absolute_win32_path", out string absolute)) paths.Add(absolute);
			return paths.FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("The parent of the differencing disk was not found", child.Path);
		}

		public override bool CanWrite => layers[0].CanWrite;
		public override Geometry? Geometry => layers[0].Geometry;
		public override VirtualDiskClass DiskClass => VirtualDiskClass.HardDisk;
		public override long Capacity => layers[0].Capacity;
		public override SparseStream Content => content;
		public override IEnumerable<VirtualDiskLayer> Layers => layers;
		public override VirtualDiskTypeInfo DiskTypeInfo =>
			DiskFactory.TypeInfo(layers[0].File.HasParent ? "differencing" : layers[0].File.IsFixed ? "fixed" : "dynamic");

		public override VirtualDisk CreateDifferencingDisk(DiscFileSystem fileSystem, string path) =>
			throw new NotSupportedException("VHDX disks are made by the host (its Image Management Service), not here");
		public override VirtualDisk CreateDifferencingDisk(string path, bool useAsync) =>
			throw new NotSupportedException("VHDX disks are made by the host (its Image Management Service), not here");

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				content.Dispose();
				foreach (var layer in layers) layer.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>One VHDX file of a disk.</summary>
	internal sealed class DiskLayer : VirtualDiskLayer
	{
		public readonly VhdxFile File;
		public readonly string Path;

		public DiskLayer(string path, FileAccess access)
		{
			Path = path;
			File = VhdxFile.Open(path, access != FileAccess.Read);
		}

		public override long Capacity => (long)File.Size;
		public override Geometry Geometry => Geometry.FromCapacity(Capacity, (int)File.LogicalSectorSize);
		public override bool IsSparse => !File.IsFixed;
		public override bool NeedsParent => File.HasParent;
		public override bool CanWrite => File.CanWrite;
		public override FileLocator RelativeFileLocator => throw new NotSupportedException("A VHDX file gives no file locator");

		/// <summary>The file's content over its parent's (null for none); the disk disposes the files.</summary>
		public override SparseStream OpenContent(SparseStream parent, Ownership ownsParent)
		{
			File.Parent = parent;
			return new ContentStream(File);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) File.Dispose();
			base.Dispose(disposing);
		}
	}

	/// <summary>The virtual disk's bytes as a stream over its file (and its parent's content).</summary>
	internal sealed class ContentStream : SparseStream
	{
		private readonly VhdxFile file;

		public ContentStream(VhdxFile file)
		{
			this.file = file;
		}

		public override bool CanRead => true;
		public override bool CanSeek => true;
		public override bool CanWrite => file.CanWrite;
		public override long Length => (long)file.Size;
		public override long Position { get; set; }

		public override IEnumerable<StreamExtent> Extents =>
			StreamExtent.Intersect(StreamExtent.Union(file.OwnExtents().ToList(), file.Parent?.Extents ?? Enumerable.Empty<StreamExtent>()), new StreamExtent(0, Length)).ToList();

		public override int Read(byte[] buffer, int offset, int count)
		{
			int n = file.Read(Position, buffer, offset, count);
			Position += n;
			return n;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (Position + count > Length) throw new IOException("Attempt to write beyond the end of the disk");
			file.Write(Position, buffer, offset, count);
			Position += count;
		}

		public override int Read(Span<byte> buffer)
		{
			var b = new byte[buffer.Length];
			int n = Read(b, 0, b.Length);
			b.AsSpan(0, n).CopyTo(buffer);
			return n;
		}

		public override void Write(ReadOnlySpan<byte> buffer) => Write(buffer.ToArray(), 0, buffer.Length);

		public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken) => new ValueTask<int>(Read(buffer.Span));

		public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken)
		{
			Write(buffer.Span);
			return default;
		}

		public override long Seek(long offset, SeekOrigin origin) =>
			Position = (origin == SeekOrigin.Begin ? 0 : origin == SeekOrigin.Current ? Position : Length) + offset;

		public override void SetLength(long value) => throw new NotSupportedException("The size of a virtual disk is fixed");

		public override void Flush() => file.Flush();
	}

	/// <summary>The VHDX format as DiscUtils finds it: .vhdx and .avhdx files.</summary>
	[VirtualDiskFactory("VHDX", ".vhdx,.avhdx")]
	internal sealed class DiskFactory : VirtualDiskFactory
	{
		public static VirtualDiskTypeInfo TypeInfo(string variant) =>
			new VirtualDiskTypeInfo { Name = "VHDX", Variant = variant, CanBeHardDisk = true, DeterministicGeometry = true };

		public override string[] Variants => new[] { "fixed", "dynamic", "differencing" };
		public override VirtualDiskTypeInfo GetDiskTypeInformation(string variant) => TypeInfo(variant);
		public override DiskImageBuilder GetImageBuilder(string variant) => throw new NotSupportedException("No VHDX image builder");
		public override VirtualDisk CreateDisk(FileLocator locator, string variant, string path, VirtualDiskParameters diskParameters) =>
			throw new NotSupportedException("VHDX disks are made by the host (its Image Management Service), not here");
		public override VirtualDisk OpenDisk(string path, FileAccess access, bool useAsync) => new Disk(path, access);
		public override VirtualDisk OpenDisk(FileLocator locator, string path, FileAccess access) => new Disk(locator.GetFullPath(path), access);
		public override VirtualDiskLayer OpenDiskLayer(FileLocator locator, string path, FileAccess access) => new DiskLayer(locator.GetFullPath(path), access);
	}
}
