// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of
// Msvm_ImageManagementService and Msvm_MountedStorageImage (root\virtualization\v2). The disks
// are real files (VirtualDiskFiles, HostDirectory.MapHostPath); each method returns 4096 and a
// job that does the work, as Windows does. A path that is no full Windows path (nor, on the host
// that is this machine, a full path of its own), or a setting the disk formats do not allow,
// gives 32773 at once; a missing file fails the job with 32779,
// a file that is already there 32768 (Failed).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
	internal static class Msvm_ImageManagementService
	{
		private const uint InvalidParameter = 32773;
		private const ushort Failed = 32768, NotSupported = 32770, FileNotFound = 32779;
		private const ushort Running = 2, Paused = 9, Saved = 6;

		/// <summary>CreateVirtualHardDisk(VirtualDiskSettingData): a new disk as the embedded Msvm_VirtualHardDiskSettingData says.</summary>
		[CimMethod("Msvm_ImageManagementService", "CreateVirtualHardDisk")]
		private static void CreateVirtualHardDisk(MethodCall call)
		{
			var sd = call.EmbeddedArg("VirtualDiskSettingData");
			string path = sd?.Get("Path") as string;
			if (!TryDiskSpec(call, sd, path, out ushort format, out ushort type, out string parent)) return;
			ulong size = Convert.ToUInt64(sd.Get("MaxInternalSize") ?? 0UL);
			if (type != VirtualDiskFacts.Differencing && size == 0)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			uint block = Convert.ToUInt32(sd.Get("BlockSize") ?? 0u), logical = Convert.ToUInt32(sd.Get("LogicalSectorSize") ?? 0u),
				physical = Convert.ToUInt32(sd.Get("PhysicalSectorSize") ?? 0u);
			var repo = call.Repository;
			Jobs.Start(call, "Creating virtual hard disk " + path, () =>
			{
				string local = Map(repo, path);
				if (File.Exists(local)) throw new JobFailedException(Failed, $"The file '{path}' already exists.");
				string parentLocal = parent == null ? null : Existing(repo, parent);
				VirtualDiskFiles.Create(local, format, type, size, block, logical, physical, parent, parentLocal, path);
			});
		}

		/// <summary>GetVirtualHardDiskSettingData(Path): SettingData, the disk's Msvm_VirtualHardDiskSettingData as CIM-XML.</summary>
		[CimMethod("Msvm_ImageManagementService", "GetVirtualHardDiskSettingData")]
		private static void GetVirtualHardDiskSettingData(MethodCall call)
		{
			string path = call["Path"] as string;
			if (!IsFullPath(call.Repository, path))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			string local = Map(call.Repository, path);
			VirtualDiskFacts facts = File.Exists(local) ? VirtualDiskFiles.Read(local) : null;
			if (facts != null)
			{
				var sd = new CimData(call.Namespace.FindClass("Msvm_VirtualHardDiskSettingData"));
				foreach (var kv in new Dictionary<string, object>
				{
					["InstanceID"] = "Microsoft:" + facts.VirtualDiskId.Trim('{', '}'),
					["Caption"] = "Virtual Hard Disk Setting Data",
					["Description"] = "Setting Data for a Virtual Hard Disk.",
					["ElementName"] = Path.GetFileName(local),
					["Path"] = path,
					["Type"] = facts.Type,
					["Format"] = facts.Format,
					["MaxInternalSize"] = facts.MaxInternalSize,
					["BlockSize"] = facts.BlockSize,
					["LogicalSectorSize"] = facts.LogicalSectorSize,
					["PhysicalSectorSize"] = facts.PhysicalSectorSize,
					["ParentPath"] = facts.ParentPath,
					["VirtualDiskId"] = facts.VirtualDiskId
				})
					sd.Values[kv.Key] = CimValue.Coerce(kv.Value, sd.FindProperty(kv.Key).Type, false);
				call.SetOut("SettingData", CimXml.InstanceText(sd, TextFormat.CimDtd20));
			}
			Jobs.Start(call, "Getting virtual hard disk settings of " + path, () =>
			{
				if (facts == null) throw NotFound(path);
			});
		}

		/// <summary>GetVirtualHardDiskState(Path): State, a Msvm_VirtualHardDiskState as CIM-XML (file size, in use, least size...).</summary>
		[CimMethod("Msvm_ImageManagementService", "GetVirtualHardDiskState")]
		private static void GetVirtualHardDiskState(MethodCall call)
		{
			string path = call["Path"] as string;
			if (!IsFullPath(call.Repository, path))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var repo = call.Repository;
			string local = Map(repo, path);
			bool exists = File.Exists(local);
			if (exists)
			{
				var facts = VirtualDiskFiles.Read(local);
				ulong min;
				using (var content = VirtualDiskFiles.Open(local, false, p => Map(repo, p)))
					min = VirtualDiskFiles.MinimumSize(content, facts.LogicalSectorSize);
				var state = new CimData(call.Namespace.FindClass("Msvm_VirtualHardDiskState"));
				foreach (var kv in new Dictionary<string, object>
				{
					["FileSize"] = facts.FileSize,
					["InUse"] = InUse(call, path),
					["MinInternalSize"] = facts.Type == VirtualDiskFacts.Fixed ? facts.MaxInternalSize : min,
					["PhysicalSectorSize"] = facts.PhysicalSectorSize,
					["Alignment"] = 1u,
					["FragmentationPercentage"] = 0u
				})
					state.Values[kv.Key] = CimValue.Coerce(kv.Value, state.FindProperty(kv.Key).Type, false);
				call.SetOut("State", CimXml.InstanceText(state, TextFormat.CimDtd20));
			}
			Jobs.Start(call, "Getting virtual hard disk state of " + path, () =>
			{
				if (!exists) throw NotFound(path);
			});
		}

		/// <summary>
		/// ResizeVirtualHardDisk(Path, MaxInternalSize): a VHDX grows or shrinks (not below its
		/// least size); a VHD only grows, and a differencing VHD not at all.
		/// </summary>
		[CimMethod("Msvm_ImageManagementService", "ResizeVirtualHardDisk")]
		private static void ResizeVirtualHardDisk(MethodCall call)
		{
			string path = call["Path"] as string;
			ulong size = call.Arg<ulong>("MaxInternalSize");
			if (!IsFullPath(call.Repository, path) || size == 0)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var repo = call.Repository;
			Jobs.Start(call, "Resizing virtual hard disk " + path, () =>
			{
				string local = Existing(repo, path);
				var facts = VirtualDiskFiles.Read(local);
				if (size == facts.MaxInternalSize) return;
				if (facts.Format == VirtualDiskFacts.Vhd && (size < facts.MaxInternalSize || facts.Type == VirtualDiskFacts.Differencing))
					throw new JobFailedException(NotSupported, "The requested operation is not supported for this virtual hard disk.");
				if (size < facts.MaxInternalSize)
				{
					ulong min;
					using (var content = VirtualDiskFiles.Open(local, false, p => Map(repo, p)))
						min = VirtualDiskFiles.MinimumSize(content, facts.LogicalSectorSize);
					if (size < min) throw new JobFailedException(32773, $"The size {size} is below the least size {min} of the virtual hard disk.");
				}
				Rebuild(repo, path, local, facts, facts.Format, facts.Type, size, facts.ParentPath);
			});
		}

		/// <summary>CompactVirtualHardDisk(Path, Mode): a dynamic or differencing disk is written anew without its blocks of zeros.</summary>
		[CimMethod("Msvm_ImageManagementService", "CompactVirtualHardDisk")]
		private static void CompactVirtualHardDisk(MethodCall call)
		{
			string path = call["Path"] as string;
			if (!IsFullPath(call.Repository, path) || call.Arg<ushort>("Mode") > 4)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var repo = call.Repository;
			Jobs.Start(call, "Compacting virtual hard disk " + path, () =>
			{
				string local = Existing(repo, path);
				var facts = VirtualDiskFiles.Read(local);
				if (facts.Type == VirtualDiskFacts.Fixed)
					throw new JobFailedException(NotSupported, "A fixed size virtual hard disk cannot be compacted.");
				Rebuild(repo, path, local, facts, facts.Format, facts.Type, facts.MaxInternalSize, facts.ParentPath);
			});
		}

		/// <summary>
		/// ConvertVirtualHardDisk(SourcePath, VirtualDiskSettingData): a new disk at the settings'
		/// Path, of their Type and Format, holding the source's data (a differencing target needs a
		/// ParentPath). Zero sizes mean the source's.
		/// </summary>
		[CimMethod("Msvm_ImageManagementService", "ConvertVirtualHardDisk")]
		private static void ConvertVirtualHardDisk(MethodCall call)
		{
			string source = call["SourcePath"] as string;
			var sd = call.EmbeddedArg("VirtualDiskSettingData");
			string path = sd?.Get("Path") as string;
			if (!IsFullPath(call.Repository, source) || !TryDiskSpec(call, sd, path, out ushort format, out ushort type, out string parent)) return;
			ulong size = Convert.ToUInt64(sd.Get("MaxInternalSize") ?? 0UL);
			uint block = Convert.ToUInt32(sd.Get("BlockSize") ?? 0u), logical = Convert.ToUInt32(sd.Get("LogicalSectorSize") ?? 0u),
				physical = Convert.ToUInt32(sd.Get("PhysicalSectorSize") ?? 0u);
			var repo = call.Repository;
			Jobs.Start(call, "Converting virtual hard disk " + source, () =>
			{
				string sourceLocal = Existing(repo, source);
				string local = Map(repo, path);
				if (File.Exists(local)) throw new JobFailedException(Failed, $"The file '{path}' already exists.");
				var facts = VirtualDiskFiles.Read(sourceLocal);
				if (size == 0) size = facts.MaxInternalSize;
				if (logical == 0 && format == facts.Format) logical = facts.LogicalSectorSize;
				if (physical == 0 && format == facts.Format) physical = facts.PhysicalSectorSize;
				if (block == 0 && format == facts.Format && type == facts.Type) block = facts.BlockSize;
				Write(repo, path, local, sourceLocal, format, type, size, block, logical, physical, parent);
			});
		}

		/// <summary>
		/// SetParentVirtualHardDisk(ChildPath, ParentPath, LeafPath, IgnoreIDMismatch): the
		/// differencing disk's parent becomes the file at ParentPath.
		/// </summary>
		[CimMethod("Msvm_ImageManagementService", "SetParentVirtualHardDisk")]
		private static void SetParentVirtualHardDisk(MethodCall call)
		{
			string child = call["ChildPath"] as string, parent = call["ParentPath"] as string;
			bool ignore = call.Arg<bool>("IgnoreIDMismatch");
			if (!IsFullPath(call.Repository, child) || !IsFullPath(call.Repository, parent))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var repo = call.Repository;
			Jobs.Start(call, "Setting the parent of virtual hard disk " + child, () =>
				VirtualDiskFiles.SetParent(Existing(repo, child), child, Existing(repo, parent), parent, ignore));
		}

		/// <summary>
		/// AttachVirtualHardDisk(Path, AssignDriveLetter, ReadOnly): the disk is mounted on the host,
		/// a Msvm_MountedStorageImage named by its path; a disk mounted or in use by a running
		/// virtual machine is refused.
		/// </summary>
		[CimMethod("Msvm_ImageManagementService", "AttachVirtualHardDisk")]
		private static void AttachVirtualHardDisk(MethodCall call)
		{
			string path = call["Path"] as string;
			if (!IsFullPath(call.Repository, path))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var repo = call.Repository;
			var ns = call.Namespace;
			Jobs.Start(call, "Attaching virtual hard disk " + path, () =>
			{
				var facts = VirtualDiskFiles.Read(Existing(repo, path));
				if (InUse(repo, ns, path)) throw new JobFailedException(Failed, $"The virtual hard disk '{path}' is in use.");
				var mounted = repo.InstancesOf(ns, "Msvm_MountedStorageImage");
				byte port = (byte)(mounted.Select(m => Convert.ToInt32(m.Get("PortNumber") ?? (byte)0)).DefaultIfEmpty(-1).Max() + 1);
				repo.Create(ns, "Msvm_MountedStorageImage", new Dictionary<string, object>
				{
					["Name"] = path,
					["DeviceID"] = @"\\.\PHYSICALDRIVE" + (port + 1),
					["ImageType"] = facts.Format,
					["Type"] = facts.Type,
					["PortNumber"] = port,
					["PathId"] = (byte)0,
					["TargetId"] = (byte)0,
					["Lun"] = (byte)0
				});
			});
		}

		/// <summary>DetachVirtualHardDisk(): the mounted disk leaves the host.</summary>
		[CimMethod("Msvm_MountedStorageImage", "DetachVirtualHardDisk")]
		private static void DetachVirtualHardDisk(MethodCall call)
		{
			call.Repository.Delete(call.Target);
			call.ReturnValue = 0;
		}

		#region Helpers

		private static bool IsFullPath(CimRepository repo, string path) =>
			!string.IsNullOrWhiteSpace(path) && (path.Length > 2 && char.IsLetter(path[0]) && path[1] == ':' && path[2] == '\\' || path.StartsWith(@"\\", StringComparison.Ordinal)
				|| HostDirectory.IsOwnPath(repo, path));

		private static string Map(CimRepository repo, string windowsPath) => HostDirectory.MapHostPath(repo, windowsPath);

		/// <summary>The local file of a path that must exist; the job fails with 32779 otherwise.</summary>
		private static string Existing(CimRepository repo, string windowsPath)
		{
			string local = Map(repo, windowsPath);
			if (!File.Exists(local)) throw NotFound(windowsPath);
			return local;
		}

		private static JobFailedException NotFound(string path) =>
			new JobFailedException(FileNotFound, $"The system cannot find the file specified. ('{path}')");

		/// <summary>Reads Format, Type and ParentPath of settings for a new disk; 32773 when they do not fit the path.</summary>
		private static bool TryDiskSpec(MethodCall call, CimData sd, string path, out ushort format, out ushort type, out string parent)
		{
			format = Convert.ToUInt16(sd?.Get("Format") ?? (ushort)0);
			type = Convert.ToUInt16(sd?.Get("Type") ?? (ushort)0);
			parent = sd?.Get("ParentPath") as string;
			if (string.IsNullOrEmpty(parent)) parent = null;
			bool ok = IsFullPath(call.Repository, path)
				&& (format == VirtualDiskFacts.Vhd && VirtualDiskFiles.IsVhdPath(path) || format == VirtualDiskFacts.Vhdx && VirtualDiskFiles.IsVhdxPath(path))
				&& (type == VirtualDiskFacts.Fixed || type == VirtualDiskFacts.Dynamic || type == VirtualDiskFacts.Differencing && IsFullPath(call.Repository, parent));
			if (!ok) call.ReturnValue = InvalidParameter;
			if (type != VirtualDiskFacts.Differencing) parent = null;
			return ok;
		}

		/// <summary>Writes a new disk file and copies the source's data into it.</summary>
		private static void Write(CimRepository repo, string path, string local, string sourceLocal, ushort format, ushort type, ulong size,
			uint block, uint logical, uint physical, string parent)
		{
			string parentLocal = parent == null ? null : Existing(repo, parent);
			VirtualDiskFiles.Create(local, format, type, size, block, logical, physical, parent, parentLocal, path);
			try
			{
				using (var from = VirtualDiskFiles.Open(sourceLocal, false, p => Map(repo, p)))
				using (var to = VirtualDiskFiles.Open(local, true, p => Map(repo, p)))
				using (var toParent = parentLocal == null ? null : VirtualDiskFiles.Open(parentLocal, false, p => Map(repo, p)))
					VirtualDiskFiles.Copy(from, to, toParent);
			}
			catch
			{
				File.Delete(local);
				throw;
			}
		}

		/// <summary>Writes the disk anew (another size, or without its blocks of zeros) in place of the old file.</summary>
		private static void Rebuild(CimRepository repo, string path, string local, VirtualDiskFacts facts, ushort format, ushort type, ulong size, string parent)
		{
			string old = local + ".old";
			File.Move(local, old);
			try
			{
				Write(repo, path, local, old, format, type, size, facts.BlockSize, facts.LogicalSectorSize, facts.PhysicalSectorSize, parent);
				VirtualDiskFiles.KeepIdentity(local, facts);
				File.Delete(old);
			}
			catch
			{
				if (File.Exists(local)) File.Delete(local);
				File.Move(old, local);
				throw;
			}
		}

		private static bool InUse(MethodCall call, string path) => InUse(call.Repository, call.Namespace, path);

		/// <summary>
		/// Whether a running or paused virtual machine has the disk (a Msvm_StorageAllocationSettingData
		/// of its current settings names it), or it is mounted on the host.
		/// </summary>
		private static bool InUse(CimRepository repo, CimNamespace ns, string path)
		{
			if (repo.InstancesOf(ns, "Msvm_MountedStorageImage").Any(m => string.Equals(m.Get("Name") as string, path, StringComparison.OrdinalIgnoreCase)))
				return true;
			foreach (var sasd in repo.InstancesOf(ns, "Msvm_StorageAllocationSettingData"))
			{
				if (!(sasd.Get("HostResource") is string[] hr) || !hr.Any(h => string.Equals(h, path, StringComparison.OrdinalIgnoreCase))) continue;
				foreach (var settings in repo.Associators(ns, sasd, "Msvm_VirtualSystemSettingDataComponent", "Msvm_VirtualSystemSettingData", null, null))
					foreach (var vm in repo.Associators(ns, settings, "Msvm_SettingsDefineState", "Msvm_ComputerSystem", null, null))
					{
						ushort state = Convert.ToUInt16(vm.Get("EnabledState") ?? (ushort)0);
						if (state == Running || state == Paused) return true;
					}
			}
			return false;
		}

		#endregion
	}
}
