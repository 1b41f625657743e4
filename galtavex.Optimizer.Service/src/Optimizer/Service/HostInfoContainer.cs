using LorreTro.Manager.Interfaces;
using System.Management;

namespace LorreTro.Optimizer.Service {
	/// <summary>
	/// Container for storing Host class, and WMI scope obtained via Hyper-V
	/// </summary>
	internal class HostInfoContainer {
		/// <summary>
		/// Host type
		/// </summary>
		public Host Host { get; private set; }

		/// <summary>
		/// WMI Scope
		/// </summary>
		public ManagementScope Scope { get; private set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public HostInfoContainer(Host host, ManagementScope scope) {
			// Keeps the host with the WMI scope used to query it; neither argument is checked for
			// null.
			Host = host;
			Scope = scope;
		}
	}
}
