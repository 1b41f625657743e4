using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.Transactions;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonDataTypes.Updater;
using LorreTro.VirtualFirewall.CommonDataTypes.XmlTypes;
using LorreTro.VirtualFirewall.WCFClientHelper;
using LorreTro.VirtualFirewall.WCFClientHelper.AntivirusClientCallbackServiceReference;
using LorreTro.VirtualFirewall.WCFClientHelper.AntivirusServiceReference;
using LorreTro.VirtualFirewall.WCFClientHelper.HostServiceReference;
using Xunit;

namespace LorreTro.Tests
{
    // The services behind the LorreTro.VirtualFirewall.WCFClientHelper clients are not in the tree.
    // Each test hosts a small one on this machine at the port and path the client names, and the
    // client gets this machine as its host.
    // The management and internal contracts have 85 and 24 operations; their test services carry
    // only the operations called, under the same contract name and namespace.
    // They run with the installed manager service (its collection): Mono 6.8 can crash natively
    // when a service host opens after an AppDomain that hosted one was unloaded.
    [Collection("Firewall service")]
    public class FirewallWcfTests : IDisposable
    {
        private const string ThisMachine = "127.0.0.1";
        private ServiceHost _host;
        // Mono's service host and channel factories leave transaction scopes of their own as the
        // ambient transaction of the thread that opens them; the test's thread gets back the one
        // it had, so later SQLite work on it does not enlist in them.
        private readonly Transaction _found = Transaction.Current;

        private void Host<TContract>(object service, int port, string path, SecurityMode security = SecurityMode.None)
        {
            _host = new ServiceHost(service);
            _host.AddServiceEndpoint(typeof(TContract), new NetTcpBinding(security), string.Format("net.tcp://{0}:{1}/{2}", ThisMachine, port, path));
            _host.Open();
        }

        public void Dispose()
        {
            Transaction.Current = _found;
            _host?.Abort();
        }

        private static ManagementServiceConnectionSettings Management(string user, bool isCustomUser, string tenant)
        {
            return new ManagementServiceConnectionSettings(ThisMachine, Guid.Empty, user,
                user == null ? null : SecureStringWrapper.StringToSecureString("secret"), isCustomUser, tenant);
        }

        [Fact]
        public void HostManagerClientQueriesTheConnectionsTable()
        {
            var vmId = Guid.NewGuid();
            var record = new byte[112];
            vmId.ToByteArray().CopyTo(record, 0);
            BitConverter.GetBytes(1500UL).CopyTo(record, 16);
            IPAddress.Parse("10.0.0.7").GetAddressBytes().CopyTo(record, 60);
            IPAddress.Parse("192.168.1.5").GetAddressBytes().CopyTo(record, 84);
            BitConverter.GetBytes((ushort)443).CopyTo(record, 104);
            record[109] = (byte)Protocol.TCP;
            var service = new HostManagementService { Connections = record };
            Host<IHostManagementWCFService>(service, 8788, "HostManagementWCFService");
            var client = new HostManagerClient(new HostConnectionSettings(ThisMachine));

            var request = new ConnectionsTableRequest { VMId = vmId, RemoteAddress = IPAddressEndpoint.ParseAddresses("10.0.0.0/8")[0] };
            var entries = ConnectionTableEntry.ParseBytesBuffer(client.QueryConnections(request, 10));
            client.InquireUpdate(UpdateType.Rules);
            var managementServer = client.GetActualManagementService();

            Assert.Equal(vmId, service.Request.VMId);
            Assert.Equal("10.0.0.0/8", service.Request.RemoteAddress.ToString());
            var entry = Assert.Single(entries);
            Assert.Equal(vmId, entry.VMId);
            Assert.Equal(1500UL, entry.BytesIn);
            Assert.Equal(IPAddress.Parse("10.0.0.7"), entry.RemoteIP);
            Assert.Equal(IPAddress.Parse("192.168.1.5"), entry.LocalIP);
            Assert.Equal(443, entry.LocalPort);
            Assert.Equal(Protocol.TCP, entry.Protocol);
            Assert.Equal(UpdateType.Rules, service.Inquired);
            Assert.Equal("mgmt-server", managementServer.HostName);
            Assert.Equal("operator", managementServer.UserName);
        }

        [Fact]
        public void CustomUserLogsInWithItsTenantBeforeTheCall()
        {
            var service = new ManagementService { LoginAccepted = true };
            Host<IManagementWCFService>(service, 8789, "ManagementWCFService", SecurityMode.Transport);
            var client = new ManagementServiceClient(Management("operator", true, "Tenant A"));

            Assert.True(client.SetVMSettings(Guid.NewGuid(), new VMSettings { Description = "web front" }));
            Assert.Equal(new[] { "login operator/Tenant A/secret", "settings web front" }, service.Calls);
        }

        [Fact]
        public void RefusedLoginAndLicenceFaultReachTheCaller()
        {
            var service = new ManagementService { LoginAccepted = false };
            Host<IManagementWCFService>(service, 8789, "ManagementWCFService", SecurityMode.Transport);

            Assert.Throws<LoginFailedException>(() => new ManagementServiceClient(Management("operator", true, "Tenant A")).SetVMSettings(Guid.NewGuid(), new VMSettings()));
            service.LicenceExceeded = true;
            Assert.Throws<LicenseNeedException>(() => new ManagementServiceClient(Management(null, false, null)).SetVMSettings(Guid.NewGuid(), new VMSettings()));
            Assert.Equal(new[] { "login operator/Tenant A/secret" }, service.Calls);
        }

