using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using LorreTro.Helpers;
using LorreTro.Manager.Tools;
using static LorreTro.Manager.Tools.ProductInfo;
using log4net;
using LorreTro.Manager.Interfaces.ClusterDefinitions;

namespace LorreTro.Manager.Interfaces
{
	/// <summary>
	/// Inventory is held in static fields, so every instance returned by Load shares one set of
	/// datacenters.
	/// </summary>
	public class DCinfo
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static LicenseStatusHelper LicHelper = new LicenseStatusHelper("DCInfo", ProductInfo.GetProductName(), ProductInfo.GetProductConstants());
		
		private static List<Datacenter> _dcs;

		private static DateTime _lastDateModified;
		private static bool? _lastRemoveClusterNodes;
		private static bool _loadFailed;
		private static readonly object SyncSave = new object();
		/// <summary>
		/// Only logs the free-edition limit; the two-host limit itself is applied in Load.
		/// </summary>
		static DCinfo()
		{
			if (LicHelper.IsFreeVersion)
			{
				Log.InfoFormat("Limited free version started. No more than {0} hosts will be loaded", 2);
			}
		}


		/// <summary>
		/// Creates the data file's directory on first use so the file can be opened for writing.
		/// </summary>
		public static string FileName
		{
			get
			{
				var dirName = Path.GetDirectoryName(ProductInfo.GetDataPath());
				if (!string.IsNullOrEmpty(dirName) && (Directory.Exists(dirName)==false))
					Directory.CreateDirectory(dirName);
				
				return ProductInfo.GetDataPath();
			}
		}

