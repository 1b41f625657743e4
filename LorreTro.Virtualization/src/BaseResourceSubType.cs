/*
 * String constants naming the resource subtypes of virtual machine hardware: controllers, drives,
 * network ports, disk images, video and Fibre Channel. Callers compare or pass these values as
 * plain strings.
 */
namespace LorreTro.Virtualization
{
	/// <summary>
	/// Specifies BaseResourceSubTypes for Virtual Machine resources.
	/// </summary>
	public static class BaseResourceSubType
	{
		/// <summary>
		/// The two prefix strings are declared apart from the names below. None of those names
		/// includes either prefix.
		/// </summary>
		public const string
			V1Prefix = "Microsoft ",
			V2Prefix = "Microsoft:Hyper-V:";
		//Controllers
		public const string DisketteDrive = "Synthetic Diskette Drive";
		public const string IdeControllerType = "Emulated IDE Controller";
		public const string ScsiControllerType = "Synthetic SCSI Controller";
		//Disk drivesPool
		public const string DiskSynthetic = "Synthetic Disk Drive";
		public const string DiskPhysical = "Physical Disk Drive";
		public const string DVDPhysical = "Physical DVD Drive";
		public const string DVDSynthetic = "Synthetic DVD Drive";
		public const string CDROMPhysical = "Physical CD Drive";
		public const string CDROMSynthetic = "Synthetic CD Drive";
		//Ethernet
		public const string EthernetSynthetic = "Synthetic Ethernet Port";
	    /// <summary>
	    /// The emulated port differs from the synthetic one above only in its first word.
	    /// </summary>
	    public const string EthernetEmulated = "Emulated Ethernet Port";
		//logical disk
		public const string DVDLogical = "Virtual CD/DVD Disk";
		/// <summary>
		/// These logical-disk entries describe media or image types, where the drive entries above
		/// describe devices.
		/// </summary>
		public const string ISOImage = "ISO Image";
		public const string VHD = "Virtual Hard Disk";
		public const string DVD = "Virtual DVD Disk";
		public const string VFD = "Virtual Floppy Disk";
		//Video
		public const string VideoSynthetic = "Synthetic Display Controller";
		//FC
		public const string SyntheticFcPort = "Synthetic FibreChannel Port";
		public const string FCConnection = "FibreChannel Connection";
	}
}