        [Fact]
        public void VMAddressesReachTheInternalService()
        {
            var service = new InternalService();
            Host<IInternalWCFService>(service, 8790, "InternalWCFService");
            var vmId = Guid.NewGuid();
            var addresses = new List<IPAddress> { IPAddress.Parse("10.0.0.5"), IPAddress.Parse("fe80::5") };

            new ManagementServiceClient(Management(null, false, null)).SendVMIPData(new Dictionary<Guid, List<IPAddress>> { { vmId, addresses } });

            Assert.Equal(addresses, VMsIPData.Deserialize(service.IPData, 0).IPData[vmId]);
        }

        [Fact]
        public void AntivirusClientSendsItsHeartbeat()
        {
            var service = new AntivirusService();
            Host<IAntivirusWCFService>(service, 8779, "AntivirusWCFService");

            new AntivirusClient(new HostConnectionSettings(ThisMachine)).Heartbeat();

            Assert.Equal(1, service.Heartbeats);
        }

        [Fact]
        public void ActiveProtectionClientReportsAnInstall()
        {
            var service = new APCallBackService();
            Host<IAPCallBackClient>(service, 8741, "LorreTro.ActiveProtection.Callback");
            var vmId = Guid.NewGuid();

            new ActiveProtectionClient(new HostConnectionSettings(ThisMachine)).NotifyInstallComplete("hv1", vmId, true);

            Assert.Equal(("hv1", vmId, true), service.Installed);
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        public class HostManagementService : IHostManagementWCFService
        {
            public byte[] Connections;
            public ConnectionsTableRequest Request;
            public UpdateType Inquired;

            public void InquireUpdate(UpdateType updateType) { Inquired = updateType; }
            public HostConnectionSettings GetActualManagementService() { return new HostConnectionSettings("mgmt-server", Guid.NewGuid(), "operator", "secret"); }
            public byte[] QueryConnections(ConnectionsTableRequest request, int maxConnections) { Request = request; return Connections; }
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
        public class ManagementService : IManagementWCFService
        {
            public bool LoginAccepted;
            public bool LicenceExceeded;
            public List<string> Calls = new List<string>();

            public bool LoginCustomUser(string userName, string tenantName, string pswdHash)
            {
                Calls.Add(string.Format("login {0}/{1}/{2}", userName, tenantName, pswdHash));
                return LoginAccepted;
            }

            public bool SetVMSettings(Guid vmId, VMSettings newSettings)
            {
                if (LicenceExceeded)
                    throw new LicenseNeedException();
                Calls.Add("settings " + newSettings.Description);
                return true;
            }
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        public class InternalService : IInternalWCFService
        {
            public byte[] IPData;
            public void UpdateVMIPData(byte[] ipData) { IPData = ipData; }
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        public class AntivirusService : IAntivirusWCFService
        {
            public int Heartbeats;
            public void Heartbeat() { Heartbeats++; }
            public int GetCurrentState(Guid objectId) { throw new NotSupportedException(); }
            public string PushAVCommand(AVActionType avCommand, Guid objectId, bool isTargetHost, UpdatePolicyDeferredWork policy) { throw new NotSupportedException(); }
            public void InstallApAgent(Guid vmId, bool install) { throw new NotSupportedException(); }
            public ApStatus GetApStatus(Guid vmId) { throw new NotSupportedException(); }
            public void QuarantineAction(QuarantineStorageRecord record, int typeId) { throw new NotSupportedException(); }
            public void UpdateAPSettings(UpdatePolicyDeferredWork policy) { throw new NotSupportedException(); }
            public VMStatusEnum GetVMStatus(Guid vmId) { throw new NotSupportedException(); }
            public HostDefinitionsInfo GetHostDefinitionsInfo() { throw new NotSupportedException(); }
            public void SetManagementServer(HostConnectionSettings managementServerSettings) { throw new NotSupportedException(); }
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        public class APCallBackService : IAPCallBackClient
        {
            public (string, Guid, bool) Installed;
            public void NotifyInstallComplete(string host, Guid vmId, bool success) { Installed = (host, vmId, success); }
            public void NotifyEventMessage(QuarantineStorageRecord record) { throw new NotSupportedException(); }
            public void UpdateEventMessage(QuarantineStorageRecord ev) { throw new NotSupportedException(); }
            public void NotifyAPStatus(APStatusRecord status) { throw new NotSupportedException(); }
            public void AddAVEvent(AVLogRecord[] records) { throw new NotSupportedException(); }
            public VMRebootScheduler[] GetRebootSchedulers(Guid[] vms) { throw new NotSupportedException(); }
            public void UpdateRebootSchedulers(VMRebootScheduler scheduler) { throw new NotSupportedException(); }
            public UpdatePolicyDeferredWork GetPolicy() { throw new NotSupportedException(); }
        }
    }

    // Wire-equal parts of the management and internal contracts (name and namespace as in
    // LorreTro.VirtualFirewall.WCFClientHelper).
    [ServiceContract]
    public interface IManagementWCFService
    {
        [OperationContract]
        bool LoginCustomUser(string userName, string tenantName, string pswdHash);

        [OperationContract]
        bool SetVMSettings(Guid vmId, VMSettings newSettings);
    }

    [ServiceContract]
    public interface IInternalWCFService
    {
        [OperationContract]
        void UpdateVMIPData(byte[] ipData);
    }
}
