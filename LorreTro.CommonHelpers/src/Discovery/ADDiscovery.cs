/*
 * Finds candidate virtualization hosts in Active Directory and probes each one over WMI, checking
 * whether it answers and whether it exposes the virtualization namespace. ScanCore runs the scan
 * on a worker thread and blocks until that thread ends. The worker queries LDAP and starts one
 * probe thread per computer, each running ConnectParameters.TryConnect through its own AppDomain.
 * It then waits on the probes' completion events, aborts the threads, unloads the domains and adds
 * each HVCheckResult to ScanResult. StopScanCore sets a flag that the worker checks before
 * starting each new probe. CheckServer runs the same probe for a single named host.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Management;
using System.Security;
using System.Threading;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using SecureStringWrapper = LorreTro.VirtualFirewall.CommonDataTypes.SecureStringWrapper;

namespace LorreTro.CommonHelpers.Discovery
{
	public sealed class ADDiscovery : DiscoveryBase
	{ // class ADDiscovery
		private const int   Port                    =  135; // WMI over DCOM port
		private const int   ConnectTimeout          = 5000; // milliseconds
		private const int   WaitAllTimeout          = 25000; // milliseconds
		private const int   TotalWaitTimeout        = 180000; // milliseconds

		private const string filterComputerObject   = "(objectClass=computer)";
		private const string filterServerObject     = "(&(objectClass=computer)(operatingsystem=*Server*))";

		/// <summary>
		/// Only these attributes are loaded for each search result; GetObjectList needs objectGUID
		/// and samAccountname and reads the others when they are present.
		/// </summary>
		private static string[]
		ComputerAttributes = new string[] 
		{ // what attributes should we fetch from AD
			"objectGUID", "dnsHostName", "samAccountname", "operatingSystem", "operatingSystemServicePack", "operatingSystemVersion","serviceprincipalname" 
		};

		/// <summary>
		/// Holds the values copied out of one LDAP result; it stays usable after GetObjectList
		/// disposes the search results.
		/// </summary>
		private class ADComputerInfo
		{
			internal string DnsHostName;
			internal string NetbiosName;
			internal string OperatingSystem;
			internal List<string> ServicePrincipalNames = new List<string>();
		}

		private string DomainName;
		/// <summary>
		/// Written by StopScanCore from another thread. The worker reads it only before starting
		/// each probe, so probes already started still run until the wait ends.
		/// </summary>
		private bool stopCollection = false;
		private Thread WorkingThread;

		/// <summary>
		/// The credentials go to the base class and are used both for the LDAP bind and for every
		/// WMI connection.
		/// </summary>
		public ADDiscovery(string domainName, string userName, string password)
			: base(userName, password)
		{
			this.DomainName = domainName;
		}

		#region DiscoveryBase
		
		protected override void InitializeCollector()
		{
		}

		/// <summary>
		/// Join blocks until the worker finishes, so CompleteDiscovery runs only after the results
		/// have been added.
		/// </summary>
		protected override void ScanCore()
		{
			WorkingThread = new Thread(new ThreadStart(WorkingThreadMethod));
			WorkingThread.Name ="vFWADDiscoveryThread";
			WorkingThread.Start();
			WorkingThread.Join();
			CompleteDiscovery();
		} // Scan

		protected override void StopScanCore()
		{
			this.stopCollection = true;
			Logger.Write("ADDiscovery. Stopping scan.", "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
			// wait for the background thread to stop
			if (WorkingThread.IsAlive && !WorkingThread.Join(10 * 1000))
			{ // failed to stop the thread, let's force it then
				Logger.Write("ADDiscovery. Failed to stop background thread, aborting.", "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
				WorkingThread.Abort();
			}
			Logger.Write("ADDiscovery. Scan stopped.", "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
		} // StopScan
		#endregion

		private void WorkingThreadMethod()
		{
			try
			{
				// The filter is written inline: it matches computer objects whose operatingSystem
				// value contains either of the two patterns.
				ADComputerInfo[] computers = 
					ADDiscovery.GetFilteredList(this.DomainName, this.UserName, this.Password, "(&(objectClass=computer)(|(operatingsystem=*Windows Server 2012*)(operatingsystem=*Hyper*)))").ToArray();

				List<ManualResetEvent> wevents = new List<ManualResetEvent>();
				List<ThreadParameters> threads = new List<ThreadParameters>();
				for (int i = 0; i < computers.Length && !this.stopCollection; i++)
				{
					ADComputerInfo ADComp = computers[i];
					// A computer with any SPN containing MSClusterVirtualServer/ is skipped, and
					// no probe or AppDomain is created for it.
					if (ADComp.ServicePrincipalNames.Exists(delegate (String o){return (o.IndexOf("MSClusterVirtualServer/") != -1);}))
						continue;
					var domain = new AppDomainSetup();
					domain.ApplicationBase = Path.GetDirectoryName(
						typeof(ADDiscovery).Assembly.Location);
					// Each probe gets its own AppDomain, based in this assembly's folder, so each
					// domain can be unloaded separately afterwards.
					var ad = AppDomain.CreateDomain("ConnectWorker", null, domain);
					ManualResetEvent ToDoneEvent = new ManualResetEvent(false); 
					// Prefers the DNS name and falls back to the NetBIOS name when AD has no
					// dnsHostName.
					string ComputerName = ADComp.DnsHostName ?? ADComp.NetbiosName;
					// Starts with the operating system reported by AD; TryConnect overwrites it
					// with the WMI caption when that query succeeds.
					HVCheckResult checkResult = new HVCheckResult(ComputerName,ADComp.OperatingSystem);
					var connectParam = new ConnectParameters(checkResult, 
						WMIHelper.CreateConnectionOptions(this.UserName, SecureStringWrapper.StringToSecureString(this.Password)), 
						ADDiscovery.Port, ADDiscovery.ConnectTimeout, ToDoneEvent);
					wevents.Add(ToDoneEvent);
					var t = new Thread(()=>ad.DoCallBack(connectParam.TryConnect));
					t.Name = "CheckConnectTo_" + ComputerName;
					t.Start();
					threads.Add(new ThreadParameters(){ connectParams = connectParam, ad = ad, t = t});
					// Caps a scan at 20 probes. For example, with 30 matching non-cluster
					// computers, only the first 20 that AD returns are checked, and the rest never
					// reach ScanResult.
					if (threads.Count >= 20) break;
				}
				if (threads.Count>0)
				{
					// Waits up to 25 seconds for all the events together; after that the cleanup
					// below runs whether or not each probe has finished.
					MtaWaitAllWrapper.WaitAll(ADDiscovery.WaitAllTimeout, wevents.ToArray());
					foreach (var tr in threads)
					{
						try
						{
							// Every probe thread is aborted whether or not it finished; a
							// ThreadStateException from a thread that rejects Abort is ignored.
							try{tr.t.Abort();
							}
							catch(System.Threading.ThreadStateException){}		
							// Added whatever the outcome: a probe that failed its first step
							// leaves Connected and HasVirtualization false.
							this.ScanResult.Add(tr.connectParams.CheckResult);
							int retry = 0;
							CannotUnloadAppDomainException exAD;
							// Each unload attempt follows a 100 ms Join, and there are at most
							// five attempts. Only the last CannotUnloadAppDomainException is
							// reported: if the first three attempts fail and the fourth succeeds,
							// nothing is reported.
							do
							{
								try{tr.t.Join(100);}catch(System.Threading.ThreadStateException){}	
								exAD = null;
								try
								{
									AppDomain.Unload(tr.ad);
								}
								catch(CannotUnloadAppDomainException ex)
								{
									exAD = ex;
									retry ++;
								}
							}
							while(exAD != null && retry < 5);
							if(exAD!=null){
								ExceptionPolicy.HandleException(exAD);
							}
						}
						catch(Exception ex)
						{
							ExceptionPolicy.HandleException(ex);
						}
					}
				}
				foreach (var item in wevents) {
					item.Close();
				}
			}
			catch (Exception ex)
			{
				ExceptionPolicy.HandleException(ex);
			}
		}

		private static List<ADComputerInfo> GetFilteredList(string DomainName, string UserName, string Password, string filter)
		{
			return GetObjectList(DomainName, UserName, Password, filter);
		}

		/// <summary>
		/// Runs a paged LDAP search bound with the given credentials: 500 entries per page,
		/// 15-minute server and client limits, and no result caching. It returns one ADComputerInfo
		/// for each usable entry.
		/// </summary>
		private static List<ADComputerInfo> GetObjectList(string DomainName, string UserName, string Password, string filterObject)
		{
			List<ADComputerInfo> computers= new List<ADComputerInfo>();
			SearchResultCollection searchResults = null;
			try
			{
				DirectoryEntry searchRoot = new DirectoryEntry("LDAP://" + DomainName, UserName, Password);
				DirectorySearcher sr = new DirectorySearcher(searchRoot);
				sr.CacheResults = false;
				sr.ServerTimeLimit = TimeSpan.FromMinutes(15);
				sr.ClientTimeout = TimeSpan.FromMinutes(15);
				sr.PageSize = 500;
				sr.Filter = filterObject;
				foreach (string att in ADDiscovery.ComputerAttributes)
				{ // Load the properties we need
					sr.PropertiesToLoad.Add(att);
				}
				searchResults = sr.FindAll();
				foreach (SearchResult searchRes in searchResults)
				{ // collect properties
					// Entries without objectGUID or with an empty samAccountname are dropped; a
					// missing dnsHostName or operatingSystem becomes null.
					if (!searchRes.Properties.Contains("objectGUID") 
						|| searchRes.Properties["objectGUID"][0] == null)
						continue;
					if (!searchRes.Properties.Contains("samAccountname") 
						|| string.IsNullOrEmpty(searchRes.Properties["samAccountname"][0].ToString()))
						continue;
					ADComputerInfo info = new ADComputerInfo();
					info.DnsHostName = searchRes.Properties.Contains("dnsHostName") && searchRes.Properties["dnsHostName"][0] != null ? searchRes.Properties["dnsHostName"][0].ToString() : null;
					info.OperatingSystem = searchRes.Properties.Contains("operatingSystem") && searchRes.Properties["operatingSystem"][0] != null ? searchRes.Properties["operatingSystem"][0].ToString() : null;

					// Strips the trailing $ of the account name, so "HV01$" gives the NetBIOS name
					// "HV01".
					info.NetbiosName = RemoveStringAtTheEnd(searchRes.Properties["samAccountname"][0].ToString(), "$");
					if (searchRes.Properties.Contains("serviceprincipalname")
						&& searchRes.Properties["serviceprincipalname"] != null)
					{
						// Only non-empty SPNs are kept; WorkingThreadMethod's cluster check
						// searches this list.
						foreach (string s in searchRes.Properties["serviceprincipalname"])
						{
							if (!string.IsNullOrEmpty(s))
							{
								info.ServicePrincipalNames.Add(s);
							}
						}
					}

					computers.Add(info);
				}
			}
			finally
			{
				// Disposes the results even when the search or the enumeration throws.
				if(searchResults!=null)
					searchResults.Dispose();
			}

			return computers;
		} // GetObjectList

		/// <summary>
		/// Probes one host and returns its result, whose OperatingSystem stays empty unless WMI
		/// supplies a caption. The thread is aborted and the domain unloaded only when the wait
		/// succeeds; otherwise the result is returned as it stands, and the probe may still be
		/// running.
		/// </summary>
		public static HVCheckResult CheckServer(string ServerName,string UserName,
			string Password)
		{
			AppDomainSetup domain  = new AppDomainSetup();
			domain.ApplicationBase = Path.GetDirectoryName(typeof(ADDiscovery).Assembly.Location);
			var ad = AppDomain.CreateDomain("ConnectWorker", null, domain);
			HVCheckResult checkResult = new HVCheckResult(ServerName, string.Empty);
			ManualResetEvent ToDoneEvent = new ManualResetEvent(false); 
			var connectParam = new ConnectParameters(checkResult, 
				WMIHelper.CreateConnectionOptions(UserName, SecureStringWrapper.StringToSecureString(Password)), 
				  ADDiscovery.Port, ADDiscovery.ConnectTimeout, ToDoneEvent);
			var t = new Thread(()=>ad.DoCallBack(connectParam.TryConnect));
			t.Name = "CheckConnectTo_"+ServerName;
			t.Start();
			if(MtaWaitAllWrapper.WaitAll(ADDiscovery.WaitAllTimeout, new ManualResetEvent[]{ToDoneEvent}))
			{
				try{
					try{t.Abort();t.Join(1000);
					}
					catch(System.Threading.ThreadStateException){}						
					AppDomain.Unload(ad);
				}
				catch(Exception ex)
				{
					ExceptionPolicy.HandleException(ex);
				}
			}
			return connectParam.CheckResult;
		}

		/// <summary>
		/// Removes one trailing occurrence of the suffix, compared ordinally ignoring case: "SRV$"
		/// with "$" gives "SRV", and "SRV" comes back unchanged.
		/// </summary>
		private static string RemoveStringAtTheEnd(string inputString, string delimiterString)
		{
			string output = inputString;
			if (inputString.EndsWith(delimiterString, System.StringComparison.OrdinalIgnoreCase))
			{
				output = inputString.Substring(0, inputString.Length - delimiterString.Length);
			}
			return output;
		}

		private class ThreadParameters{
			public ConnectParameters connectParams;
			public AppDomain ad;
			public Thread t;
		}
		/// <summary>
		/// Derives from MarshalByRefObject, so the probe's AppDomain reaches this instance by
		/// reference, and the caller reads the same CheckResult that TryConnect fills.
		/// </summary>
		private class ConnectParameters:System.MarshalByRefObject
		{
			ConnectionOptions connectionOptions;
			int port;
			int timeoutMSec;
			ManualResetEvent CompletedEvent;
			/// <summary>
			/// Each flag is set as its step succeeds, so the catch block can report partial
			/// progress.
			/// </summary>
			bool bConnected = false;
			bool bHasVirtualization = false;

			public ConnectParameters(HVCheckResult checkResult, ConnectionOptions connectionOptions, int port, int timeoutMSec, ManualResetEvent CompletedEvent)
			{
				this.CheckResult = checkResult;
				this.connectionOptions = connectionOptions;
				this.port = port;
				this.timeoutMSec = timeoutMSec;
				this.CompletedEvent = CompletedEvent;
			}

			public HVCheckResult CheckResult { get; private set;}
			
			/// <summary>
			/// Any failure is swallowed. Connected and HasVirtualization reflect the steps that
			/// succeeded before a failure, and the event is always set.
			/// </summary>
			public void TryConnect()
			{
				try
				{
					// The 5-second socket check on port 135 runs first, so an unreachable host
					// fails before any WMI call is made.
					TimeOutSocket.CheckConnect(CheckResult.ComputerName, this.port, this.timeoutMSec);
					ManagementScope scope = WMIHelper.GetScope(CheckResult.ComputerName, "root\\cimv2", this.connectionOptions);
					ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
					using (ManagementObjectSearcher searcher =
						new ManagementObjectSearcher(scope, query))
					{
						using (ManagementObjectCollection queryCollection = searcher.Get())
						{
							// Only the first Win32_OperatingSystem instance is read.
							foreach (ManagementObject m in queryCollection)
							{ 
								CheckResult.OperatingSystem = m["Caption"] as string;
								break;
							}
						}
					}
					this.bConnected = true;
					// A successful connection to this namespace is enough to set
					// HasVirtualization; nothing in it is queried.
					WMIHelper.GetScope(CheckResult.ComputerName, "root\\virtualization", this.connectionOptions);
					this.bHasVirtualization = true;
					// A short name is qualified with this machine's domain when this machine is
					// domain-joined, so "HV01" becomes "HV01." followed by that domain. The domain
					// comes from the local machine, not from the probed host.
					if (CheckResult.ComputerName.Contains(".") == false)
					{
						using (ManagementObject mo = new ManagementObject("Win32_ComputerSystem.Name='" + System.Environment.MachineName + "'"))
						{
							mo.Get();
							if (mo["partOfDomain"] != null && (bool)mo["partOfDomain"] == true)
							{
								CheckResult.ComputerName = CheckResult.ComputerName + '.';
								CheckResult.ComputerName = CheckResult.ComputerName + mo["domain"];
							}
						}
					}
					CheckResult.Connected = bConnected;
					CheckResult.HasVirtualization = bHasVirtualization;
				}
				catch
				{
					CheckResult.Connected = bConnected;
					CheckResult.HasVirtualization = bHasVirtualization;
				}
				finally
				{
					// Sets the event in every outcome, so the waiting side is never left waiting
					// on a failed probe.
					CompletedEvent.Set();
				}
			}
		}
	}

	public class HVCheckResult
	{
		public HVCheckResult(string computerName, string operatingSystem)
		{
			ComputerName = computerName;
			OperatingSystem = operatingSystem;
		}

		public String ComputerName { get; internal set; }
		public String OperatingSystem { get; internal set; }
		public Boolean Connected { get; internal set; }
		public Boolean HasVirtualization { get; internal set; }

		/// <summary>
		/// Sorts by name. Null results and null names come first and are equal to each other; all
		/// other names compare ordinally ignoring case. For example, null against "a" gives -1, and
		/// "HV1" against "hv1" gives 0.
		/// </summary>
		public static int ByName(HVCheckResult r1, HVCheckResult r2)
		{
			if(r1 == null || r1.ComputerName == null)
			{
				if (r2 == null || r2.ComputerName == null)
				{
					return 0;
				}
				else
				{
					return -1;
				}
			}

			if (r2 == null || r2.ComputerName == null)
			{
				return 1;
			}

			return string.Compare(r1.ComputerName, r2.ComputerName, StringComparison.OrdinalIgnoreCase);
		}
	}
}
