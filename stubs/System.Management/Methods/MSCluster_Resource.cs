// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of
// MSCluster_Resource (root\MSCluster), applied to the cluster model (ClusterModel).
namespace System.Management
{
	internal static class MSCluster_Resource
	{
		/// <summary>
		/// UpdateVirtualMachine(): the cluster reads the configuration of the resource's virtual
		/// machine again from the node it is on; 87 for a resource of no virtual machine, 1168
		/// when the node no longer has it.
		/// </summary>
		[CimMethod("MSCluster_Resource", "UpdateVirtualMachine")]
		private static void UpdateVirtualMachine(MethodCall call)
		{
			var resource = call.Target;
			if (!(ClusterModel.Private(resource, "VmID") is string vmId))
			{
				call.ReturnValue = ClusterModel.InvalidParameter;
				return;
			}
			if (ClusterModel.FindVirtualMachine(resource.Get("OwnerNode") as string, vmId, out _, out _) == null)
				call.ReturnValue = ClusterModel.NotFound;
		}
	}
}
