/*
 * Turns an XML description of a virtual hard disk into typed properties, reading each named node
 * once in the constructor through the base class's GetNodeValue. Afterward only Path, Caption and
 * ElementName can change, and only through the assembly-internal SetPath, which keeps the three
 * consistent.
 */
using System;
using System.IO;
using System.Xml.XPath;
using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
	public class VirtualHardDiskInfo : XmlDocProperties
	{
		public VirtualHardDiskInfo(string xml)
			: base(xml)
		{
			// The ushort is cast without a range check, so an unlisted code yields an undeclared
			// enum value rather than an error; Format works the same way.
			DiskType = (VirtualHardDiskType)GetNodeValue<ushort>("Type");
			MaxInternalSize = GetNodeValue<ulong>("MaxInternalSize");
			// A null string read becomes empty here and for the other text properties, so callers
			// need no null checks.
			ParentPath = GetNodeValue<string>("ParentPath") ?? string.Empty;
			FileSize = GetNodeValue<ulong>("FileSize");
			InSavedState = GetNodeValue<bool>("InSavedState");
			InUse = GetNodeValue<bool>("InUse");
			Caption = GetNodeValue<string>("Caption") ?? string.Empty;
			Description = GetNodeValue<string>("Description") ?? string.Empty;
			ElementName = GetNodeValue<string>("ElementName") ?? string.Empty;
			Format = (VirtualHardDiskFormat)GetNodeValue<ushort>("Format");
			Path = GetNodeValue<string>("Path") ?? string.Empty;
			BlockSize = GetNodeValue<uint>("BlockSize");
			LogicalSectorSize = GetNodeValue<uint>("LogicalSectorSize");
			PhysicalSectorSize = GetNodeValue<uint>("PhysicalSectorSize");
			VirtualDiskId = GetNodeValue<string>("VirtualDiskId") ?? string.Empty;
		}

		public VirtualHardDiskType DiskType { get; }

		public ulong FileSize { get; }

		public ulong MaxInternalSize { get; }

		public bool InSavedState { get; }

		public bool InUse { get; }

		public string ParentPath { get; }

		public string Caption { get; private set; }

		public string Description { get; }

		public string ElementName { get; private set; }

		public VirtualHardDiskFormat Format { get; }

		public string Path { get; private set; }

		public uint BlockSize { get; }

		public uint LogicalSectorSize { get; }

		public uint PhysicalSectorSize { get; }

		public string VirtualDiskId { get; }

		/// <summary>
		/// For "base.vhdx", Caption becomes "base" and ElementName "base.vhdx".
		/// </summary>
		internal void SetPath(string path)
		{
			Path = path;
			Caption = System.IO.Path.GetFileNameWithoutExtension(path);
			ElementName = System.IO.Path.GetFileName(path);
		}
	}
}
