/*
 * Builds plain-text diagnostic reports about Hyper-V hosts from WMI data. The path and results
 * constructor feeds a multi-host report: StartOutput runs Output on a background thread, and it
 * builds a detailed section for each host in parallel. StartSmallOutput runs SmallMultipleOutput
 * instead, which writes a short section for each host in sequence. Both modes write a license
 * summary first, and both end by raising ReportComplete. The scope constructor feeds
 * Output(string), which writes one file for a single host. Detailed sections come from FullOutput,
 * which chains the static Output* helpers in order. The virtualization parts run only when the
 * first service in ServiceNames is running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.WMI;
using LorreTro.WMI.Cluster;
using LorreTro.WMI.Discovery;
using LorreTro.WMI.Exceptions;
using log4net;

namespace LorreTro.Virtualization
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class HostInformation
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Index 0 (Cimv2) is never probed by OutputNamespaceInformation, because its loop starts
        /// at 1. Only the entries after it are tested as namespaces.
        /// </summary>
        private static readonly WmiConnectionType[] ConnectionTypes =
        {
            WmiConnectionType.Cimv2,
            WmiConnectionType.Virt,
            WmiConnectionType.VirtV1,
            WmiConnectionType.VirtV2
        };
        /// <summary>
        /// Order matters: only ServiceNames[0] decides whether FullOutput writes the virtualization
        /// sections. Every other name is only reported.
        /// </summary>
        private static readonly string[] ServiceNames = { "vmms", "WinRM" };

        /// <summary>
        /// The next four fields are set only by the scope constructor. The path constructor leaves
        /// them null or default.
        /// </summary>
        private readonly HostInfo _hostInfo;
        private readonly ManagementScope _scope;
        private readonly Guid _hostGuid;
        private readonly string _additionalInformation;
        public string ReportFilePath { get; }
        /// <summary>
        /// Progress counter shared by the parallel workers in Output. It changes only through
        /// Interlocked in OneMoreDone.
        /// </summary>
        private int _count;

        /// <summary>
        /// Set to true when opening or writing the report file throws IOException. Nothing in this
        /// class resets it.
        /// </summary>
        public bool IsFileBusy;
        /// <summary>
        /// Created only by StartOutput. SmallMultipleOutput never reads its token, so
        /// StopMultipleOutput does not affect the short report.
        /// </summary>
        private CancellationTokenSource _ctSource;
        public delegate void ReportCompleteDelegate(HostInformation invoker);

        /// <summary>
        /// Raised from the background report thread once writing ends, including after a logged
        /// error. Output skips it when the run was cancelled.
        /// </summary>
        public ReportCompleteDelegate ReportComplete;
        private readonly List<DiscoveryResult> _results;

        public delegate void OneMoreDoneCompleteDelegate(int count);

        /// <summary>
        /// Receives the running count of finished hosts. It is called from Parallel.ForEach worker
        /// threads, so handlers may run concurrently.
        /// </summary>
        public OneMoreDoneCompleteDelegate OneDone;

        /// <summary>
        /// The list is kept by reference, not copied. SmallMultipleOutput sorts it in place.
        /// </summary>
        public HostInformation(string path, List<DiscoveryResult> results)
        {
            ReportFilePath = path;
            _results = results;
        }

        /// <summary>
        /// A default Guid means "no host id", so FullOutput then omits the Host Id line. _hostInfo
        /// stays null for a disconnected scope, and FullOutput treats that null as an unreachable
        /// host.
        /// </summary>
        public HostInformation(ManagementScope scope, Guid hostGuid = new Guid(), string additionalInformation = null)
        {
            _scope = scope;
            _additionalInformation = additionalInformation;
            _hostGuid = hostGuid;

            _hostInfo = _scope.IsConnected
                ? new HostInfo(scope)
                : null;
        }

        public void StartOutput()
        {
            // A fresh source is made on every start before the thread begins, so the worker reads
            // the token of this run.
            _ctSource = new CancellationTokenSource();
            var nt = new Thread(Output);
            nt.Start();
        }


        public void StartSmallOutput()
        {
            var nt = new Thread(SmallMultipleOutput);
            nt.Start();
        }

        public void StopMultipleOutput()
        {
            // ReSharper disable once InvokeAsExtensionMethod
            _ctSource?.Cancel();
        }

        ///  <summary>
        ///  Outputs Information for multiple hosts.
        /// </summary>
        private void Output()
        {
            // Without a source, the token can never be cancelled, and the report always runs to
            // completion.
            var ct = _ctSource?.Token ?? CancellationToken.None;
            try
            {
                // StreamWriter overwrites any existing file. A locked or inaccessible path
                // surfaces as IOException, which sets IsFileBusy.
                using (var fs = new StreamWriter(ReportFilePath))
                {
                    OutputSummary(fs, _results);
                    // Sections are collected by key and written only after every host finishes.
                    // The file order therefore follows the sorted result.ToString() keys, not
                    // completion order. Add throws on a duplicate key.
                    var sorted = new SortedList<string, string>();
                    fs.WriteLine("========================== Hosts Information=========================");
                    // Hosts are queried concurrently. Each body builds its section independently
                    // and shares only the sorted list and the progress counter.
                    Parallel.ForEach(_results, result =>
                    {
                        // Cancellation is checked before the slow WMI work, after it, and before
                        // progress is reported. A stop request therefore ends the run at the next
                        // stage boundary.
                        ct.ThrowIfCancellationRequested();
                        HostInfo hi = result.HostInfo;
                        // Each result carries its own HostInfo and scope. The license block is
                        // included because licenseInfo is passed, and the host id and access
                        // account lines are left out.
                        string r = FullOutput(hi.FqdnName, hi, hi.Scope, licenseInfo: result.LicenseInfo);
                        ct.ThrowIfCancellationRequested();
                        r += "=====================================================================";
                        // SortedList is not thread-safe, so inserts from the parallel workers are
                        // serialised here.
                        lock (sorted)
                        {
                            sorted.Add(result.ToString(), r);
                        }
                        ct.ThrowIfCancellationRequested();
                        OneMoreDone();
                    });
                    // Reached only after all hosts are done. A cancel before this point leaves a
                    // file that holds just the summary and the header line.
                    foreach (var pair in sorted)
                    {
                        fs.WriteLine(pair.Value);
                    }
                    ct.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException)
            {
                // a user requested cancelation. Not an error.
            }
            catch (IOException)
            {
                IsFileBusy = true;
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            finally
            {
                // A cancelled run does not report completion. Errors and IOException still do.
                if (!ct.IsCancellationRequested) ReportComplete?.Invoke(this);
            }
        }

        private static void OutputSummary(TextWriter hostInformation, IList<DiscoveryResult> results)
        {
            // Totals are taken from every result's LicenseInfo before any per-host section is
            // written. The summary therefore sits at the top of the file.
            SummaryLicenseInfo sum = new SummaryLicenseInfo(results.Select(r => r.LicenseInfo).ToList());
            hostInformation.WriteLine("========================== Summary ==================================");
            hostInformation.WriteLine("Total Number of Licenses: {0}", sum.LicenseCount);
            hostInformation.WriteLine("Total Number of 2-Core Packs: {0}", sum.Core2PackCount);
            hostInformation.WriteLine("Total Number of Standard Licenses: {0}", sum.Standard);
            hostInformation.WriteLine("Total Number of Enterprise Licenses: {0}", sum.Enterprise);
            hostInformation.WriteLine("Total Number of Datacenter Licenses: {0}", sum.Datacenter);
            hostInformation.WriteLine("Total Number of Hosts: {0}", sum.Hosts);
            hostInformation.WriteLine("Total Number of Processors: {0}", sum.Processors);
            hostInformation.WriteLine("Total Number of Cores: {0}", sum.Cores);
            hostInformation.WriteLine("Total Number of VMs: {0}", sum.VmCount);
            hostInformation.WriteLine("Total Physical Memory: {0}", sum.TotalPhysicalMemory.ToPrettySize(0));
        }

        ///  <summary>
        ///  Outputs Information for multiple hosts.
        /// </summary>
        private void SmallMultipleOutput()
        {
            try
            {
                using (var fs = new StreamWriter(ReportFilePath))
                {
                    OutputSummary(fs, _results);
                    // Sorts the caller's list in place, so hosts appear by name and are numbered
                    // in that order.
                    _results.Sort(DiscoveryResult.ByName);

                    var succeededCount = 0;
                    fs.WriteLine("========================== Hosts Information=========================");
                    foreach (var result in _results)
                    {
                        try
                        {
                            // Incremented before any property read that could throw. Every host,
                            // failed or not, gets the next number, e.g. the third host is labelled
                            // "Host 3".
                            succeededCount++;
                            HostInfo hi = result.HostInfo;
                            LicenseInfo licenses = result.LicenseInfo;
                            fs.WriteLine("Host {0}", succeededCount);
                            fs.WriteLine("---------------------------------------------------------------------");
                            fs.Write(OutputLicensesInformation(licenses));
                            fs.Write(OutputOperatingSystem(hi.OperatingSystem));
                            fs.WriteLine("Number Of Processors: {0}", hi.NumberOfProcessors);
                            fs.WriteLine("Number Of Cores: {0}", hi.NumberOfCores);
                            fs.WriteLine("Total Physical Memory: {0}", hi.TotalPhysicalMemory.ToPrettySize(0));
                            // HasVirtualization is nullable. The VM count is written only when it
                            // is true, and both null and false skip it.
                            if (result.HostInfo.HasVirtualization != null &&
                                result.HostInfo.HasVirtualization != false)
                            {
                                fs.WriteLine("Number Of VMs: {0}", hi.VmCount);
                            }
                        }
                        catch (Exception e)
                        {
                            // A failing host writes its error and stack trace into its own
                            // section. The loop then continues with the next host.
                            fs.WriteLine("Get host information failed for {0}. Error: {1}", result, e.Message);
                            fs.WriteLine("Exception: {0}", e.StackTrace);
                        }
                        fs.WriteLine("=====================================================================");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // a user requested cancelation. Not an error.
            }
            catch (IOException)
            {
                IsFileBusy = true;
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            finally
            {
                // Unlike Output, this always reports completion, because nothing here checks for
                // cancellation.
                ReportComplete?.Invoke(this);
            }
        }

        /// <summary>
        /// Outputs a report file for a single host.
        /// </summary>
        /// <param name="reportsPath">Where the reports will be put.</param>
        public void Output(string reportsPath)
        {
            // A connected scope names the report by the host's FQDN. Otherwise the server name is
            // taken from the scope.
            string hostName = _scope.IsConnected
                                         ? _hostInfo.FqdnName
                                         : _scope.GetServer();
            //check and create reports folder
            if (!Directory.Exists(reportsPath)) Directory.CreateDirectory(reportsPath);

            // _hostInfo may be null here. FullOutput then writes only the unreachable-host lines.
            string output = FullOutput(hostName, _hostInfo, _scope, _hostGuid, _additionalInformation);

            // The file name combines the sanitised host name with the host Guid. A second report
            // for the same pair overwrites the first.
            using (var output_file = new StreamWriter(Path.Combine(reportsPath, $"{hostName.GetSafeFilename()}_{_hostGuid}.txt")))
            {
                output_file.Write(output);
            }
        }

        private void OneMoreDone()
        {
            // Interlocked gives each parallel worker a distinct value, e.g. two hosts finishing
            // together receive 1 and 2, never 2 and 2.
            var c = Interlocked.Increment(ref _count);
            OneDone?.Invoke(c);
        }

        private static string FullOutput(string hostName, HostInfo hostInfo, ManagementScope scope,
            Guid hostId = new Guid(), string additionalInformation = null, LicenseInfo licenseInfo = null)
        {
            var outputStringBuilder = new StringBuilder();
            outputStringBuilder.AppendLine($"Host name: {hostName}");

            // Unreachable host: only the name, any extra text and the access account are written,
            // and the detailed sections are skipped.
            if (hostInfo == null)
            {
                outputStringBuilder.AppendLine("Host can not be connected");
                if (!string.IsNullOrEmpty(additionalInformation)) outputStringBuilder.AppendLine(additionalInformation);
                outputStringBuilder.AppendLine($"Host access account: {scope.GetAccount()}");
                return outputStringBuilder.ToString();
            }

            try
            {
                if (!string.IsNullOrEmpty(additionalInformation)) outputStringBuilder.AppendLine(additionalInformation);
                // Multi-host calls pass licenseInfo and get the license block. Single-host calls
                // get the host id and the access account instead.
                if (licenseInfo != null)
                {
                    outputStringBuilder.AppendLine("---------------------------------------------------------------------");
                    outputStringBuilder.Append(OutputLicensesInformation(licenseInfo));
                    outputStringBuilder.Append(OutputOperatingSystem(hostInfo.OperatingSystem));
                    outputStringBuilder.AppendLine($"Host UUID: {hostInfo.HostUid}");
                }
                else
                {
                    if (hostId != new Guid()) outputStringBuilder.AppendLine($"Host Id: {hostId}");
                    outputStringBuilder.Append(OutputOperatingSystem(hostInfo.OperatingSystem));
                    outputStringBuilder.AppendLine($"Host UUID: {hostInfo.HostUid}");
                    outputStringBuilder.AppendLine($"Host access account: {scope.GetAccount()}");
                }

                // The system, service and namespace sections are always written. The
                // virtualization sections depend on the service check.
                OutputSystemInformation(outputStringBuilder, hostInfo);
                bool isHyperVEnabled = OutputServicesInformation(outputStringBuilder, hostInfo.Scope);
                OutputNamespaceInformation(outputStringBuilder, hostInfo.OperatingSystem, scope);
                if (isHyperVEnabled)
                {
                    outputStringBuilder.AppendLine();
                    // On failure this returns an unconnected empty scope. The calls that follow
                    // then fail with their own errors.
                    ManagementScope virtScope = GetVirtualizationScope(outputStringBuilder, hostInfo.OperatingSystem, scope);
                    OutputManagementServicesInformation(outputStringBuilder, virtScope, hostInfo.OperatingSystem.IsServer);
                    OutputVmInformation(outputStringBuilder, virtScope, hostInfo.OperatingSystem.IsServer);
                }
            }
            catch (Exception ex)
            {
                string message = $"Get host information failed for {scope.GetScopeInfo()}. Error: {ex.Message}";
                outputStringBuilder.AppendLine(message);
                outputStringBuilder.AppendLine($"Exception: {ex.StackTrace}");
                Log.Error(message, ex);
            }

            return outputStringBuilder.ToString();
        }

        private static bool OutputServicesInformation(StringBuilder outputStringBuilder, ManagementScope scope)
        {
            var service = new WmiService(scope);
            var isHyperVEnabled = false;
            // For each service, a missing service prints a note and the loop moves on. Other WMI
            // errors propagate to FullOutput.
            foreach (string serviceName in ServiceNames)
            {
                try
                {
                    // The Hyper-V flag is true only when ServiceNames[0] reports Running. Any
                    // other state or a missing service leaves it false.
                    if (serviceName == ServiceNames[0])
                        isHyperVEnabled = service.GetState(serviceName) == WmiService.ServiceState.Running;
                    outputStringBuilder.AppendLine($"{serviceName} service state: {service.GetState(serviceName)}");
                }
                catch (ServiceNotFoundException)
                {
                    outputStringBuilder.AppendLine($"{serviceName} service does not exist");
                }
            }
            outputStringBuilder.AppendLine();
            return isHyperVEnabled;
        }

        // VM, VM State
        private static void OutputVmInformation(StringBuilder outputStringBuilder, ManagementScope virtScope, bool isServer)
        {
            try
            {
                // A failure to list VMs is written as a line instead of being thrown. Migration
                // settings are still attempted afterwards.
                IList<ComputerSystem> vms = VirtCommonHelper.GetAllVm(virtScope);
                outputStringBuilder.AppendLine("VMs:");
                for (int i = 0; i < vms.Count; i++)
                    outputStringBuilder.AppendLine(
                        $"{i + 1}. Name: '{vms[i].Name}', Id: '{vms[i].VmId}', State: '{vms[i].State}'");
            }
            catch (Exception ex)
            {
                outputStringBuilder.AppendLine($"Get all vms failed. Error: {ex.Message}");
            }
            outputStringBuilder.AppendLine();
            // Migration settings are written only for server operating systems.
            if (isServer) OutputMigrationSettings(outputStringBuilder, virtScope);
        }

        // Supported Namespaces, is cluster node
        private static void OutputNamespaceInformation(StringBuilder outputStringBuilder, WmiOperatingSystem operatingSystem, ManagementScope scope)
        {
            var isConnectedToVirt = false;
            // Starts at 1 to skip Cimv2. For example, on Server 2012 or later the loop probes Virt
            // and VirtV2. On an older server it probes Virt and VirtV1. A client OS skips Virt as
            // well.
            for (var i = 1; i < ConnectionTypes.Length; i++)
            {
                try
                {
                    //Skip namespaces provided by Server 2008 on Win 2012+.
                    if (operatingSystem.Version.IsAtLeastWin2012() &&
                        ConnectionTypes[i] == WmiConnectionType.VirtV1) continue;

                    //Skip namespaces provided by Server 2012+ on Win 2008.
                    if (!operatingSystem.Version.IsAtLeastWin2012() &&
                        ConnectionTypes[i] == WmiConnectionType.VirtV2) continue;

                    //Skip Virtualization namespace on both Win 2008 and Win 2012+, when the OS is not server.
                    if (!operatingSystem.IsServer && ConnectionTypes[i] == WmiConnectionType.Virt) continue;

                    // The cloned scope is discarded. The call serves only as a connectivity probe,
                    // and a failure lands in the catch below.
                    scope.CloneScope(ConnectionTypes[i]);
                    if (ConnectionTypes[i] == WmiConnectionType.Virt) isConnectedToVirt = true;
                    outputStringBuilder.AppendLine(
                                                   $"Namespace: '{ConnectionTypes[i].GetNamespaceName()}' is connected.");
                }
                catch (Exception e)
                {
                    // A WmiManagementException, or a ManagementException with InvalidNamespace, is
                    // reported as a missing namespace. Every other error is reported with its
                    // message.
                    if (e is WmiManagementException ||
                        (e is ManagementException &&
                         ((ManagementException)e).ErrorCode == ManagementStatus.InvalidNamespace))
                    {
                        outputStringBuilder.AppendLine(
                            $"Invalid namespace: '{ConnectionTypes[i].GetNamespaceName()}'");
                        continue;
                    }

                    outputStringBuilder.AppendLine(
                                                   $"Namespace: '{ConnectionTypes[i].GetNamespaceName()}' can not be connected. Error: {e.Message}");
                }
            }
            // The cluster-node check runs only when the Virt namespace was reachable.
            if (isConnectedToVirt) outputStringBuilder.AppendLine($"Is cluster node: {scope.IsClusterNode()}");
        }

        // Virtualization scope
        private static ManagementScope GetVirtualizationScope(StringBuilder outputStringBuilder, WmiOperatingSystem operatingSystem, ManagementScope scope)
        {
            // Returned unchanged, unconnected, when cloning fails, so callers always get a
            // non-null scope.
            var virtScope = new ManagementScope();
            try
            {
                // Windows 2012 or later uses the V2 virtualization namespace, and older versions
                // use V1.
                WmiConnectionType connectionType = operatingSystem.Version.IsAtLeastWin2012()
                                                       ? WmiConnectionType.VirtV2
                                                       : WmiConnectionType.VirtV1;
                virtScope = scope.CloneScope(connectionType);
            }
            catch (Exception e)
            {
                outputStringBuilder.AppendLine($"Get virtualization scope failed. Error: {e.Message}");
            }
            return virtScope;
        }

        // OS Caption, OS Version
        private static string OutputOperatingSystem(WmiOperatingSystem operatingSystem)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"OS Caption: {operatingSystem.Caption}");
            sb.AppendLine($"OS Version: {operatingSystem.Version}");
            return sb.ToString();
        }

        // Service Pack Version, BIOS Version,....
        private static void OutputSystemInformation(StringBuilder outputStringBuilder, HostInfo hostInfo)
        {
            // A service pack major version of 0 is treated as "none", and the line is omitted.
            int servicePackMajorVersion = hostInfo.Scope.GetServicePackMajorVersion();
            if (servicePackMajorVersion != 0)
                outputStringBuilder.AppendLine($"Service Pack version: {servicePackMajorVersion}");
            outputStringBuilder.AppendLine($"Is server: {hostInfo.OperatingSystem.IsServer}");
            outputStringBuilder.AppendLine($"Full GUI: {hostInfo.OperatingSystem.IsFullGui}");
            // The server-core and Nano lines appear only for server editions.
            if (hostInfo.OperatingSystem.IsServer)
            {
                outputStringBuilder.AppendLine($"Is server core: {hostInfo.OperatingSystem.IsServerCore}");
                if (hostInfo.OperatingSystem.IsNanoServer) outputStringBuilder.AppendLine("NanoServer");
            }
            outputStringBuilder.AppendLine($"Manufacturer: {hostInfo.Manufacturer}");
            outputStringBuilder.AppendLine($"Model: {hostInfo.Model}");
            // Reading the BIOS version throws InvalidOperationException when no BIOS data exists.
            // Only that line is then skipped.
            try
            {
                outputStringBuilder.AppendLine($"BIOS Version: {hostInfo.BiosVersion}");
            }
            catch (InvalidOperationException)
            {
                // there is no BIOS
            }
            // A null HypervisorPresent means the value is unknown, and the line is omitted.
            if (hostInfo.HypervisorPresent != null)
                outputStringBuilder.AppendLine($"HypervisorPresent: {hostInfo.HypervisorPresent.Value}");
            outputStringBuilder.AppendLine($"NumberOfProcessors: {hostInfo.NumberOfProcessors}");
            outputStringBuilder.AppendLine($"NumberOfLogicalProcessors: {hostInfo.NumberOfLogicalProcessors}");
            outputStringBuilder.AppendLine($"TotalPhysicalMemory: {hostInfo.TotalPhysicalMemory.ToPrettySize(0)}");
            outputStringBuilder.AppendLine($"IsVM: {hostInfo.IsVM}");
            outputStringBuilder.AppendLine();
            // All base board lines are written together. If the board data is missing, the block
            // stops at the failing property.
            try
            {
                outputStringBuilder.AppendLine($"Base Board Manufacturer: {hostInfo.BaseBoard.Manufacturer}");
                outputStringBuilder.AppendLine($"Base Board Product: {hostInfo.BaseBoard.Product}");
                outputStringBuilder.AppendLine($"Base Board SerialNumber: {hostInfo.BaseBoard.SerialNumber}");
                outputStringBuilder.AppendLine($"Base Board Version: {hostInfo.BaseBoard.Version}");
                outputStringBuilder.AppendLine();
            }
            catch (InvalidOperationException)
            {
                // there is no mother board
            }
            // An empty or null domain is omitted. The domain role is always written.
            if (!string.IsNullOrEmpty(hostInfo.Domain)) outputStringBuilder.AppendLine($"Domain: {hostInfo.Domain}");
            outputStringBuilder.AppendLine($"Domain role: {hostInfo.DomainRole}");
            outputStringBuilder.AppendLine();
        }

        private static void OutputManagementServicesInformation(StringBuilder outputStringBuilder, ManagementScope virtScope, bool isServer)
        {
            // These four services are always queried.
            var serviceTypes = new[]
                               {
                                   typeof(VirtualSystemManagementService),
                                   typeof(ImageManagementService),
                                   typeof(VirtualSwitchManagementService),
                                   typeof(TerminalService)
                               }.ToList();
            // Added only for servers whose scope is in the V2 namespace.
            var isWin2012Types = new[]
                                 {
                                     typeof(VirtualSystemSnapshotService),
                                     typeof(ResourcePoolConfigurationService),
                                     typeof(VirtualSystemMigrationService),
                                     typeof(Replication.ReplicationService)
                                 }.ToList();
            // Added whenever the scope is a Server 2016 V2 namespace, regardless of isServer.
            var isWin2016Types = new[]
                                 {
                                     typeof(CollectionSnapshotService)
                                 }.ToList();
            if (isServer && (virtScope.IsVirtualizationV2NamespaceScope()))
                serviceTypes.AddRange(isWin2012Types);
            if (virtScope.IsVirtualizationV2Server2016NamespaceScope()) serviceTypes.AddRange(isWin2016Types);

            var managementServices = new List<ManagementServiceBase>();
            foreach (var service in serviceTypes)
            {
                try
                {
                    // Each service type must have a constructor that takes a ManagementScope.
                    managementServices.Add((ManagementServiceBase)Activator.CreateInstance(service, virtScope));
                }
                catch (Exception e)
                {
                    outputStringBuilder.AppendLine($"Create object of type '{service}' failed. Error: {e.Message}");
                    // A construction failure is written and then rethrown. FullOutput's catch then
                    // ends the report for this host, skipping the VM section.
                    throw;
                }
            }

            // Caption and Status are read here. A failure at this stage is only written, and the
            // report continues.
            try
            {
                outputStringBuilder.AppendLine("Virtualization management services:");
                foreach (var service in managementServices) outputStringBuilder.AppendLine($"{service.Caption}: {service.Status}");
                outputStringBuilder.AppendLine();
            }
            catch (Exception e)
            {
                outputStringBuilder.AppendLine($"Output virtualization services information failed. Error: {e.Message}");
            }
        }

        private static void OutputMigrationSettings(StringBuilder outputStringBuilder, ManagementScope virtScope)
        {
            // Migration settings exist only in the V2 namespace. For V1 scopes nothing is written.
            if (virtScope.IsVirtualizationV2NamespaceScope())
            {
                try
                {
                    outputStringBuilder.AppendLine("Migration settings");
                    var migrationSettings = new MigrationSettings(virtScope);
                    var isMigrationEnabled = migrationSettings.MigrationEnabled;
                    outputStringBuilder.AppendLine($"Migration enabled: {isMigrationEnabled}");
                    if (isMigrationEnabled)
                    {
                        outputStringBuilder.AppendLine($"Authentication type: {migrationSettings.AuthenticationType}");
                        outputStringBuilder.AppendLine($"Max migrations: {migrationSettings.MaxMigrations}");
                        outputStringBuilder.AppendLine($"Max storage migrations: {migrationSettings.MaxStorageMigrations}");
                        outputStringBuilder.AppendLine($"Options: {migrationSettings.Options}");
                        outputStringBuilder.AppendLine($"Use any ip: {migrationSettings.UseAnyIp}");
                        // The IP list is shown only when migration is limited to specific networks
                        // and at least one entry exists.
                        if (!migrationSettings.UseAnyIp)
                        {
                            var ipList = migrationSettings.IpList;
                            if (ipList.Count > 0)
                            {
                                outputStringBuilder.AppendLine("Ip list:");
                                for (var i = 0; i < ipList.Count; i++)
                                    outputStringBuilder.AppendLine(
                                        $"{i + 1}. Subnet number: '{ipList[i].SubnetNumber}', Metric: '{ipList[i].Metric}', Prefix lenth: '{ipList[i].PrefixLength}'");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    outputStringBuilder.AppendLine($"Get migration settings failed. Error: {e.Message}");
                }
            }
        }

        private static string OutputLicensesInformation(LicenseInfo licenseInfo)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Number Of Licenses: {licenseInfo.NumberOfLicense}");
            sb.AppendLine($"Number Of 2-Core Packs: {licenseInfo.NumberOf2CorePacks}");
            sb.AppendLine($"License Type: {licenseInfo.LicenseType}");
            return sb.ToString();
        }
    }
}
