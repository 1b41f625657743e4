using System.Management;
using LorreTro.Clustering;
using LorreTro.Clustering.ClusterObjects;

namespace LorreTro.FailoverClustering.ClusterAdapters
{
	/// <summary>
	/// A helper class to communicate to hyper-v storage related WMI API.
	/// </summary>
	internal class StorageAdapter : AdapterBase
	{
		#region Constructors
		public StorageAdapter(WmiAdapter wmiAdapter)
			: base(wmiAdapter)
		{
		}
		#endregion

		/// <summary>
		/// This adapter handles no WMI event: it always reports the event as not processed.
		/// </summary>
		public override bool ProcessEvent(EventObjectParameters eventObject, ManagementBaseObject newEvent)
		{
			return false;
		}
	}
}
