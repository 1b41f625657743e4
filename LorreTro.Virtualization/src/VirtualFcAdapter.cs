/*
 * Holds a virtual Fibre Channel adapter's two World Wide Name pairs, SAN pool name, WMI object
 * path and instance id, and hands them to a VirtualSystemManagementService to create, modify or
 * delete the adapter. The WMI constructor reads every field, including the SAN name from a related
 * port allocation object. Clone and the parameterless constructor leave ObjectPath null, which
 * Modify and Delete pass on as the adapter to act on.
 */
using LorreTro.WMI;
using System;
using System.Management;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace LorreTro.Virtualization
{
	[DataContract]
	public class VirtualFcAdapter : ICloneable
	{
		[DataMember]
		public WorldWideName WwnPrimary { get; set; }

		[DataMember]
		public WorldWideName WwnSecondary { get; set; }

		[DataMember]
		public string SanName { get; set; }

		[DataMember]
		public string ObjectPath { get; private set; }

		[DataMember]
		public string InstanceId { get; private set; }

		public VirtualFcAdapter()
		{
		}

		public VirtualFcAdapter(ManagementObject adapterObject) : this()
		{
			ObjectPath = adapterObject.Path.Path;
			InstanceId = adapterObject.TryGetPropertyValue<string>("InstanceID");

			WwnPrimary = new WorldWideName(
				adapterObject.TryGetPropertyValue<string>("VirtualPortWWPN"),
				adapterObject.TryGetPropertyValue<string>("VirtualPortWWNN"));
			WwnSecondary = new WorldWideName(
				adapterObject.TryGetPropertyValue<string>("SecondaryWWPN"),
				adapterObject.TryGetPropertyValue<string>("SecondaryWWNN"));

			// The SAN name is the PoolID of the first related port allocation setting; the using
			// block disposes that related object once it is read.
			using (var port = adapterObject.RetryGetFirstRelated("Msvm_FcPortAllocationSettingData"))
				SanName = port.TryGetPropertyValue<string>("PoolID");
		}

		private VirtualFcAdapter(WorldWideName wwn1, WorldWideName wwn2, string sanName) : this()
		{
			// New WorldWideName objects keep the clone from sharing them with the source;
			// ObjectPath and InstanceId are not copied.
			WwnPrimary = new WorldWideName(wwn1.PortName, wwn1.NodeName);
			WwnSecondary = new WorldWideName(wwn2.PortName, wwn2.NodeName);
			SanName = sanName;
		}

		public object Clone()
		{
			return new VirtualFcAdapter(WwnPrimary, WwnSecondary, SanName);
		}

		public override bool Equals(object obj)
		{
			var other = obj as VirtualFcAdapter;
			// False unless SanName and all four WWN objects are non-null, so an adapter without a
			// SanName is not even equal to itself. ObjectPath and InstanceId are ignored, so a
			// clone equals its source.
			return other != null &&
			       SanName != null && WwnPrimary != null && WwnSecondary != null &&
			       other.WwnPrimary != null && other.WwnSecondary != null &&
			       SanName.Equals(other.SanName) &&
			       string.Equals(WwnPrimary.NodeName, other.WwnPrimary.NodeName) &&
			       string.Equals(WwnPrimary.PortName, other.WwnPrimary.PortName) &&
			       string.Equals(WwnSecondary.NodeName, other.WwnSecondary.NodeName) &&
			       string.Equals(WwnSecondary.PortName, other.WwnSecondary.PortName);
		}

		public override int GetHashCode()
		{
			// Null parts add 0 to the XOR.
			return (SanName?.GetHashCode() ?? 0) ^ (WwnPrimary?.GetHashCode() ?? 0) ^ (WwnSecondary?.GetHashCode() ?? 0);
		}

		public async Task<string> CreateAdapterAsync(VirtualSystemManagementService vsms, string vmSettings)
		{
			// With no SanName, nothing is created and the result is null.
			return SanName == null ? null : await vsms.AddSyntheticFcAdapterAsync(vmSettings, SanName).ConfigureAwait(false);
		}

		public Task ModifyAdapterAsync(VirtualSystemManagementService vsms, bool modifySan)
		{
			// When modifySan is false, null goes in place of SanName.
			return vsms.ModifySyntheticFcAdapterAsync(ObjectPath, WwnPrimary, WwnSecondary, modifySan ? SanName : null);
		}

		public Task DeleteAsync(VirtualSystemManagementService vsms)
		{
			return vsms.RemoveFcAdapterAsync(ObjectPath);
		}
	}
}