		public static ScanObjects GetScanObject(string objectsPath, IHyperVManager hyper)
		{
			AggregateException ex;
			return GetScanObject(objectsPath, hyper, out ex);
		}
		/// <summary>
		/// Every exception collected while listing machines goes into ex, which is never null and
		/// may hold no inner exceptions; only an empty objectsPath throws.
		/// </summary>
		public static ScanObjects GetScanObject(string objectsPath, IHyperVManager hyper, out AggregateException ex)
		{
			var listEx = new List<Exception>();
			var dcInfo = Load();
			var result = new ScanObjects();
			
			if (String.IsNullOrEmpty(objectsPath))
			{
				throw new ArgumentException("objectsPath parameter should not be empty");
			}
			// Each comma-separated chunk is one backslash path; empty chunks are dropped, and a
			// path whose first part names no datacenter is skipped.
			var chunks = objectsPath.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
			var listVm = new List<VMInfo>();
			var listDc = new List<Datacenter>();
            var listHost = new List<Host>();
			foreach (var path in chunks)
			{
				Log.DebugFormat("path {0}", path);
				var innerPath = path.Split('\\');
				for (var i = 0; i < innerPath.Length; i++)
				{
					innerPath[i] = innerPath[i].Trim();
				}
				var dc = dcInfo.ListDatacenter().FirstOrDefault(p => String.Compare(p.Name, innerPath[0], StringComparison.OrdinalIgnoreCase) == 0);
				if (dc == null)
				{
					Log.Debug("dc not found");
					continue;
				}
				// A path of just the datacenter name, or ending in "*", takes every standalone
				// host in it; clusters are not added here.
				if ((innerPath.Length == 1) || innerPath[1] == "*")
				{
					listDc.Add(dc);
                    foreach (var host in dcInfo.ListHost(dc.Id))
                    {
                        host.Datacenter = dc;
						listHost.Add(host);
						try
						{
							listVm.AddRange(hyper.ListAllVmInfo(host,CancellationToken.None).VmInfoList);
						}
						catch (Exception exception)
						{
							listEx.Add(exception);
						}
                    }
					continue;
				}
				//dc[0]\host[1]\vm[2]
				//dc[0]\cluster[1]\node[2]\vm[3]
				var cs = dcInfo.ListCluster(dc.Id);
				foreach (var host in cs)
				{
					Log.DebugFormat("cluster {0}, nodes {1}", host.Address, host.Hosts.Count);
				}
				// The second part is first matched against cluster addresses; if no cluster
				// matches, it is tried as a host name further down.
				var cluster = cs.FirstOrDefault(p => 
					String.Compare(p.Address, innerPath[1], StringComparison.OrdinalIgnoreCase) == 0
					);
				if (cluster != null)
				{
					try
					{
						// Cluster nodes are fetched live and added to the cluster, since Load
						// clears stored nodes by default.
						var hosts = hyper.GetClusterHosts(cluster);
						foreach (var host in hosts)
						{
							host.Datacenter = dc;
							cluster.AddHost(host);
							Log.DebugFormat("node {0} {1}", host.Address, host.ObjectName);
						}
						if ((innerPath.Length == 2) || innerPath[2] == "*")
						{
							//server
							listHost.AddRange(cluster.Hosts.Where(a => !listHost.Contains(a)));
                            foreach (var host in cluster.Hosts)
						    {
							    try
							    {
								    var listVmInfo = hyper.ListAllVmInfo(host, CancellationToken.None).VmInfoList;
								    // Where is deferred, so this filter is evaluated as AddRange
								    // enumerates, against listVm as it stands then.
								    var intersectedList = listVmInfo.Where(a => !listVm.Contains(a));
                                    listVm.AddRange(intersectedList);
							    }
							    catch (Exception exception)
							    {
									listEx.Add(exception);
							    }
						    }
							continue;
						}
						var host2 = cluster.Hosts.FirstOrDefault(p => String.Compare(p.ObjectName, innerPath[2], StringComparison.OrdinalIgnoreCase) == 0);
						if (host2 != null)
						{
							var listVmInfo = hyper.ListAllVmInfo(host2, CancellationToken.None).VmInfoList;
						    // This filter is deferred and is evaluated again each time it is
						    // enumerated below.
						    var intersectedList = listVmInfo.Where(a => !listVm.Contains(a));
						    foreach (var vmInfo in intersectedList)
						    {
						        Log.DebugFormat("vm {0}, {1}", vmInfo.VmName, vmInfo.VmId);
						    }
                            if ((innerPath.Length == 3) || innerPath[3] == "*")
                            {
                                //server[2]\vm
                                if (!listHost.Contains(host2))
                                    listHost.Add(host2);
                                foreach (var vmInfo in intersectedList)
                                {
                                    vmInfo.Host = host2;
                                    listVm.Add(vmInfo);
                                }
								continue;
                            }
                            // A machine is named as "Name[Id]", e.g. "web01[guid]", compared
                            // without regard to case.
                            var vmInfo2 = intersectedList.FirstOrDefault(p => String.Compare(string.Format("{0}[{1}]", p.VmName, p.VmId), innerPath[3], StringComparison.OrdinalIgnoreCase) == 0);
						    if (vmInfo2 != null)
						    {
						        if (!listVm.Contains(vmInfo2))
						        {
						            vmInfo2.Host = host2;
						            listVm.Add(vmInfo2);
						        }
						    }
						    else
						    {
								// If the machine is not on the named node, every node of the
								// cluster is searched, and the first match wins.
								foreach (var hclusterHost in cluster.Hosts)
								{
									try
									{
										listVmInfo = hyper.ListAllVmInfo(hclusterHost, CancellationToken.None).VmInfoList;
                                        intersectedList = listVmInfo.Where(a => !listVm.Contains(a));
									}
									catch (Exception exception)
									{
										listEx.Add(exception);
										continue;	
									}
									
									var vmFound = intersectedList.FirstOrDefault(p => String.Compare(string.Format("{0}[{1}]", p.VmName, p.VmId), innerPath[3], StringComparison.OrdinalIgnoreCase) == 0);
									if (vmFound != null)
									{
										if (!listVm.Contains(vmFound))
										{
											vmFound.Host = hclusterHost;
											listVm.Add(vmFound);
										}
										break;
									}
								}
						    }
						}
					}
					catch (Exception vmException)
					{
						listEx.Add(vmException);
						// Only moves on to the next chunk after a cluster failure, so the host
						// lookup below is skipped.
						continue;
					}
					
				}
				//dc[0]\server[1]\vm[2]
				// 3 level nav
				var host3 = dcInfo.ListHost(dc.Id).FirstOrDefault(p => String.Compare(p.ObjectName, innerPath[1], StringComparison.OrdinalIgnoreCase) == 0);
				if (host3 != null)
				{
					host3.Datacenter = dc;
					try
					{
						var vmList = hyper.ListAllVmInfoAsync(host3).GetResult().VmInfoList;
						listHost.Add(host3);
						if ((innerPath.Length == 2) || innerPath[2] == "*")
						{
							listVm.AddRange(vmList);
                            continue;
						}
						var vmInfo = vmList.FirstOrDefault(p => String.Compare(string.Format("{0}[{1}]", p.VmName, p.VmId), innerPath[2], StringComparison.OrdinalIgnoreCase) == 0);
						if (vmInfo != null)
							listVm.Add(vmInfo);
					}
					catch (Exception vmException)
					{
						listEx.Add(vmException);
						continue;
					}
				}
			}
			result.VmList = listVm;
			// Hosts and datacenters of selected machines are added, so the lists cover every
			// parent of a selected machine.
			result.HostList = listHost.Concat(listVm.Select(p => p.Host)).Distinct().ToList();
			result.DCList = listDc.Concat(result.HostList.Select(p => p.Datacenter)).Distinct().ToList();
		    ex = new AggregateException(listEx);
			Log.DebugFormat("DCs {0}, Hosts {1}, VMs {2}",result.DCList.Count, result.HostList.Count, result.VmList.Count);
			return result;

			

		}

