/*
 * Reads a virtual hard disk's reported state, such as alignment, fragmentation percentage and
 * smallest internal size, from XML into read-only properties, each set once by the constructor
 * through GetNodeValue.
 */
namespace LorreTro.Virtualization
{
	public class VirtualHardDiskState : XmlDocProperties
	{
		public VirtualHardDiskState(string xml)
			: base(xml)
		{
			Alignment = GetNodeValue<uint>("Alignment");
			FileSize = GetNodeValue<ulong>("FileSize");
			FragmentationPercentage = GetNodeValue<uint>("FragmentationPercentage");
			InUse = GetNodeValue<bool>("InUse");
			MinInternalSize = GetNodeValue<ulong>("MinInternalSize");
			PhysicalSectorSize = GetNodeValue<uint>("PhysicalSectorSize");
		}

		public uint Alignment { get; }

		public ulong FileSize { get; }

		public uint FragmentationPercentage { get; }

		public bool InUse { get; }

		public ulong MinInternalSize { get; }

		public uint PhysicalSectorSize { get; }
	}
}
