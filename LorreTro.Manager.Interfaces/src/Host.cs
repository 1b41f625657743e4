/*
 * Represents one managed Windows host and its WMI connection. Callers get a connected CimV2 scope
 * through GetScope or GetScopeAsync, and these share one lazily started connection per host.
 * ConnectScope builds that connection once, reading the operating system, host details, UUID and
 * license. A failed connection is cached for 30 seconds so callers fail fast. Credentials come
 * from the host, its datacenter or its cluster and are rebuilt whenever any of those inputs
 * change; management services are created on demand per type and kept until Refresh drops the
 * connection and disposes them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Runtime.Serialization;
using System.Security;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Manager.Tools;
using static LorreTro.Manager.Tools.Images;
using LorreTro.Virtualization;
using LorreTro.Virtualization.CIMObjects;
using LorreTro.WMI;
using NodeState = LorreTro.Clustering.Enums.NodeState;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// Runtime connection state sits in non-serialized fields, so a deserialized host starts
    /// disconnected and rebuilds that state in OnDeserialized.
    /// </summary>
    [Serializable]
    public class Host 
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Compares hosts by the UUID read during ConnectScope and nothing else; see
        /// HostUuidComparer for how it treats null.
        /// </summary>
        public static readonly IEqualityComparer<Host> UuidEqualityComparer = new HostUuidComparer();
        /// <summary>
        /// Static and shared by every Host instance: at most 40 ConnectScope calls run their
        /// connection steps at once. Further callers block their thread in WaitOne until a slot is
        /// released.
        /// </summary>
        [NonSerialized] 
        private static readonly Semaphore Sem = new Semaphore(40,40);

        /// <summary>
        /// Non-serialized; the Datacenter and Cluster setters recompute credentials, while the
        /// six-argument constructor writes these fields directly and therefore calls
        /// UpdateLoginPass itself.
        /// </summary>
        [NonSerialized] private Datacenter _datacenter;
        [NonSerialized] private Cluster _cluster;
        /// <summary>
        /// Set when the socket license check fails. ConnectScope throws it at its start, so while
        /// it stays non-null every later connection attempt fails before contacting the host.
        /// </summary>
        [NonSerialized] public Exception LicenseException;
        /// <summary>
        /// Assigned by ConnectScope from the connected scope on each successful connection.
        /// </summary>
        [NonSerialized] public bool IsLocalScope;
        /// <summary>
        /// Filled by the first successful ConnectScope and cleared by Refresh; Version and IsServer
        /// fall back to 0.0 and false while it is null.
        /// </summary>
        [NonSerialized] public WmiOperatingSystem OperatingSystem;

        public Host()
        {
            // Init also runs from OnDeserialized, because field initializers and constructors are
            // skipped when a serialized host is rebuilt.
            Init();
        }


        /// <summary>
        /// A default id is Guid.Empty, and with that id ConnectScope skips the version support and
        /// license checks.
        /// </summary>
        public Host(string address, string objectName=null, Guid id=new Guid()) :this()
        {
            _address = address;
            ObjectName = objectName;
            Id = id;
        }

        public Host(Guid id, string address, string objectName, string fqndName, Datacenter datacenter, Cluster cluster):
            this(address, objectName, id)
        {
            FqdnName = fqndName; 
            _datacenter = datacenter;
            _cluster = cluster;
            // Datacenter and cluster were written to their fields, bypassing the setters, so
            // credentials are resolved here once every input is in place.
            UpdateLoginPass();
        }

        [NonSerialized] private HostInfo _hostInfo;
        [NonSerialized] private bool _isNanoServer;
        [NonSerialized] private bool _isAtLeastWin2008R2Sp1;

        /// <summary>
        /// Resets every runtime field to its disconnected default. The locks go through the Sync
        /// properties, which create their lock objects on first use, so this works both from the
        /// constructor and after deserialization, when those objects are still null.
        /// </summary>
        private void Init()
        {
            _isNanoServer = false;
            _isAtLeastWin2008R2Sp1 = false;
            OperatingSystem = null;

            lock (SyncLoginPass)
            {
                _loginpass = new KeyValuePair<string, SecureString>(null, null);
            }

            lock (SyncClusterVmIdsList)
            {
                _clusterVmIdsList = new List<Guid>();
            }
            _kvpHostOnlyItems = new ConcurrentDictionary<Guid, Dictionary<string, string>>();
            // GetScope rethrows a failed connection for this long after the failure, without
            // trying again.
            _checkFailedTimeout = new TimeSpan(0, 0, 30);
            _failedConnect = DateTime.MinValue;
            _hostInfo = null;            
            _state = NodeState.Unknown;
            IsVmmsRunning = false;
            lock (SyncDictLazyCheck)
            {
                _dictLazyCheck = new Dictionary<string, AsyncLazy<ManagementServiceBase>>();
            }
        }

        /// <summary>
        /// Before the first connection this is 0.0, so IsAtLeastWin2012 and the other version
        /// checks are false and IsVersionDetected returns false.
        /// </summary>
        public Version Version => OperatingSystem?.Version ?? new Version();
        public bool IsServer=> OperatingSystem?.IsServer ?? false;

        /// <summary>
        /// Builds a new instance on every access, each with its own connection state and cache.
        /// </summary>
        public static Host LocalHost => new Host("localhost", "localhost");

        /// <summary>
        /// Compares major first, then minor; build numbers are ignored. For example, 10.0 against
        /// 6.3 gives true, 6.3 against 6.3 gives true, and 6.2 against 6.3 gives false.
        /// </summary>
        public bool IsSameOrGreaterVersion(Host otherHost)
        {
            return Version.Major > otherHost.Version.Major || 
                (Version.Major == otherHost.Version.Major && Version.Minor >= otherHost.Version.Minor) ;
        }


        public Guid Id { get; set; }
        /// <summary>
        /// Null until ConnectScope has read the host details.
        /// </summary>
        public HostInfo GetHostInfo()
        {
            return _hostInfo;
        }

        public bool IsNanoServer => _isNanoServer;

        public string FqdnName { get; set; }

        public Guid Uuid { get; private set; }
        [OptionalField] private string _address;
        /// <summary>
        /// Falls back to ObjectName when no address was given, so the localhost check in
        /// GetLoginAndPassword and every connection use the object name in that case.
        /// </summary>
        public string Address
        {
            get { return string.IsNullOrEmpty(_address) ? ObjectName : _address; }
            private set { _address = value; }
        }

        public string ObjectName { get; set; }

        public string TextName { get; set; }

        private string _login;
        /// <summary>
        /// Each assignment recomputes the resolved credentials, because an empty login makes the
        /// host inherit them from its datacenter or cluster.
        /// </summary>
        public string Login
        {
            get { return _login; }
            set {
                _login = value;
                UpdateLoginPass();
            }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set {
                _password = value;
                UpdateLoginPass();
            }
        }

        /// <summary>
        /// Prefers the datacenter's credential. The cluster's is used only when no datacenter is
        /// set, and the result is null when neither is.
        /// </summary>
        public Credential GetParentCredential()
        {
            return Datacenter != null ? Datacenter.GetCredential() : Cluster?.GetCredential();
        }

        /// <summary>
        /// Returns the resolved login, which may come from the datacenter or cluster rather than
        /// from Login.
        /// </summary>
        public string GetCurrentLogin()
        {
            lock (SyncLoginPass)
            {
                return _loginpass.Key;
            }
        }

        [NonSerialized] private TimeSpan _checkFailedTimeout;
        [NonSerialized] private DateTime _failedConnect;
        [NonSerialized] private Exception _lastConnectError;


        private static readonly TimeSpan DefaultConnectTimeout = new TimeSpan(0, 0, 30);
        private static readonly TimeSpan AdditionalWaitTaskConnectTimeout = new TimeSpan(0, 0, 5);

        /// <summary>
        /// Blocks the caller until the system management service has been created, which may
        /// include connecting to the host first.
        /// </summary>
        public int MaxNumberOfVmProcessors => (int) this.GetVirtualSystemManagementServiceAsync().GetResult().MaximumProcessorSetting;


        /// <summary>
        /// Returns -1 until ConnectScope has read the host details.
        /// </summary>
        public int NumberOfCores => _hostInfo != null ? (int) _hostInfo.NumberOfCores : -1;

        /// <summary>
        /// Lists the address first, then the FQDN when it is set and not already equal to the
        /// address by exact comparison, then every IP from GetIpAddressesAsync. The IPs are
        /// appended without a duplicate check. Because GetIpAddressesAsync swallows its errors, a
        /// failed lookup still leaves the names in the list.
        /// </summary>
        public async Task<List<string>> GetRdpEndpointsAsync(CancellationToken ct=new CancellationToken())
        {
            List<string> result = new List<string> { Address};

            if (FqdnName != null && !result.Contains(FqdnName))
                result.Add(FqdnName);

            result.AddRange(await GetIpAddressesAsync(ct).ConfigureAwait(false));
            return result;
        }
        public Credential GetCredential()
        {
            // GetLoginPass returns a copy of the secret, so the credential does not hold the
            // SecureString owned by this host.
            var lp =  GetLoginPass();
            return new Credential(Address, lp.Key, lp.Value, CredentialType.UserNamePassword);
        }

        /// <summary>
        /// Set by UpdateVmmsService when the system management service reports it is started.
        /// </summary>
        [NonSerialized] public bool IsVmmsRunning;
        /// <summary>
        /// Set by every GetScope and GetScopeAsync call and cleared by Refresh.
        /// </summary>
        [NonSerialized] public bool ConnnectStarted;

        [NonSerialized] private object _syncLoginPass;
        /// <summary>
        /// The resolved login and decrypted password, guarded by SyncLoginPass. This host owns the
        /// SecureString and disposes it each time the pair is recomputed.
        /// </summary>
        [NonSerialized] private KeyValuePair<string, SecureString> _loginpass;

        /// <summary>
        /// Loads the PowerShell adapter assembly from the folder of the executing assembly and
        /// creates its connector type by reflection. The two-argument constructor, given the
        /// scope's credential, is used only when useLocal is false and the scope is not local;
        /// otherwise the one-argument constructor is used.
        /// </summary>
        private static object CreatePowerShellConnector(ManagementScope cimScope, bool useLocal)
        {
            var folderWhereMainExeFileIs = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // When GetDirectoryName returns null, the file name is combined with an empty folder.
            var asm = Assembly.LoadFrom(Path.Combine(folderWhereMainExeFileIs ?? string.Empty, "galtavex.PSAdapter.dll"));
            var psConnectorType = asm.GetType("LorreTro.PSAdapter.PowerShellConnector");

            var psConnector = (!useLocal && !cimScope.IsLocalScope()) ? 
                Activator.CreateInstance(psConnectorType, cimScope.GetCredential(), false) : Activator.CreateInstance(psConnectorType, true);

            return psConnector;
        }

        /// <summary>
        /// Goes through the blocking GetScope, so it can wait for a connection or rethrow a cached
        /// connection error.
        /// </summary>
        public object CreatePowerShellConnector(bool useLocal=true)
        {
            var cimScope = GetScope(WmiConnectionType.CimV2);
            return CreatePowerShellConnector(cimScope, useLocal);
        }

        /// <summary>
        /// Returns IPv4 addresses before IPv6 ones, since ordering by AddressFamily puts
        /// InterNetwork ahead of InterNetworkV6. Any failure, including cancellation, is logged or
        /// ignored, and the method returns the addresses gathered so far, possibly none.
        /// </summary>
        public async Task<List<string>> GetIpAddressesAsync(CancellationToken ct)
        {
            List<IPAddress> result = new List<IPAddress>();

            try
            {
                // The version comes from the last connection. Before one exists this is false, and
                // the older WMI class path runs, which connects on its own.
                if (IsAtLeastWin2012)
                {
                    try
                    {
                        var scope = await GetScopeAsync(WmiConnectionType.CimV2).ConfigureAwait(false);
                        result.AddRange(
                            (await NetIpAddressesHelper.GetIpAddressesAsync(scope, ct).ConfigureAwait(false)));
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception e)
                    {
                        Log.Debug("GetNetIpAddresses failed", e);
                    }
                }
                else
                {
                    var scope = await GetScopeAsync(WmiConnectionType.CimV2).ConfigureAwait(false);
                    // Only adapters with a MAC address are queried; each management object is
                    // disposed after its addresses are read.
                    foreach (var entry in scope.GetWmiObjects("Win32_NetworkAdapterConfiguration", "MACAddress IS NOT NULL"))
                    {
                        using (entry)
                        {
                            if (entry["IPAddress"] == null)
                                continue;

                            // An Array: Both IPv4 and IPv6.
                            // A String: when disabled IPv6 from NIC settings.
                            var ips = entry["IPAddress"] is Array ? (string[])entry["IPAddress"] :
                                new[] { (string)entry["IPAddress"] };

                            if (ips != null)
                            {
                                foreach (string ip in ips)
                                {
                                    if (!string.IsNullOrEmpty(ip))
                                    {
                                        try
                                        {
                                            // A value that does not parse is logged and skipped,
                                            // so one bad entry does not drop the adapter's other
                                            // addresses.
                                            result.Add(IPAddress.Parse(ip));
                                        }
                                        catch (Exception e)
                                        {
                                            Log.WarnFormat("Can't parse IP adddress: {0}. Error: {1}", ip, e.Message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Access and state errors are logged as warnings, other errors as errors; neither
                // is rethrown.
                if (e is InvalidOperationException || e is UnauthorizedAccessException)
                    Log.Warn(e.Message);
                else
                    Log.Error(e);
            }

            return result.OrderBy(ip => ip.AddressFamily).Select(ip => ip.ToString()).ToList(); 
        }

        /// <summary>
        /// Connects through GetScopeAsync if needed, then returns the fixed logical disks found by
        /// the scope helper; connection errors propagate.
        /// </summary>
        public async Task<Dictionary<string, DiskInfo>> GetDiskSpace()
        {
            var scope = await GetScopeAsync(WmiConnectionType.CimV2).ConfigureAwait(false);
            return await scope.GetFixedServerLogicalDisksAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves credentials in this order. For localhost, both login and password stay null.
        /// Otherwise the host's own Login and Password win. Without them the datacenter's login is
        /// taken first and then replaced by the cluster's, or, when the cluster has none, by the
        /// cluster's datacenter. For example, a datacenter login "a" and a cluster with no login
        /// whose datacenter has "b" resolve to "b".
        /// </summary>
        private KeyValuePair<string, SecureString> GetLoginAndPassword()
        {
            string login = null;
            string password = null;
            if (string.Compare(Address, "localhost", StringComparison.OrdinalIgnoreCase) != 0)
            {
                if (string.IsNullOrEmpty(Login))
                {
                    if (!string.IsNullOrEmpty(Datacenter?.Login))
                    {
                        login = Datacenter.Login;
                        password = Datacenter.Password;
                    }

                    if (Cluster != null)
                    {
                        if (!string.IsNullOrEmpty(Cluster.Login))
                        {
                            login = Cluster.Login;
                            password = Cluster.Password;
                        }
                        else if (!string.IsNullOrEmpty(Cluster.Datacenter?.Login))
                        {
                            login = Cluster.Datacenter.Login;
                            password = Cluster.Datacenter.Password;
                        }
                    }
                }
                else
                {
                    login = Login;
                    password = Password;
                }
            }

            // When decryption yields null, an empty SecureString is returned instead. A
            // CryptographicException propagates to UpdateLoginPass.
            var opass = Secrets.Decrypt(password, true);
            return new KeyValuePair<string, SecureString>(login, opass == null ? new SecureString() : opass.ToSecureString());
        }

        /// <summary>
        /// Disposes the previous secret before replacing it. If decryption throws
        /// CryptographicException, both login and secret become null, and GetLoginPass then returns
        /// a null secret.
        /// </summary>
        private void UpdateLoginPass()
        {
            lock (SyncLoginPass)
            {
                _loginpass.Value?.Dispose();

                try
                {
                    _loginpass = GetLoginAndPassword();
                }
                catch (CryptographicException)
                {
                    _loginpass = new KeyValuePair<string, SecureString>(null, null);
                }
            }
        }

        [OnDeserialized]
        // ReSharper disable once UnusedMember.Local
        private void OnDeserialized(StreamingContext context)
        {
            Init();            
            UpdateLoginPass();
        }

        /// <summary>
        /// Serialized references by id; IsCluster reads ClusterId, while the Datacenter and Cluster
        /// objects are attached separately.
        /// </summary>
        public Guid? DatacenterId { get; set; }
        public Guid? ClusterId { get; set; }

        public Datacenter Datacenter
        {
            get { return _datacenter; }
            // The setter recomputes credentials, because a host without its own login inherits the
            // datacenter's.
            set
            {
                _datacenter = value;
                UpdateLoginPass();
            }
        }

        public Cluster Cluster
        {
            get { return _cluster; }
            // The setter recomputes credentials, because the cluster's login, or its datacenter's,
            // overrides the host's datacenter login.
            set
            {
                _cluster = value;
                UpdateLoginPass();
            }
        }

        /// <summary>
        /// Returns a copy of the secret taken under the lock. The caller owns the copy and disposes
        /// it, as ConnectScope does.
        /// </summary>
        public KeyValuePair<string, SecureString> GetLoginPass()
        {
            lock (SyncLoginPass)
            {
                return new KeyValuePair<string, SecureString>(_loginpass.Key, _loginpass.Value?.Copy());
            }
        }

        /// <summary>
        /// Passes the SecureString held by this host rather than a copy; that instance is disposed
        /// the next time the credentials are recomputed.
        /// </summary>
        public WmiCredentials GetWmiCredentials()
        {
            lock (SyncLoginPass)
            {
                return new WmiCredentials(_loginpass.Key, _loginpass.Value);
            }
        }

        /// <summary>
        /// Drops the cached connection, failure state, OS data and created services, so the next
        /// scope request reconnects with freshly resolved credentials.
        /// </summary>
        public void Refresh()
        {
            lock (SyncCimV2Scope)
            {
                ConnnectStarted = false;

                ClearHostObjectPath();

                // With the lazy gone, the next GetScopeAsync starts a new connection.
                _cimV2ScopeLazy = null;
                TextName = ObjectName;
                State = NodeState.Unknown;
                OperatingSystem = null;

                UpdateLoginPass();
                ResetFailedGetScope();
            }

            lock (SyncDictLazyCheck)
            {
                // Services already created are disposed in the background without waiting, and any
                // error from awaiting or disposing them is ignored.
                _dictLazyCheck.Values.Where(s => s.IsValueCreated).ForEachAsync(async s =>
                {
                    try
                    {
                        var mgmt = await s.GetValueAsync();
                        mgmt.Dispose();
                    }
                    catch
                    {
                    }
                }).Forget();

                // With the cache cleared, the next CreateManagementServiceAsync builds its service
                // over the new connection.
                _dictLazyCheck.Clear();
            }
        }


        [NonSerialized] private object _syncHostObject;
        public string HostObjectName { get; private set; }
        [NonSerialized] private ManagementPath _hostObjectPath;

        /// <summary>
        /// Creates the lock object at most once, even under races: CompareExchange stores the new
        /// object only if the field is still null, and the losing thread's object is discarded.
        /// </summary>
        private static void InitSyncObject<T>(ref T syncObject) where T : class, new()
        {
            if (syncObject == null)
                Interlocked.CompareExchange(ref syncObject, new T(), null);
        }

        private object SyncLoginPass
        {
            get
            {
                InitSyncObject(ref _syncLoginPass);
                return _syncLoginPass;
            }
        }

        private object SyncHostObject
        {
            get
            {
                InitSyncObject(ref _syncHostObject);
                return _syncHostObject;
            }
        }

        /// <summary>
        /// Takes SyncCimV2Scope before SyncHostObject. UpdateVmmsService reaches GetHostObjectPath
        /// while holding SyncCimV2Scope, so both paths take the two locks in the same order.
        /// </summary>
        private void ClearHostObjectPath()
        {
            lock (SyncCimV2Scope)
            {
                lock (SyncHostObject)
                {
                    HostObjectName = null;
                    _hostObjectPath = null;
                }
            }
        }

        /// <summary>
        /// Looks up the host computer system once, then caches its path and name. Later calls
        /// return the cached path whatever scope is passed, until ClearHostObjectPath runs after a
        /// refresh, a failed connection or a failed service update.
        /// </summary>
        public ManagementPath GetHostObjectPath(ManagementScope scope)
        {
            lock (SyncHostObject)
            {
                if (_hostObjectPath == null)
                {
                    var scopeV2 = scope.CloneScope(WmiConnectionType.None);
                    using (var hostCs = VirtCommonHelper.GetHostComputerSystem(scopeV2))
                    {
                        HostObjectName = (string)hostCs["Name"];
                        _hostObjectPath = hostCs.Path;
                    }
                }

                return _hostObjectPath;
            }
        }
        public uint TerminalServiceListenerPort { get; private set; }

        /// <summary>
        /// Reads the listener port through a TerminalService built on the given scope and disposes
        /// that service afterwards.
        /// </summary>
        private void GetTerminalServiceListenerPort(ManagementScope scope)
        {
            using (var ts = new TerminalService(scope))
            {
                TerminalServiceListenerPort = ts.GetTerminalServiceSettings().ListenerPort;
            }
        }

        [NonSerialized] private object _syncCimV2Scope;

        private object SyncCimV2Scope
        {
            get
            {
                InitSyncObject(ref _syncCimV2Scope);
                return _syncCimV2Scope;
            }
        }

        [NonSerialized] private AsyncLazy<ManagementScope> _cimV2ScopeLazy;
        [NonSerialized] private Task<ManagementScope> _cimV2ScopeTask;

        /// <summary>
        /// Blocking entry point over GetScopeAsync. A zero timeout means the 30-second default; the
        /// wait on the task gets 5 extra seconds, 35 seconds by default, before a TimeoutException
        /// naming the namespace and address is thrown.
        /// </summary>
        public ManagementScope GetScope(WmiConnectionType wmiConnectionType = WmiConnectionType.CimV2, TimeSpan timeout=new TimeSpan())
        {
            ConnnectStarted = true;
            if (_lastConnectError != null)
            {
                // A failure 20 seconds ago is rethrown at once. After 30 seconds a new attempt is
                // made, because ProcessFailedGetScope already dropped the lazy connection.
                if (DateTime.Now - _failedConnect < _checkFailedTimeout)
                    throw _lastConnectError;
            }

            if (TimeSpan.Zero == timeout) 
                timeout = DefaultConnectTimeout;

            try
            {
                return GetScopeAsync(wmiConnectionType, timeout).WithTimeout(timeout + AdditionalWaitTaskConnectTimeout).GetResult();
            }
            catch (TimeoutException e)
            {
                throw new TimeoutException($"Connect to scope '{WmiHelper.GetNamespaceName(wmiConnectionType)}' on " +
                                           $"'{Address}' operation timeout exceeded. Timeout: {timeout.ToReadableString()}", e);
            }
        }

        /// <summary>
        /// Runs after each successful scope request, so one success ends the fast-fail window
        /// opened by an earlier failure.
        /// </summary>
        private void ResetFailedGetScope()
        {
            lock (SyncCimV2Scope)
            {
                if (_lastConnectError != null)
                {
                    _lastConnectError = null;
                    _failedConnect = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Marks the host NotReachable, records the error and its time for GetScope's fast-fail
        /// check, and drops the lazy connection so a later request retries instead of awaiting the
        /// failed task.
        /// </summary>
        private void ProcessFailedGetScope(Exception ex)
        {
            lock (SyncCimV2Scope)
            {
                State = NodeState.NotReachable;
                _lastConnectError = ex;
                _failedConnect = DateTime.Now;
                _cimV2ScopeLazy = null;

                ClearHostObjectPath();
            }
        }

        /// <summary>
        /// Every namespace is served by cloning one shared CimV2 connection. Connection failures
        /// update the host state and are rethrown.
        /// </summary>
        public async Task<ManagementScope> GetScopeAsync(WmiConnectionType wmiConnectionType = WmiConnectionType.CimV2, TimeSpan timeout=new TimeSpan())
        {
            ConnnectStarted = true;

            ManagementScope scope;
            try
            {
                lock (SyncCimV2Scope)
                {
                    // The first caller starts the connection; later and concurrent callers await
                    // the same task. The timeout passed by the first caller is the one
                    // ConnectScope uses.
                    if (_cimV2ScopeLazy == null)
                    {
                        _cimV2ScopeLazy = new AsyncLazy<ManagementScope>(() => ConnectScope(timeout));
                        _cimV2ScopeTask = _cimV2ScopeLazy.GetValueAsync();
                    }
                }

                // The await happens outside the lock, so callers waiting on a slow connection do
                // not hold SyncCimV2Scope.
                scope = await _cimV2ScopeTask.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                ProcessFailedGetScope(ex);
                throw;
            }

            ResetFailedGetScope();

            if (wmiConnectionType == WmiConnectionType.RootVirtualDefault && IsAtLeastWin2012)
                wmiConnectionType = WmiConnectionType.RootVirtualV2Default;

            // Each call returns its own clone for the requested namespace, leaving the shared
            // CimV2 scope unchanged.
            return await scope.CloneScopeAsync(wmiConnectionType).ConfigureAwait(false);
        }

        public ManagementObject GetVmById(ManagementScope scope, Guid vmId)
        {
            return VirtCommonHelper.GetVmById(scope, GetHostObjectPath(scope), vmId);
        }

        /// <summary>
        /// Connects to CimV2, reads the operating system once, and on the first run fills the
        /// version flags. It then enforces version support and the socket license for hosts with a
        /// non-empty Id, and fills host details, UUID and display name. Any exception leaves the
        /// scope unreturned, and GetScopeAsync records it as the connection failure.
        /// </summary>
        private async Task<ManagementScope> ConnectScope(TimeSpan timeout)
        {
            // Release in the finally block frees the slot on every exit path, including thrown
            // exceptions.
            Sem.WaitOne();
            try
            {
                using (new TimeMeter($"Connect scope to '{Address}'"))
                {
                    if (LicenseException != null)
                        throw LicenseException;

                    // The copied secret is disposed when this block ends, after the connection
                    // options and scope have been created.
                    var cred = GetLoginPass();
                    using (cred.Value)
                    {
                        var connectionOptions = WmiHelper.CreateConnectionOptions(cred.Key, cred.Value);
                        connectionOptions.Timeout = (TimeSpan.Zero != timeout) ? timeout : DefaultConnectTimeout;

                        ManagementScope scope;
                        using (new TimeMeter($"GetScopeAsync for '{Address}'"))
                            scope = await WmiHelper.GetScopeAsync(Address, WmiConnectionType.CimV2, connectionOptions).ConfigureAwait(false);

                        if (scope == null || !scope.IsConnected)
                            throw new InvalidOperationException("Scope should be non null and connected");


                        var version = Version;
                        // The OS is read only while OperatingSystem is null; after that the cached
                        // version is reused until Refresh clears it.
                        if (OperatingSystem == null)
                        {
                            using (new TimeMeter($"GetWmiOperatingSystem for '{Address}'"))
                            {
                                try
                                {
                                    OperatingSystem = new WmiOperatingSystem(scope);

                                    version = OperatingSystem.Version;
                                    _isNanoServer = SystemHelpers.IsNanoServer(scope);
                                    // A 2012-or-later version counts whatever its service pack; a
                                    // 2008 R2 version counts only with ServicePackMajorVersion 1
                                    // or more.
                                    _isAtLeastWin2008R2Sp1 = version.IsAtLeastWin2012() || (version.IsWin2008R2() && OperatingSystem.ServicePackMajorVersion >= 1);
                                }
                                catch (ManagementException e)
                                {
                                    // WMI errors are logged with their detail and rethrown as
                                    // InvalidOperationException carrying this host's display text.
                                    string errorMessage = e.GetDetailedErrorMessage();
                                    Log.Error(errorMessage);
                                    throw new InvalidOperationException($"Failed to connect to WMI provider of '{this}'. Error: {errorMessage}");
                                }

                            }
                        }

                        string osCaption = $"{OperatingSystem.Caption} ({version.Major}.{version.Minor}, Build {version.Build})";

                        IsLocalScope = scope.IsLocalScope();

                        // Version support is enforced here only for hosts with a non-empty Id.
                        if (Id != Guid.Empty)
                        {
                            if (!IsAtLeastWin2008R2Sp1)
                                throw new InvalidOperationException($"Windows versions before Windows 2008R2 SP1 are not supported!");

                            if (!IsSupported())
                                throw new InvalidOperationException($"{osCaption} is not supported!");
                        }

                        using (new TimeMeter($"GetHostInfo for '{Address}'"))
                        {
                            _hostInfo = new HostInfo(scope);
                            FqdnName = _hostInfo.FqdnName;

                            // A UUID that does not parse is stored as Guid.Empty rather than
                            // failing the connection.
                            Uuid = Guid.TryParse(WmiHelper.GetHostUuid(scope), out var uuid) ? uuid : Guid.Empty;

                            // Applies whatever the Id, but only once a version has been read; a
                            // version of 0.0 passes.
                            if (version.Major > 0 && !IsAtLeastWin2008R2Sp1)
                                throw new InvalidOperationException($@"Host should be at least Windows 2008R2 SP1 or newer. Unsupported host version: {version}");

                            // If the address is a short name and the FQDN its full form, TextName
                            // becomes "short (full)"; when they match ignoring case, it stays
                            // ObjectName.
                            TextName = ObjectName;
                            if (string.Compare(Address, FqdnName, StringComparison.OrdinalIgnoreCase) != 0)
                                TextName = $"{Address} ({FqdnName})";
                        }

                        if (Id != Guid.Empty)
                        {
                            using (new TimeMeter($"ValidateSocketLicense for '{Address}'"))
                            {
                                // The result is kept in LicenseException, so a failure here also
                                // makes every later ConnectScope throw at its start.
                                LicenseException = ProductInfo.ValidateSocketLicense(Id, Uuid, _hostInfo.NumberOfProcessors);
                                if (LicenseException != null)
                                    throw LicenseException;
                            }
                        }

                        return scope;
                    }
                }
            }
            finally
            {
                Sem.Release();
            }
        }

        [NonSerialized] private object _syncDictLazyCheck;

        private object SyncDictLazyCheck
        {
            get
            {
                InitSyncObject(ref _syncDictLazyCheck);
                return _syncDictLazyCheck;
            }
        }

        /// <summary>
        /// Per host, one lazily created management service for each service type, guarded by
        /// SyncDictLazyCheck and cleared by Refresh.
        /// </summary>
        [NonSerialized] private Dictionary<string, AsyncLazy<ManagementServiceBase>> _dictLazyCheck;

        private async Task<T> CreateManagementServiceAsync<T>() where T : ManagementServiceBase
        {
            // Services are keyed by full type name, so each type is created at most once per cache
            // generation, and a second request awaits the same lazy value.
            string serviceType = typeof(T).ToString();

            AsyncLazy<ManagementServiceBase> taskCheck;
            lock (SyncDictLazyCheck)
            {
                if (!_dictLazyCheck.TryGetValue(serviceType, out taskCheck))
                {
                    taskCheck = new AsyncLazy<ManagementServiceBase>(async () =>
                    {
                        // The host's version is known only once it is connected: GetScopeAsync
                        // picks v2 from 2012 for RootVirtualDefault after connecting.
                        var virtScope = await GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
                        return (ManagementServiceBase)Activator.CreateInstance(typeof(T), virtScope);
                    });
                    _dictLazyCheck[serviceType] = taskCheck;
                }
            }

            try
            {
                // Failures are logged as warnings and rethrown; the entry stays in the cache until
                // Refresh clears it.
                return (T)await taskCheck.GetValueAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Warn($"{nameof(CreateManagementServiceAsync)} of type '{serviceType}' error: {e.Message}");
                throw;
            }
        }
        public async Task<VirtualSystemManagementService> GetVirtualSystemManagementServiceAsync()
        {
            try
            {
                return await CreateManagementServiceAsync<VirtualSystemManagementService>().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Logs at debug level with the host's display text and rethrows.
                Log.Debug($"{nameof(GetVirtualSystemManagementServiceAsync)} failed on '{ToString()}'", e);
                throw;
            }
        }

        public async Task<VirtualSwitchManagementService> GetVirtualSwitchManagementServiceAsync()
        {
            try
            {
                return await CreateManagementServiceAsync<VirtualSwitchManagementService>().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Logs at debug level with the host's display text and rethrows.
                Log.Debug($"{nameof(GetVirtualSwitchManagementServiceAsync)} failed on '{ToString()}'", e);
                throw;
            }
        }

        /// <summary>
        /// Creates the system management service if needed. When the service reports it is started,
        /// this marks the service as running and caches the host object path and the terminal
        /// listener port.
        /// </summary>
        public async Task UpdateVmmsService()
        {
            try
            {
                var vsms = await GetVirtualSystemManagementServiceAsync();
                lock (SyncCimV2Scope)
                {
                    if (vsms.Started)
                    {
                        var virtScope = vsms.Scope;
                        IsVmmsRunning = true;
                        GetHostObjectPath(virtScope);
                        GetTerminalServiceListenerPort(virtScope);
                    }
                }
            }
            catch (Exception e)
            {
                // The cached host path is cleared on every failure. ManagementException,
                // instance-not-found and UnauthorizedAccessException are swallowed; any other
                // error is logged and rethrown.
                ClearHostObjectPath();
                if (!(e is ManagementException) && !InstanceNotFound.Is(e) && !(e is UnauthorizedAccessException))
                {
                    Log.Debug($"{nameof(UpdateVmmsService)} failed", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Key-value items per VM, supplied by callers. Init also assigns an empty dictionary, both
        /// on construction and in OnDeserialized.
        /// </summary>
        private ConcurrentDictionary<Guid, Dictionary<string, string>> _kvpHostOnlyItems = new ConcurrentDictionary<Guid, Dictionary<string, string>>();
        private Dictionary<string, string> GetHostOnlyItems(Guid vmId)
        {
            Dictionary<string, string> items;
            return _kvpHostOnlyItems.TryGetValue(vmId, out items) ? items : null;
        }

        /// <summary>
        /// Stores the caller's dictionary by reference, replacing any entry for that VM.
        /// </summary>
        public void UpdateHostOnlyItems(Guid vmId, Dictionary<string, string> kvpHostOnlyItems)
        {
            _kvpHostOnlyItems[vmId] = kvpHostOnlyItems;
        }

        public void RemoveHostOnlyItems(Guid vmId)
        {
            _kvpHostOnlyItems.TryRemove(vmId, out _);
        }

        /// <summary>
        /// A null argument clears all items. Otherwise the field is replaced by a new concurrent
        /// dictionary holding the same entries; the inner dictionaries are shared with the caller.
        /// </summary>
        public void UpdateAllHostOnlyItems(IDictionary<Guid, Dictionary<string, string>> kvpHostOnlyItems)
        {
            if (kvpHostOnlyItems == null)
                _kvpHostOnlyItems.Clear();
            else
                _kvpHostOnlyItems = new ConcurrentDictionary<Guid, Dictionary<string, string>>(kvpHostOnlyItems);
        }

        [NonSerialized] private object _syncClusterVmIdsList;

        private object SyncClusterVmIdsList
        {
            get
            {
                InitSyncObject(ref _syncClusterVmIdsList);
                return _syncClusterVmIdsList;
            }
        }

        /// <summary>
        /// VM ids reported as clustered, guarded by SyncClusterVmIdsList; duplicates are allowed
        /// and lookups scan the list.
        /// </summary>
        [NonSerialized] private List<Guid> _clusterVmIdsList;

        public void ClusterVmIdAdd(Guid vmId)
        {
            lock (SyncClusterVmIdsList)
            {
                _clusterVmIdsList.Add(vmId);
            }
        }

        public bool ClusterVmIdContains(Guid vmId)
        {
            lock (SyncClusterVmIdsList)
            {
                return _clusterVmIdsList.Contains(vmId);
            }
        }

        /// <summary>
        /// On 2012 or later this decides from the VM's host-only items, which may be null when none
        /// were stored; on older versions it uses the id list filled through ClusterVmIdAdd.
        /// </summary>
        public bool IsClusteredVmId(Guid vmId)
        {
            return IsAtLeastWin2012 ? VirtualSystemManagementService.IsClustered(GetHostOnlyItems(vmId)) : ClusterVmIdContains(vmId);
        }

        /// <summary>
        /// Requires a detected version, which means at least one successful connection, and a state
        /// other than NotReachable or Unknown.
        /// </summary>
        public bool IsAvailable()
        {
            return IsVersionDetected() && State != NodeState.NotReachable && State != NodeState.Unknown;
        }

        public bool IsSupported()
        {
            return _isAtLeastWin2008R2Sp1;
        }

        public Exception LastConnectionError => _lastConnectError;

        public bool IsVersionDetected()
        {
            // Major is 0 only while no operating system has been read.
            return Version.Major > 0;
        }


        public bool IsAtLeastWin2008R2Sp1 => _isAtLeastWin2008R2Sp1;
        public bool IsAtLeastWin2012 => Version.IsAtLeastWin2012();
        public bool IsAtLeastWin2012R2 => Version.IsAtLeastWin2012R2();
        public bool IsAtLeastWin2016 => Version.IsAtLeastWin2016();

        /// <summary>
        /// Shows TextName, set after connecting, and falls back to ObjectName before that.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(TextName) ? ObjectName : TextName;
        }

        public NodeState State
        {
            get
            {
                return _state;
            }
            set {
                // Assigning the current value is a no-op.
                if (value == _state) return;
                _state = value;
            }
        }

        [NonSerialized] private NodeState _state=NodeState.Unknown;

        /// <summary>
        /// A host in maintenance still counts as up.
        /// </summary>
        public bool IsUp()
        {
            return _state == NodeState.Up || _state == NodeState.Maintenance;
        }

        public bool IsMaintenance()
        {
            return _state == NodeState.Maintenance;
        }

        #region Icon Methods

        /// <summary>
        /// Hosts with a ClusterId use the cluster icon set, which has its own images for
        /// Maintenance, Paused, NotReachable and Up and uses ClusterUnknown for anything else.
        /// Standalone hosts distinguish only Unknown, NotReachable and every other state.
        /// </summary>
        public IconImage GetStateImageKey()
        {
            if (IsCluster())
            {
                switch (State)
                {
                    case NodeState.Maintenance:
                        return IconImage.ClusterMaintenance;
                    case NodeState.Paused:
                        return IconImage.ClusterPaused;
                    case NodeState.NotReachable:
                        return IconImage.ClusterNotReachable;
                    case NodeState.Up:
                        return IconImage.ClusterActive;
                    default:
                        return IconImage.ClusterUnknown;
                }
            }

            switch (State)
            {
                case NodeState.Unknown:
                    return IconImage.HostUnknown;
                case NodeState.NotReachable:
                    return IconImage.HostDown;
                default:
                    return IconImage.Host;
            }
        }

     
        #endregion

        /// <summary>
        /// Compares identity and configuration fields, including the raw Address, which may fall
        /// back to ObjectName, and the stored password string as set, before any decryption.
        /// Runtime state such as Uuid or State is not compared. A null argument throws.
        /// </summary>
        public bool IsEquals(Host host)
        {
            return (Id == host.Id
                    && ObjectName == host.ObjectName
                    && Address == host.Address
                    && DatacenterId == host.DatacenterId
                    && ClusterId == host.ClusterId
                    && _login == host._login
                    && _password == host._password
                );
        }

        public bool IsCluster()
        {
            // Null and Guid.Empty both mean the host is not a cluster member.
            return ClusterId != null && Guid.Empty != ClusterId;
        }

        /// <summary>
        /// Equality and hash use only Uuid, so hosts whose UUID was never read or did not parse all
        /// share Guid.Empty and compare equal. Equals throws ArgumentNullException for a null
        /// argument.
        /// </summary>
        private class HostUuidComparer : IEqualityComparer<Host>
        {
            public bool Equals(Host x, Host y)
            {
                if (x == null)
                    throw new ArgumentNullException("x");
                if (y == null)
                    throw new ArgumentNullException("y");

                return x.Uuid == y.Uuid;
            }

            public int GetHashCode(Host obj)
            {
                return obj.Uuid.GetHashCode();
            }
        }

        /// <summary>
        /// Two nulls are equal and a single null is unequal. Otherwise equality requires the same
        /// object name, cluster id, cluster reference and state. The hash uses ObjectName alone,
        /// which stays consistent because equal hosts share ObjectName.
        /// </summary>
        public class ObjectNodeEqualComparer : EqualityComparer<Host>
        {
            public override bool Equals(Host x, Host y)
            {
                if (x == null && y == null)
                    return true;
                if (x == null || y == null)
                    return false;

                return (x.ObjectName == y.ObjectName &&
                        x.ClusterId == y.ClusterId &&
                        x.Cluster == y.Cluster &&
                        x.State == y.State);
            }

            public override int GetHashCode(Host obj)
            {
                return obj?.ObjectName?.GetHashCode() ?? 0;
            }
        }

        /// <summary>
        /// Each property setter recomputes credentials along the way; Refresh then drops the old
        /// connection so the next request connects with the new values.
        /// </summary>
        public void Update(string address, string objectName, string login, string password)
        {
            Address = address;
            ObjectName = objectName;
            Login = login;
            Password = password;

            Refresh();
        }

        /// <summary>
        /// Stores the encrypted form through the Password setter, which recomputes the resolved
        /// credentials; GetLoginAndPassword decrypts it again.
        /// </summary>
        public void SetSecurePassword(SecureString spwd)
        {
            Password = Secrets.Encrypt(spwd, true);
        }


    }    
}