		/// <summary>
		/// The file is read again only when its last write time or removeClusterNodes changes; otherwise the cached list
		/// is reused.
		/// </summary>
		public static DCinfo Load(bool removeClusterNodes = true)
		{
			var file = new FileInfo(FileName);
			if (_lastDateModified != file.LastWriteTime || _lastRemoveClusterNodes != removeClusterNodes)
			{
				_dcs = LoadRaw(removeClusterNodes);
				_lastRemoveClusterNodes = removeClusterNodes;
				// The free edition drops all clusters and keeps only the first two hosts in file
				// order, counted across every datacenter.
				if (LicHelper.IsFreeVersion)
				{
					int count = 0;
					foreach (var dc in _dcs.ToArray())
					{
						dc.Clusters.Clear();
						var listHost = new List<Host>();
						foreach (var host in dc.Hosts.ToArray())
						{
							host.Datacenter = dc;
							if (LicHelper.IsFreeVersion)
							{
								if (++count <= 2)
								{
									listHost.Add(host);
								}
							}
						}
						if (LicHelper.IsFreeVersion)
						{
							dc.Hosts.Clear();
							foreach (var host in listHost)
							{
								dc.Hosts.Add(host);
							}
						}
					}
				}
			}
			// The returned instance holds no state of its own; it gives access to the shared
			// static list.
			return new DCinfo();
		}

        public int GetTotalHostCount()
        {
            // Union removes a host listed both standalone and as a cluster node, as Host equality
            // defines it.
            return _dcs.SelectMany(dc => dc.Hosts.Union(dc.Clusters.SelectMany(c => c.Hosts))).Count();
        }

		/// <summary>
		/// Keeps the stored cluster nodes instead of clearing them.
		/// </summary>
		public static DCinfo LoadAll()
		{
			return Load(false);
		}

		public static void Save()
		{
			SaveRaw();
		}

		public ICollection<Datacenter> ListDatacenter()
		{
            return _dcs;
		}

		/// <summary>
		/// Returns null, not an empty collection, when no datacenter has the id.
		/// </summary>
		public ICollection<Cluster> ListCluster(Guid dcId)
		{
			var dc = _dcs.FirstOrDefault(p => p.Id == dcId);
			if (dc == null)
				return null;
			return dc.Clusters;
		}

		public ICollection<Host> ListHost(Guid dcId)
		{
			var dc = _dcs.FirstOrDefault(p => p.Id == dcId);
			if (dc == null)
				return null;
			return dc.Hosts;
		}

