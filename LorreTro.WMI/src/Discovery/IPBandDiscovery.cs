/*
 * Scans a band of IP addresses for machines reachable over WMI. InitializeCollector turns the
 * endpoint into BigInteger start, mask, end and cursor values; ScanCore then drains GetNextAddr
 * into a list, hands that list to a ScanParameters object run through a fresh AppDomain on a
 * worker thread, and waits for it. ScanParameters probes each address with DiscoveryResult.Check
 * on parallel tasks and collects the hits; ScanCore copies them into ScanResult, drops duplicates
 * by name and unloads the domain. StopScanCore cancels the shared token and waits for the worker.
 * InitializeCollector must run before ScanCore, since GetNextAddr reads the values it sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.WMI.Exceptions;
using log4net;

namespace LorreTro.WMI.Discovery {

    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public sealed class IPBandDiscovery : DiscoveryBase {
        /// <summary>
        /// Source endpoint; it is only read here.
        /// </summary>
        private readonly IPAddressEndpoint _ipSettings;

        private CancellationTokenSource _ctsStop;
        private Thread _workerThread;

        /// <summary>
        /// Cursor state for GetNextAddr, holding addresses as little-endian BigIntegers;
        /// _nextAddress is the next one to hand out.
        /// </summary>
        private BigInteger _startAddress;
        private BigInteger _mask;
        private BigInteger _endAddress;
        private BigInteger _nextAddress;

        /// <summary>
        /// Guards the cursor so each GetNextAddr call advances it under one lock.
        /// </summary>
        private readonly object _sync = new object();

        public IPBandDiscovery(IPAddressEndpoint endpoint, string userName, SecureString password)
            : base(new Credential(userName, password, CredentialType.Network)) {
            if (endpoint == null)
                throw new ArgumentNullException(nameof(endpoint));
            _ipSettings = endpoint;
        }

        protected override string Name => "IPBandDiscovery";

        /// <summary>
        /// Only mask and range endpoints add their bounds to the name; single and prefix endpoints
        /// show the plain "IP Discovery".
        /// </summary>
        protected override string FullName {
            get {
                var target = string.Empty;
                switch (_ipSettings.AddrType) {
                    case AddressType.mask:
                        target = $@"mask {_ipSettings.Addr1}/{_ipSettings.Addr2}";
                        break;
                    case AddressType.range:
                        target = $@"range {_ipSettings.Addr1} - {_ipSettings.Addr2}";
                        break;
                }
                return @"IP Discovery" + (string.IsNullOrEmpty(target) ? String.Empty : $" (for {target})");
            }
        }
        
        protected override void ScanCore() {
            try {
                _ctsStop = new CancellationTokenSource();

                // The new domain resolves assemblies from this assembly's folder.
                var setup = new AppDomainSetup {
                    ApplicationBase = Path.GetDirectoryName(typeof(IPBandDiscovery).Assembly.Location)
                };

                var addresses = new List<IPAddress>();

                // The whole band is listed up front; IPAddress.None marks the end of the band, and
                // a stop request ends the loop early.
                IPAddress address = GetNextAddr();
                while (!_ctsStop.IsCancellationRequested && !address.Equals(IPAddress.None)) {
                    addresses.Add(address);
                    address = GetNextAddr();
                }
                // A stop during listing leaves through the OperationCanceledException handler
                // without scanning.
                _ctsStop.Token.ThrowIfCancellationRequested();
                var parameters = new ScanParameters(Credential, addresses, _ctsStop.Token);

                // The Guid in "B" format gives each scan a unique domain name.
                var appDomain = AppDomain.CreateDomain("IPBandDiscovery_" + Guid.NewGuid().ToString("B"), null, setup);

                // The empty catch keeps a failure inside the callback from escaping the worker
                // thread; the scan then reports whatever results were gathered.
                _workerThread = new Thread(() => {
                    try {
                        appDomain.DoCallBack(parameters.ScanIpBandInternal);
                    } catch {
                    }
                }) {Name = nameof(ScanParameters.ScanIpBandInternal)};

                _workerThread.Start();
                _workerThread.Join();

                // SyncScanResult is held while the results are replaced; GroupBy on the display
                // name keeps the first result per name, so two addresses reporting the same host
                // name count once.
                lock (SyncScanResult) {
                    ScanResult = parameters.GetResults();
                    ScanResult = ScanResult.GroupBy(r => r.ToString(), (key, r) => r.FirstOrDefault()).ToList();
                }

                // Unloaded only after the results have been read out.
                AppDomain.Unload(appDomain);
                
                // Results from a stopped scan are still stored, but CompleteDiscovery runs only
                // when no stop was requested.
                _ctsStop.Token.ThrowIfCancellationRequested();

                // Everything is fine
                CompleteDiscovery();
            } catch (OperationCanceledException) {
                // Stopped
            } catch (Exception ex) {
                Log.Error(ex);
            } 
        }
        
        /// <summary>
        /// With no token or thread yet, the null checks skip both steps; otherwise it cancels and
        /// blocks until the worker thread finishes.
        /// </summary>
        protected override void StopScanCore() {
            // Stopped
            _ctsStop?.Cancel();
            Log.Debug(@"Stopping scan.");
            _workerThread?.Join();
            Log.Debug(@"Scan stopped.");
        }

        /// <summary>
        /// Fills the cursor fields that GetNextAddr walks.
        /// </summary>
        protected override void InitializeCollector() {
            switch (_ipSettings.AddrType) {
                case AddressType.mask:
                case AddressType.ipprefix: {
                        if (_ipSettings.Addr1.AddressFamily == AddressFamily.InterNetwork) {
                            // IPAddress bytes are big-endian and BigInteger expects little-endian,
                            // hence Reverse. A leading byte of 128 or more gives a negative value,
                            // e.g. a mask of 255.255.255.0; a prefix gives the same mask (-256 for 24).
                            _startAddress = new BigInteger(_ipSettings.Addr1.GetAddressBytes().Reverse().ToArray());
                            // A prefix of n builds -(2^(32-n)), which in two's complement has the
                            // top n bits set: for 24 that is -256, the same bits as 255.255.255.0.
                            _mask = _ipSettings.AddrType == AddressType.ipprefix ? -(BigInteger.One << (32 - _ipSettings.Prefix))
                                : new BigInteger(_ipSettings.Addr2.GetAddressBytes().Reverse().ToArray());
                            _nextAddress = _startAddress;
                        } else {
                            throw new Exception(@"IPv6 addresses with masks are not supported.");
                        }
                    }
                    break;
                case AddressType.range:
                    _startAddress = new BigInteger(_ipSettings.Addr1.GetAddressBytes().Reverse().ToArray());
                    // Both bounds are inclusive; GetNextAddr stops once the cursor passes the end.
                    _endAddress = new BigInteger(_ipSettings.Addr2.GetAddressBytes().Reverse().ToArray());
                    _nextAddress = _startAddress;
                    break;
                case AddressType.single:
                    _startAddress = new BigInteger(_ipSettings.Addr1.GetAddressBytes().Reverse().ToArray());
                    // Starting one below the address lets GetNextAddr tell the first call from
                    // later ones.
                    _nextAddress = _startAddress - 1;
                    break;
            }
        }

        private IPAddress GetNextAddr() {
            var result = IPAddress.None;

            lock (_sync) {
                switch (_ipSettings.AddrType) {
                    case AddressType.mask:
                    case AddressType.ipprefix:
                        if (_ipSettings.Addr1.AddressFamily == AddressFamily.InterNetwork) {
                            if ((_nextAddress & _mask) == (_mask & _startAddress)) {
                                // ToByteArray is little-endian, so reversing restores network byte
                                // order for IPAddress.
                                result = new IPAddress(_nextAddress.ToByteArray().Reverse().ToArray());
                                _nextAddress++;
                            } else {
                                result = IPAddress.None;
                            }
                        }
                        break;
                    case AddressType.range:
                        if (_nextAddress <= _endAddress) {
                            result = new IPAddress(_nextAddress.ToByteArray().Reverse().ToArray());
                            _nextAddress++;
                        } else {
                            result = IPAddress.None;
                        }
                        break;
                    case AddressType.single:
                        // The single address is yielded once; afterwards _nextAddress equals
                        // _startAddress and this yields IPAddress.None.
                        result = _nextAddress != _startAddress ? _ipSettings.Addr1 : IPAddress.None;
                        _nextAddress = _startAddress;
                        break;
                }
            }

            return result;
        }

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Carries the credential, address list and token into the scan and gathers the results; as
        /// a MarshalByRefObject it is reached by reference from the AppDomain callback, so the
        /// caller reads the same results list afterwards.
        /// </summary>
        private class ScanParameters : MarshalByRefObject {
            private readonly Credential _credential;
            private readonly List<IPAddress> _listAddresses;
            private readonly List<DiscoveryResult> _results = new List<DiscoveryResult>();
            private readonly CancellationToken _ct;

            private readonly object _syncResults = new object();

            public ScanParameters(Credential credential, List<IPAddress> ipAdresses, CancellationToken ct) {
                _credential = credential;
                _listAddresses = ipAdresses;
                _ct = ct;
            }

            public List<DiscoveryResult> GetResults() {
                return _results;
            }

            /// <summary>
            /// Each address is checked on its own Task.Run task tied to the token; hits are added
            /// under _syncResults because tasks finish concurrently. Cancellation ends the wait
            /// quietly, and other errors are logged.
            /// </summary>
            public void ScanIpBandInternal() {
                try {
                    _listAddresses.ForEachAsync(ipAddress =>
                        Task.Run(() => {
                            _ct.ThrowIfCancellationRequested();
                            var discovered = CheckIp(ipAddress, _credential);
                            if (discovered != null) {
                                lock (_syncResults) {
                                    _results.Add(discovered);
                                }
                            }
                        } , _ct), 50).WithCancellation(_ct).WaitFinished();
                } catch (OperationCanceledException) {
                    // Stopped
                } catch (Exception ex) {
                    Log.Error(ex);
                }
            }

            /// <summary>
            /// Returns the result when Check succeeds, or when it fails with
            /// UnauthorizedAccessException, WmiManagementException or COMException, since the
            /// machine did answer; such results keep whatever Check filled in before failing.
            /// Timeouts and socket errors mean nothing answered and give null silently, while other
            /// errors are logged and give null.
            /// </summary>
            private static DiscoveryResult CheckIp(IPAddress address, Credential credential) {
                var found = false;
                var res = new DiscoveryResult(address.ToString(), credential);
                try {
                    res.Check();
                    found = true;
                } catch (Exception ex) {
                    // skip
                    if (!(ex is TimeoutException) && !(ex is SocketException)) {
                        if (ex is UnauthorizedAccessException || ex is WmiManagementException ||
                            ex is System.Runtime.InteropServices.COMException) {
                            // Don't have access to this object
                            Log.WarnFormat("Can't access to '{0}'. Error: {1}", address, ex.Message);
                            found = true;
                        } else
                            Log.Error(ex);
                    }
                }
                return found ? res : null;
            }
        }
    }
}
