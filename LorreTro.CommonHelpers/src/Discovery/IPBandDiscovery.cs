/*
 * Discovers hosts in an address band: one address, an inclusive from-to range, or an IPv4 network
 * given by an address and a mask. InitializeCollector turns the endpoint into BigInteger cursors.
 * Up to ten worker threads then take addresses one at a time from GetNextAddr under a shared lock,
 * reverse-resolve each one and query it over WMI with the base class credentials. Hosts whose OS
 * caption contains Windows Server 2012 are added once each to ScanResult. StopScanCore sets a flag
 * that the loops poll, then waits for or aborts the workers, and ScanCore calls CompleteDiscovery
 * once the workers are joined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Management;
using LorreTro.CommonHelpers.CommonData;
using System.Threading;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using SecureStringWrapper = LorreTro.VirtualFirewall.CommonDataTypes.SecureStringWrapper;


namespace LorreTro.CommonHelpers.Discovery
{
    public sealed class IPBandDiscovery : DiscoveryBase
    {
        /// <summary>
        /// Guards workerThreads, the address cursors and ScanResult, which every worker touches.
        /// </summary>
        object sync = new object();

        const int nThreads = 10;

        IPAddressEndpoint IPSettings;
        List<Thread> workerThreads = null;
        /// <summary>
        /// Set by StopScanCore. ScanCore checks it before starting each thread and workers check it
        /// between addresses, so a check already running in CheckIP finishes first.
        /// </summary>
        bool stopCollection = false;

        /// <summary>
        /// NextAddress is the next address to hand out; EndAddress is read only in range mode and
        /// Mask only in mask mode.
        /// </summary>
        System.Numerics.BigInteger StartAddress;
        System.Numerics.BigInteger Mask;
        System.Numerics.BigInteger EndAddress;
        System.Numerics.BigInteger NextAddress;

        public IPBandDiscovery(IPAddressEndpoint endpoint, string userName, string password)
            : base(userName, password)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException("endpoint");
            }
            IPSettings = endpoint;
        }

        protected override void ScanCore()
        {
            try
            {
                // Reset so that a scan run after a stop starts workers again.
                stopCollection = false;
                lock (sync)
                {
                    workerThreads = new List<Thread>();
                }
                // Workers start one second apart and all draw from the same band, so with a short
                // band the later ones find it used up and end at once.
                for (int i = 0; i < nThreads && !stopCollection; i++)
                {
                    var w = new Thread(ScanIPBandInternal);
                    lock (sync)
                    {
                        workerThreads.Add(w);
                    }
                    w.Name = "vFWIPDiscoveryThread_" + i.ToString();
                    w.Start();
                    Thread.Sleep(1000);
                }

                // CompleteDiscovery below runs only after every started worker has ended, whether
                // the band ran out or a stop was requested.
                foreach (var t in workerThreads)
                {
                    t.Join();
                }
            }
            catch (Exception ex)
            {
                LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling.ExceptionPolicy.HandleException(ex);
            }
            // Placed after the catch so completion is signalled even when starting or joining
            // threads threw.
            CompleteDiscovery();
        }

        protected override void StopScanCore()
        {
            stopCollection = true;
            Logger.Write("IPDiscovery. Stopping scan.", "Diagnostic", System.Diagnostics.TraceEventType.Verbose);

            List<Thread> threads;
            lock (sync)
            {
                // Taking a copy under the lock lets the joins below wait without holding it; a
                // null list means no scan has started.
                threads = workerThreads == null ? new List<Thread>() : workerThreads.ToList();
            }
            foreach (var t in threads)
            {
                // Each live worker gets up to 10 seconds to finish its current address before it
                // is aborted.
                if (t.IsAlive && !t.Join(10000))
                {
                    Logger.Write("IPDiscovery. Failed to stop background thread, aborting.", "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                    t.Abort();
                }
            }

            Logger.Write("IPDiscovery. Scan stopped.", "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
        }

        void ScanIPBandInternal()
        {
            try
            {
                IPAddress address;
                // != compares references here: at the end GetNextAddr returns the IPAddress.None
                // instance itself, while each address it hands out is a new object.
                while ((address = GetNextAddr()) != IPAddress.None && !stopCollection)
                {
                    Logger.Write("IPDiscovery. Check ip: " + address.ToString(), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                    // Called outside the lock so that the workers' DNS and WMI waits overlap.
                    HVCheckResult CurrentResult = CheckIP(address, UserName, Password);
                    lock (sync)
                    {
                        if (CurrentResult != null)
                        {
                            // Several addresses can resolve to one host; the case-insensitive name
                            // test keeps only the first entry per computer name.
                            if (ScanResult.Count(o => String.Compare(o.ComputerName, CurrentResult.ComputerName, true) == 0) == 0)
                            {
                                ScanResult.Add(CurrentResult);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling.ExceptionPolicy.HandleException(ex);
            }
        }

        private HVCheckResult CheckIP(IPAddress address, string userName, string password)
        {
            HVCheckResult res = null;
            // A null result or an empty host name skips the WMI checks and returns null.
            System.Net.IPHostEntry he = TimeOutDNS.Resolve(address, 10000);

            if (he != null && !String.IsNullOrEmpty(he.HostName))
            {
                try
                {
                    res = new HVCheckResult(he.HostName, string.Empty);

                    ConnectionOptions co = WMIHelper.CreateConnectionOptions(userName,
                                                                             SecureStringWrapper.StringToSecureString(password));
                    ManagementScope scope = WMIHelper.GetScope(he.HostName, "root\\cimv2", co);

                    ObjectQuery osQ = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
                    using (ManagementObjectSearcher res1 = new ManagementObjectSearcher(scope, osQ))
                    {
                        using (ManagementObjectCollection ms = res1.Get()) 
                        {
                            foreach (ManagementObject wo in ms)
                            {
                                res.OperatingSystem = wo["Caption"] as string;
                                break;
                            }
                        }
                    }

                    // This is a case-sensitive substring test; a missing caption or any other
                    // caption drops the host.
                    if (string.IsNullOrEmpty(res.OperatingSystem) ||  
                        !res.OperatingSystem.Contains("Windows Server 2012"))
                    {
                        res = null;
                    }
                    else
                    {
                        ManagementScope scope1 = WMIHelper.GetScope(he.HostName, "root\\virtualization", co);
                        res.HasVirtualization = true;
                        
                        res.Connected = true;
                    }
                }
                catch (Exception)
                {
                    // Connection or query failures count as not found, so one bad host does not
                    // end the worker.
                    res = null;
                }
            }

            return res;
        }

        /// <summary>
        /// Must run before GetNextAddr is used. The ipprefix, mac and other address types set no
        /// cursors, and GetNextAddr then returns IPAddress.None at once.
        /// </summary>
        protected override void InitializeCollector()
        {
            switch (IPSettings.addrType)
            {
                case AddressType.single:
                    StartAddress = new System.Numerics.BigInteger(IPSettings.addr1.GetAddressBytes().ToArray().Reverse().ToArray());
                    NextAddress = StartAddress;
                    break;
                case AddressType.range:
                    StartAddress = new System.Numerics.BigInteger(IPSettings.addr1.GetAddressBytes().ToArray().Reverse().ToArray());
                    EndAddress = new System.Numerics.BigInteger(IPSettings.addr2.GetAddressBytes().ToArray().Reverse().ToArray());
                    NextAddress = StartAddress;
                    break;
                case AddressType.mask:
                    if (IPSettings.addr1.AddressFamily == AddressFamily.InterNetwork)
                    {
                        StartAddress = new System.Numerics.BigInteger(IPSettings.addr1.GetAddressBytes().ToArray().Reverse().ToArray());
                        Mask = new System.Numerics.BigInteger(IPSettings.addr2.GetAddressBytes().ToArray().Reverse().ToArray());
                        NextAddress = StartAddress;
                    }
                    else
                    {
                        throw new Exception("IPv6 addresses with masks are not supported.");
                    }
                    break;
            }
        }

        private IPAddress GetNextAddr()
        {
            IPAddress res = IPAddress.None;
            lock (sync)
            {
                switch (IPSettings.addrType)
                {
                    case AddressType.single:
                        // Only the first call hands out the address; its increment makes every
                        // later call fail this test.
                        if (NextAddress == StartAddress)
                        {
                            res = new IPAddress(StartAddress.ToByteArray().Reverse().ToArray());
                            NextAddress++;
                        }
                        else
                        {
                            res = IPAddress.None;
                        }
                        break;
                    case AddressType.range:
                        if (NextAddress <= EndAddress)
                        {
                            res = new IPAddress(NextAddress.ToByteArray().Reverse().ToArray());
                            NextAddress++;
                        }
                        else
                        {
                            res = IPAddress.None;
                        }
                        break;
                    case AddressType.mask:
                        if (IPSettings.addr1.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if ((NextAddress & Mask) == (Mask & StartAddress))
                            {
                                res = new IPAddress(NextAddress.ToByteArray().Reverse().ToArray());
                                NextAddress++;
                            }
                            else
                            {
                                res = IPAddress.None;
                            }
                        }
                        break;
                }
            }

            return res;
        }

        private enum DomainMachineRole : ushort
        {
            StandaloneWorkstation,
            MemberWorkstation,
            StandaloneServer,
            MemberServer,
            BackupDomainController,
            PrimaryDomainController,
        }
    }
}