		/// <summary>
		/// Standalone hosts are searched before cluster nodes; parent links are set on the returned
		/// host.
		/// </summary>
		public Host GetHost(Guid? hostId)
		{
			if (!hostId.HasValue)
			{
				throw new ArgumentNullException("hostId");
				
			}
			if (hostId == Guid.Empty)
				throw new ArgumentOutOfRangeException("hostId");
			foreach (var dc in _dcs)
			{
			    
				foreach (var host in dc.Hosts.Where(host => host.Id == hostId))
				{
					host.Datacenter = dc;
					return host;
				}
				foreach (var cluster in dc.Clusters)
				{
					foreach (var host in cluster.Hosts.Where(host => host.Id == hostId))
					{
						cluster.Datacenter = dc;
						host.Datacenter = dc;
						host.Cluster = cluster;
						return host;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Returns false without saving when the host's datacenter does not exist.
		/// </summary>
		public bool AddHost(Host host)
		{
			var dc = _dcs.FirstOrDefault(p => p.Id == host.DatacenterId);
			if (dc != null)
			{
				dc.AddHost(host);
				SaveRaw();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Throws in the free edition before the datacenter is even looked up.
		/// </summary>
		public bool AddCluster(Cluster cluster)
		{
			if (LicHelper.IsFreeVersion)
			{
				throw new InvalidOperationException("Add Cluster is not allowed in free version");
			}
			var dc = _dcs.FirstOrDefault(p => p.Id == cluster.DatacenterId);
			if (dc != null)
			{
				dc.AddCluster(cluster);
				SaveRaw();
				return true;
			}
			return false;
		}

		public bool AddDatacenter(Datacenter dc)
		{
			_dcs.Add(dc);
			SaveRaw();
			return true;
		}
		/// <summary>
		/// Only standalone hosts are found here; address, name and credentials are copied, other
		/// fields are left as they are.
		/// </summary>
		public bool UpdateHost(Host host)
		{
			var dc = _dcs.FirstOrDefault(p => p.Id == host.DatacenterId);
			if (dc != null)
			{
				var host2 = dc.Hosts.FirstOrDefault(p => p.Id == host.Id);
				if (host2 != null)
				{
					host2.Address = host.Address;
					host2.ObjectName = host.ObjectName;
					host2.Login = host.Login;
					host2.Password = host.Password;
					SaveRaw();
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Cluster nodes are not in dc.Hosts, so UpdateHost on them finds nothing unless the same
		/// host is also listed standalone.
		/// </summary>
		public bool UpdateCluster(Cluster cluster)
		{
			var dc = _dcs.FirstOrDefault(p => p.Id == cluster.DatacenterId);
			if (dc != null)
			{
				var cluster2 = dc.Clusters.FirstOrDefault(p => p.Id == cluster.Id);
				if (cluster2 != null)
				{
					cluster2.Address = cluster.Address;
					cluster2.Login = cluster.Login;
					cluster2.Password = cluster.Password;
					foreach (var host in cluster2.Hosts)
					{
						UpdateHost(host);
					}
					SaveRaw();
					return true;
				}
			}
			return false;
		}
		public bool UpdateDatacenter(Datacenter datacenter)
		{
			var dc = _dcs.FirstOrDefault(p => p.Id == datacenter.Id);
			if (dc != null)
			{
				dc.Name = datacenter.Name;
				dc.Login = datacenter.Login;
				dc.Password = datacenter.Password;
				
				SaveRaw();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns right after removing, so the modified collection is not enumerated again.
		/// </summary>
		public bool DeleteHost(Guid id)
		{
			foreach (var dc in _dcs)
			{
				foreach (var host in dc.Hosts.Where(host => host.Id == id))
				{
					dc.Hosts.Remove(host);
					SaveRaw();
					return true;
				}
			}
			return false;
		}

		public bool DeleteCluster(Guid id)
		{
			foreach (var dc in _dcs)
			{
				foreach (var cluster in dc.Clusters.Where(cluster => cluster.Id == id))
				{
					dc.Clusters.Remove(cluster);
					SaveRaw();
					return true;
				}
			}
			return false	;
		}

		public bool DeleteDatacenter(Guid id)
		{
			var dc = _dcs.FirstOrDefault(p => p.Id == id);
			if (dc != null)
			{
				_dcs.Remove(dc);
				SaveRaw();
				return true;
			}
			return false;
		}
		/// <summary>
		/// A missing file gives an empty list; a file that cannot be deserialized is logged, and
		/// the empty list is returned.
		/// </summary>
		private static List<Datacenter> LoadRaw(bool removeClusterNodes)
		{
			var result = new List<Datacenter>();
			_loadFailed = false;
			try
			{
				using (var fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					var bf = new BinaryFormatter();
					try
					{
						result = (List<Datacenter>) bf.Deserialize(fs);
						foreach (var dc in result)
						{
							foreach (var cluster in dc.Clusters)
							{
								// Parent links are set after reading, since deserialization alone
								// may not restore them.
								cluster.Datacenter = dc;
							}
							foreach (var host in dc.Hosts)
							{
								host.Datacenter = dc;
							}
						}
						if (removeClusterNodes)
						{
							foreach (var cluster in result.SelectMany(dc => dc.Clusters))
							{
								cluster.Hosts.Clear();
							}
						}
					}
					catch (Exception ex)
					{
						Log.Warn("Failed to deserialize. Reason: " + ex.Message);
						_loadFailed = true;
					}

				}
				{
					// The timestamp is recorded even when deserialization fails, so a bad file is
					// not read again until it changes.
					var file = new FileInfo(FileName);
					_lastDateModified = file.LastWriteTime;
				}
			}
			catch (FileNotFoundException)
			{
				//nothing
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}

			return result;
		}
		/// <summary>
		/// The list is serialized in memory first, so a failed serialization leaves the file as it
		/// was and reaches the caller.
		/// </summary>
		private static void SaveRaw()
		{
			lock (SyncSave)
			{
				if (_loadFailed)
				{
					Log.Warn("Data file could not be read; it is not overwritten.");
					return;
				}
				using (var ms = new MemoryStream())
				{
					var bf = new BinaryFormatter();
					try
					{
						bf.Serialize(ms, _dcs);
					}
					catch (Exception ex)
					{
						Log.Warn("Failed to serialize. Reason: " + ex.Message);
						throw;
					}
					using (var fs = new FileStream(FileName, FileMode.Create, FileAccess.Write,
				        FileShare.None))
						ms.WriteTo(fs);
                } 
			}
		}
	}
}
