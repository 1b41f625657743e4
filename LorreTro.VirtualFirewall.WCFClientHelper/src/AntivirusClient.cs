/*
 * Wraps calls to the antivirus WCF service on one host, opening a new proxy for each call. Each
 * public method hands a lambda to Use. Use creates and opens the proxy through CreateClient, runs
 * the call, then closes the proxy, or aborts it after a fault or exception. The only state kept
 * between calls is the host settings given to the constructor.
 */
using System;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;
using LorreTro.VirtualFirewall.WCFClientHelper.AntivirusServiceReference;
using System.ServiceModel;

namespace LorreTro.VirtualFirewall.WCFClientHelper {
	public class AntivirusClient : IDisposable {
		protected HostConnectionSettings ConnectionSettings;
		protected static TimeSpan           ConnectionOperationsTimeout = new TimeSpan(0, 3, 0);
		protected static TimeSpan           InactivityTimeout = new TimeSpan(0, 40, 0);

		public AntivirusClient(HostConnectionSettings settings) {
			ConnectionSettings = settings;
		}


		public string HostName {
			get { return ConnectionSettings.HostName; }
		}



		protected AntivirusWCFServiceClient CreateClient(HostConnectionSettings settings) {
			AntivirusWCFServiceClient res = null;
			EndpointAddress endpointAddress = new EndpointAddress(string.Format("net.tcp://{0}:{1}/AntivirusWCFService", settings.HostName, 8779));
			res = new AntivirusWCFServiceClient("NetTcpBinding_IAntivirusWCFService", endpointAddress);
			res.Open();
			return res;
		}

		void Use(Action<AntivirusWCFServiceClient> proc) {
			bool success = false;
			AntivirusWCFServiceClient internalClient = null;

			try {
				internalClient = CreateClient(ConnectionSettings);
				proc(internalClient);

				// A faulted channel cannot be closed cleanly, so success stays false and the
				// finally block aborts it. If Close itself throws, success also stays false and
				// Abort runs.
				if (internalClient.State != CommunicationState.Faulted) {
					internalClient.Close();
					success = true;
				}
			} finally {
				if (!success) {
					if (internalClient != null) {
						internalClient.Abort();
					}
				}
			}
		}

		T Use<T>(Func<AntivirusWCFServiceClient, T> func) {
			// An exception from func propagates after the proxy is aborted, so the caller never
			// receives this default value in place of a real result.
			T result = default(T);
			Use((proc) => { result = func(proc); });
			return result;
		}

		public string PushAVCommand(AVActionType avCommand, Guid objectId, bool isTargetHost, UpdatePolicyDeferredWork policy) {
			return Use((InternalClient) => { return InternalClient.PushAVCommand(avCommand, objectId, isTargetHost, policy); });
		}

		public void Heartbeat() {
			Use((InternalClient) => { InternalClient.Heartbeat(); });
		}

		public void InstallApAgent(Guid vmId, bool install) {
			Use((InternalClient) => { InternalClient.InstallApAgent(vmId, install); });
		}

		public ApStatus GetApStatus(Guid vmId) {
			return Use((InternalClient) => { return InternalClient.GetApStatus(vmId); });
		}

		public void QuarantineAction(QuarantineStorageRecord record, int typeId) {
			Use((InternalClient) => { InternalClient.QuarantineAction(record, typeId); });
		}

		public void UpdateAPSettings(UpdatePolicyDeferredWork policy) {
			Use((InternalClient) => { InternalClient.UpdateAPSettings(policy); });
		}

		public HostDefinitionsInfo GetHostDefinitionsInfo() {
			return Use((InternalClient) => { return InternalClient.GetHostDefinitionsInfo(); });
		}

		public VMStatusEnum GetVMStatus(Guid vmId) {
			return Use((InternalClient) => { return InternalClient.GetVMStatus(vmId); });
		}

		public void Dispose() {
		}


		public void SetManagementServerSettings(HostConnectionSettings managementServerSettings) {
			Use((InternalClient) => { InternalClient.SetManagementServer(managementServerSettings); });
		}
	}
}
