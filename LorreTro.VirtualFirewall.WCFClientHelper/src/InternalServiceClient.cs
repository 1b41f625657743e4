/*
 * Calls the internal WCF service on a host, using ServiceClientBase so that each public method
 * opens its own proxy, makes one call and closes it. CreateClient builds the net.tcp binding in
 * code instead of reading it from configuration. Most methods pass their arguments through and
 * return the service's result. A few do work around the call: SendVMIPData serializes its input to
 * bytes first, GetAVSchedules unpacks each returned item, and InquireUpdateSettings looks up the
 * local host name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;
using System.ServiceModel;
using System.Net;
using LorreTro.VirtualFirewall.WCFClientHelper.InternalServiceReference;
using NetTcpBinding = System.ServiceModel.NetTcpBinding;

namespace LorreTro.VirtualFirewall.WCFClientHelper {
	public class InternalServiceClient : ServiceClientBase<InternalWCFServiceClient> {
		/// <summary>
		/// These timeouts are shared by all instances. This one applies to open, close and send,
		/// while InactivityTimeout limits how long the channel waits to receive.
		/// </summary>
		protected static TimeSpan           ConnectionOperationsTimeout = new TimeSpan(0, 3, 0);
		protected static TimeSpan           InactivityTimeout = new TimeSpan(0, 40, 0);

		public InternalServiceClient(HostConnectionSettings settings) {
			ConnectionSettings = settings;
		}



		protected override InternalWCFServiceClient CreateClient(HostConnectionSettings settings) {
			InternalWCFServiceClient res = null;
			EndpointIdentity endpointIdentity = EndpointIdentity.CreateUpnIdentity(string.Empty);
			EndpointAddress endpointAddress = new EndpointAddress(new Uri(string.Format("net.tcp://{0}:{1}/InternalWCFService", settings.HostName, 8790)), endpointIdentity);
			// Messages up to 0x2000000 bytes (32 MiB) are accepted. MaxBufferSize matches
			// MaxReceivedMessageSize because buffered transfer requires the two to be equal, so
			// raising one means raising both.
			var netTcpBinding = new NetTcpBinding(SecurityMode.None) {
				CloseTimeout = ConnectionOperationsTimeout,
				OpenTimeout = ConnectionOperationsTimeout,
				ReceiveTimeout = InactivityTimeout,
				SendTimeout = ConnectionOperationsTimeout,
				TransferMode = TransferMode.Buffered,
				MaxReceivedMessageSize = 0x2000000L,
				MaxBufferSize = 0x2000000
			};
			res = new InternalWCFServiceClient(netTcpBinding, endpointAddress);
			res.Open();
			return res;
		}


		public List<Rule> GetVMsRules(List<Guid> vmList) {
			return Use((InternalClient) => { return InternalClient.GetVMListRules(vmList); });
		}

		public Dictionary<Guid, VMSettings> GetVMSettingsList(List<Guid> vmsList, bool includeGroups = true) {
			return Use((InternalClient) => { return InternalClient.GetVMSettingsList(vmsList, includeGroups); });
		}

		public void AddEvents(List<VFWEvent> newEvents) {
			Use((InternalClient) => { InternalClient.AddFilteringEvents(newEvents); });
		}

		public void AddIDSEvents(List<IDSEvent> newEvents) {
			Use((InternalClient) => { InternalClient.AddIDSEvents(newEvents); });
		}

		public void AddStatistics(List<StatsEvent> newEvents) {
			Use((InternalClient) => { InternalClient.AddStatistics(newEvents); });
		}

		public void SendVMIPData(Dictionary<Guid, List<IPAddress>> ipData) {
			var obj = new VMsIPData {IPData = ipData};
			// The buffer gets exactly the size GetSerializedSize reports and is written from
			// offset 0. This happens before any connection opens, so a serialization failure never
			// reaches the service.
			var buffer = new byte[obj.GetSerializedSize()];
			obj.SerializeToBinary(buffer, 0);
			Use((InternalClient) => { InternalClient.UpdateVMIPData(buffer);});
		}

		public List<Rule> GetAllRules() {
			return Use((InternalClient) => { return InternalClient.GetAllRules(); });
		}

		public List<RuleGroup> GetAllRuleGroups() {
			return Use((InternalClient) => { return InternalClient.GetAllRuleGroups(); });
		}

		public Dictionary<Guid, VMSettings> GetAllVMSettings() {
			return Use((InternalClient) => { return InternalClient.GetAllVMSettings(); });
		}

		public List<VMGroup> GetAllVMGroups() {
			return Use((InternalClient) => { return InternalClient.GetAllVMGroups(); });
		}

		public List<string> GetManagementServersList() {
			return Use((InternalClient) => { return InternalClient.GetManagementServersList(); });
		}

		public List<HostConnectionSettings> GetHostsList() {
			return Use((InternalClient) => { return InternalClient.GetHostsList(); });
		}

		public List<TenantInfo> GetAllTenantsInfo() {
			return Use((InternalClient) => { return InternalClient.GetAllTenantsInfo(); });
		}

		public Dictionary<CustomUser, string> GetAllUsersList() {
			return Use((InternalClient) => { return InternalClient.GetAllUsersList(); });
		}

		public Dictionary<Guid, List<UserPermissions>> GetAllUsersPermissions() {
			return Use((InternalClient) => { return InternalClient.GetAllUsersPermissions(); });
		}

		public SyslogSettings GetSyslogSettings() {
			return Use((InternalClient) => { return InternalClient.GetSyslogSettings(); });
		}

		public AVUpdateSettings GetAVUpdateSettings() {
			return Use((InternalClient) => { return InternalClient.GetAVUpdateSettings(); });
		}

		public UpdatePolicyDeferredWork GetAVPolicy() {
			return Use((InternalClient) => { return InternalClient.GetAVPolicySettings(); });
		}

		public List<Schedule> GetAVSchedules() {
			// Unpacking runs inside the lambda while the proxy is still open. An exception from
			// Schedule.Unpack therefore aborts the proxy and propagates to the caller.
			return Use((InternalClient) => { return InternalClient.GetAVSchedules().Select(o => Schedule.Unpack(o)).ToList(); });
		}

		public List<SmtpServerSettings> GetAllSMTPSettings() {
			return Use((InternalClient) => { return InternalClient.GetAllSMTPSettings(); });
		}

		public void InquireUpdateSettings(LorreTro.VirtualFirewall.CommonDataTypes.Updater.UpdateType updateType) {
			// The local host name is resolved only after the connection has opened. A DNS failure
			// aborts the proxy and propagates to the caller.
			Use((InternalClient) => { InternalClient.InquireUpdateData(System.Net.Dns.GetHostEntry("Localhost").HostName, updateType); });
		}

		public List<LorreTro.VirtualFirewall.CommonDataTypes.Updater.UpdateType> RegisterHostOnServer(Guid hostId) {
			return Use((InternalClient) => { return InternalClient.RegisterHost(hostId); });
		}

		public void UnregisterHostOnServer(Guid hostId) {
			Use((InternalClient) => { InternalClient.UnregisterHost(hostId); });
		}
	}
}
