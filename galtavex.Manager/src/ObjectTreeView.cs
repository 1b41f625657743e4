/*
 * Shows datacenters, their clusters and hosts, and the VMs under each host as a tree, loading the
 * lower levels only when a node is expanded. RefreshObjects rebuilds the datacenter, cluster and
 * host levels from Info, restores the previous selection by Id, and gives cluster and host nodes a
 * placeholder child so they can be expanded. On expand, BeforeExpand resets the placeholder and
 * snapshots the checked nodes, and AfterExpand cancels the previous expand and fetches hosts or
 * VMs in the background, rebuilding the children on the UI scheduler. Selection changes refresh
 * cached selection fields, which the background VM list query reads instead of touching the tree.
 * Icon setters marshal to the UI thread and do nothing once the handle is gone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using LorreTro.Clustering.Enums;
using LorreTro.Helpers;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Properties;
using LorreTro.Manager.Tools;
using static LorreTro.Manager.Tools.ProductInfo;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.WMI;
using log4net;

namespace LorreTro.Manager
{
	public class ObjectTreeView : StateTreeView, IManagerObjectView
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>Task factory bound to the UI synchronization context</summary>
		private readonly TaskFactory _uiFactory;

		/// <summary>This image key is assigned to nodes whose data loading<br/>failed, for example because of connection problem</summary>
		private static readonly string ErrorImageKey = Images.IconImage.Alert.ToString();

		/// <summary>
		/// Image key for the placeholder child shown while a host's VMs or a cluster's hosts are
		/// being fetched.
		/// </summary>
		private static readonly string LoadingImageKey = Images.IconImage.Wait.ToString();
		/// <summary>
		/// Placeholder texts added by InitNodeWithText; the expand handlers replace the placeholder
		/// with real children or an error node.
		/// </summary>
		private const string TextLoadingVms = "loading VMs ...";
		private const string TextLoadingNodes = "loading nodes ...";

		/// <summary>The last operation will cancel the previous if it has not been completed</summary>
		private CancellationTokenSource _ctsNodeChanged = new CancellationTokenSource();

		/// <summary>
		/// Passed to the VM list query. UpdateVmList and OnCancel cancel it, and the query loop
		/// then puts a fresh source here before retrying.
		/// </summary>
		private CancellationTokenSource _ctsBuildVmList = new CancellationTokenSource();

		/// <summary>User exception of LicenseHelper</summary>
		public Exception LoadException;

		/// <summary>Task of getting selected objects</summary>
		private Task<IReadOnlyList<VMInfo>> _taskVmInfoList;

		/// <summary>Synchronization object for <see cref="_taskVmInfoList"/></summary>
		private readonly object _syncTaskVmInfoList = new object();

		//Caching properties for value from external threads 
		private VMInfo _selectedVmInfo;
		/// <summary>
		/// All four are written together by UpdateSelectedHosts, and each one is null unless the
		/// selected node's tag is of its type.
		/// </summary>
		private Host _selectedHost;
		private Cluster _selectedCluster;
		private Datacenter _selectedDatacenter;

		public ObjectTreeView()
		{
			// Must run on the UI thread: the scheduler captures the current synchronization
			// context, and every _uiFactory continuation later runs there.
			var currentFactory = TaskScheduler.FromCurrentSynchronizationContext();
			_uiFactory = new TaskFactory(currentFactory);
			AfterSelect += TreeViewAfterSelect;
			BeforeExpand += TreeViewBeforeExpand;
			AfterExpand += TreeViewAfterExpand;

			// The shared image list is what makes the string image keys used throughout this
			// class, such as the alert and wait keys, resolve to icons.
			ImageList = Images.GetSharedImages();
		}

		private IHyperVManager _hyperVManager;
		/// <summary>
		/// Used without null checks by RefreshObjects, the expand handlers and the VM list query,
		/// so it must be set before any of them runs.
		/// </summary>
		public IHyperVManager HyperVManager
		{
			private get { return _hyperVManager; }
			set { _hyperVManager = value; }
		}

		private IDCInfo _info;
		/// <summary>
		/// Supplies the datacenter list for RefreshObjects.
		/// </summary>
		public IDCInfo Info
		{
			get { return _info; }
			set { _info = value; }
		}

		private LicenseStatusHelper _licenseHelper;
		/// <summary>
		/// Passed to DCInfoHelper.LicenseLimiting, which filters the datacenters and reports a
		/// problem through LoadException.
		/// </summary>
		public LicenseStatusHelper LicenseHelper
		{
			get { return _licenseHelper; }
			set { _licenseHelper = value; }
		}

		private MainForm _mainForm;
		/// <summary>
		/// When unset, ProcessActionAsync returns a task that only yields a new empty object.
		/// </summary>
		internal MainForm MainForm
		{
			private get { return _mainForm; }
			set { _mainForm = value; }
		}

		/// <summary>An object is currently selected</summary>
		public object SelectedObject
		{
			get
			{
				// Off the UI thread the getter calls itself through Invoke so that SelectedNode is
				// read on the UI thread; if the handle is missing or disposed it reads
				// SelectedNode directly instead.
				return InvokeRequired && InvokePossible
					? Invoke(new Func<object>(() => SelectedObject))
					: SelectedNode != null ? SelectedNode.Tag : null;
			}
		}

		public T GetSelected<T>() where T : class { return GetSelected<T>(this); }

		/// <summary>
		/// Returns one shared task per selection: the first call after a reset starts the query and
		/// later calls get the same task until ResetSelectedVmInfoList or UpdateVmList drops it.
		/// </summary>
		public Task<IReadOnlyList<VMInfo>> GetSelectedVmInfoListAsync()
		{
			lock (_syncTaskVmInfoList)
				return _taskVmInfoList ?? (_taskVmInfoList = Task.Run(async () =>
				{
					// Captured once, so when a later expand cancels and replaces _ctsNodeChanged
					// this loop still sees the old token as cancelled.
					var nodeChangedToken = _ctsNodeChanged.Token;
					while (true)
					{
						try
						{
							// Reads the cached selection fields, not the tree, because this runs
							// on a thread-pool thread.
							IReadOnlyList<VMInfo> list = await HyperVManager.GetAllVmListAsync(_selectedDatacenter, _selectedCluster, _selectedHost, _selectedVmInfo, _ctsBuildVmList.Token);
							// Checked again after the await so that a cancel arriving after the
							// query returned forces a rerun rather than returning a list that is
							// already stale.
							_ctsBuildVmList.Token.ThrowIfCancellationRequested();
							return list;
						}
						catch (OperationCanceledException)
						{
							//this happens when CancellationToken _ctsBuildVmList was cancellated by previous task
							// but new CancellationToken was not yet assigned
							if (nodeChangedToken.IsCancellationRequested)
							{
								// Cleared before rethrowing so the next caller starts a new query
								// instead of receiving this cancelled task.
								lock (_syncTaskVmInfoList) _taskVmInfoList = null;
								nodeChangedToken.ThrowIfCancellationRequested();
							}

							// restart just for current action
							_ctsBuildVmList = new CancellationTokenSource();
						}
					}
				}));
		}

		public Task<object> ProcessActionAsync(string pluginName, string actionName, object context = null)
		{
			return MainForm != null
				? MainForm.ProcessActionAsync(pluginName, actionName, context)
				: Task.Run(() => new object());
		}

		/// <summary>
		/// Off the UI thread with no usable handle this returns null rather than calling into the
		/// control. A tag of another type also gives null: a Host tag asked for as Cluster yields
		/// null.
		/// </summary>
		public static T GetSelected<T>(IObjectView view) where T : class
		{
			return !view.InvokeRequired
				? view.SelectedObject as T
				: (view.InvokePossible ? view.SelectedObject as T : default(T));
		}

		/// <summary>
		/// Current selected hosts
		/// </summary>
		public Host[] SelectedHosts { get { return _selectedHosts.ToArray(); } }

		/// <summary>
		/// Filled by UpdateSelectedHosts; SelectedHosts hands out a copy, so callers never hold
		/// this list.
		/// </summary>
		private readonly List<Host> _selectedHosts = new List<Host>();

		public void UpdateSelectedHosts()
		{
			// Runs on the UI thread so the tree selection can be read directly; the cached
			// fields it sets are what the background VM list query reads.
			Action update = () =>
			{
				// Collects the hosts the selection covers: a VM gives its host, a host gives
				// itself, a cluster gives its hosts, and a datacenter gives its own hosts plus
				// every cluster's hosts, with duplicates kept. A datacenter with 2 direct hosts
				// and one 3-host cluster yields 5 entries.
				_selectedHosts.Clear();

				_selectedVmInfo = GetSelected<VMInfo>();
				if (null != _selectedVmInfo) _selectedHosts.Add(_selectedVmInfo.Host);

				_selectedHost = GetSelected<Host>();
				if (null != _selectedHost) _selectedHosts.Add(_selectedHost);

				_selectedCluster = GetSelected<Cluster>();
				if (null != _selectedCluster) _selectedHosts.AddRange(_selectedCluster.Hosts);

				_selectedDatacenter = GetSelected<Datacenter>();
				if (null != _selectedDatacenter)
				{
					// Copied into a new list so that adding the cluster hosts leaves the
					// datacenter's own Hosts collection untouched.
					var set = _selectedDatacenter.Hosts.ToList();
					set.AddRange(_selectedDatacenter.Clusters.SelectMany(c => c.Hosts).ToArray());
					_selectedHosts.AddRange(set);
				}
			};
			// Off the UI thread the update is queued and not awaited, so the caller continues
			// before the cache changes.
			if (InvokeRequired) _uiFactory.StartNew(update);
			else update();
		}

		internal void ResetSelectedVmInfoList()
		{
			// Off the UI thread the host cache is refreshed asynchronously on the UI scheduler, so it
			// may still hold the previous selection when a new VM list task starts right after.
			UpdateSelectedHosts();
			// Dropping the cached task makes the next GetSelectedVmInfoListAsync query for the new
			// selection; a task still running is not cancelled here.
			lock (_syncTaskVmInfoList)
			{
				_taskVmInfoList = null;
			}
		}

		/// <summary>
		/// A running query is cancelled so that its loop restarts and the shared task still ends
		/// with fresh data; a finished task is dropped so the next request queries again.
		/// </summary>
		public void UpdateVmList(VmListChangedEventArgs e)
		{
			lock (_syncTaskVmInfoList)
			{
				if (_taskVmInfoList != null && !_taskVmInfoList.IsCompleted)
					_ctsBuildVmList.Cancel();
				else
					_taskVmInfoList = null;
			}
		}

		/// <summary>
		/// When set, host nodes get no placeholder and expanding a host loads no VMs;
		/// DoNotExpandClusters does the same for clusters and their hosts.
		/// </summary>
		public bool DoNotExpandVMs { get; set; }
		public bool DoNotExpandClusters { get; set; }

		/// <summary>Load datacenters and hosts data</summary>
		public void RefreshObjects(bool reconnectHosts = true)
		{
			try
			{
				BeginUpdate();
				try
				{
					// Remembers which node to reselect after the rebuild. For a selected VM the
					// parent node's Id is used, because VM nodes are not recreated here.
					Guid oldId = Guid.Empty;
					if (SelectedNode != null)
					{
						// Dynamic binding: the tag must expose an Id that converts to Guid, or a
						// runtime binder exception reaches the outer catch.
						dynamic old = SelectedNode.Tag is VMInfo
							? SelectedNode.Parent.Tag
							: SelectedNode.Tag;
						if (null != old)
						{
							oldId = old.Id;
						}
					}

					Nodes.Clear();
					var datacenters = DCInfoHelper.LicenseLimiting(Info.ListDatacenter(), LicenseHelper, out LoadException);

					foreach (var dc in datacenters.OrderBy(p => p.Name)) // get datacenters from plugin
					{
						// every DC is connected that part where all are connected
						// but OFFLINE/STARTING/STOPPING are unlights

						var dcIcon = (dc.Hosts.Union(dc.Clusters.SelectMany(c => c.Hosts)).Any(h => h.IsUp())
							? Images.IconImage.DatacenterConnected
							: Images.IconImage.DatacenterOffline).ToString();

						var dcNode = new TreeNode(dc.Name)
						{
							Tag = dc,
							ImageKey = dcIcon,
							SelectedImageKey = dcIcon
						};
						Nodes.Add(dcNode);
						if (dc.Id == oldId) SelectedNode = dcNode;

						foreach (var c in dc.Clusters.OrderBy(p => p.Address))
						{
							// connect clusters to get correct state
							if (!c.IsAvailable()) HyperVManager.GetClusterHostsAsync(c);

							var clusterIcon = (c.Hosts.Any(h => h.IsUp())
								? Images.IconImage.NodeConnected
								: Images.IconImage.NodeOffline).ToString();

							var node = new TreeNode(c.Address)
							{
								Tag = c,
								ImageKey = clusterIcon,
								SelectedImageKey = clusterIcon
							};
							dcNode.Nodes.Add(node);
							if (c.Id == oldId) SelectedNode = node;

							// The placeholder child makes the expand arrow appear before any
							// children are loaded.
							InitNodeWithText(node);
						}
						foreach (var h in dc.Hosts.OrderBy(p => p.Address))
						{
							var nodeHost = new TreeNode(h.ToString())
							{
								Tag = h,
								ImageKey = h.GetStateImageKey().ToString(),
								SelectedImageKey = h.GetStateImageKey().ToString()
							};
							dcNode.Nodes.Add(nodeHost);
							if (h.Id == oldId) SelectedNode = nodeHost;

							InitNodeWithText(nodeHost);

							// use lambda to solve multithreading issues
							var h1 = h;

							// asynchronously without waiting to reconnect to clusters and hosts
							// in UI only connected to datacenters
							if (reconnectHosts) h1.Refresh();

							// Fetches the host's cached WMI scope in the background; the
							// continuation runs on the UI scheduler and updates the host icon only
							// when the fetch did not fault and the control still has a live
							// handle. Any exception is swallowed here.
							Task.Run(async () =>
							{
								try
								{
									await h1.GetScopeAsync(WmiConnectionType.Cached, TimeSpan.Zero).ContinueWith(r =>
									{
										if (r.Exception == null && InvokePossible && IsHandleCreated)
											SetHostImage(nodeHost, h1.State);
									}, _uiFactory.Scheduler).ConfigureAwait(false);
								}
								catch
								{
								}
							});
						}

						// Queued on the UI scheduler, so the datacenter expands only after this
						// method and EndUpdate have finished.
						_uiFactory.StartNew(dcNode.Expand);
					}

					// With no earlier selection or no matching Id, the first datacenter becomes
					// selected.
					if (SelectedNode == null && Nodes.Count > 0) SelectedNode = Nodes[0];
				}
				finally
				{
					EndUpdate();
					if (CheckBoxes)
						Refresh();
				}
			}
			catch (Exception e)
			{
				// A failure part-way leaves the nodes built so far in the tree; the error is
				// logged and shown to the user.
				Log.Error(e);
				MessageBox.Show(ErrorHelper.GetErrorMessage(e, "Error:"),
					Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void InitNodeWithText(TreeNode node)
		{
			// Queued even when already on the UI thread, so the placeholder appears after the
			// current call returns. Nodes of other types, or with the matching DoNotExpand flag
			// set, end with no children at all.
			_uiFactory.StartNew(() =>
			{
				node.Nodes.Clear();
				if (IsHostNode(node) && !DoNotExpandVMs)
				{
					var temp = node.Nodes.Add(TextLoadingVms);
					temp.SelectedImageKey = temp.ImageKey = LoadingImageKey;
				}
				else if (IsClusterNode(node) && !DoNotExpandClusters)
				{
					var temp = node.Nodes.Add(TextLoadingNodes);
					temp.SelectedImageKey = temp.ImageKey = LoadingImageKey;
				}
			});
		}

		private void TreeViewAfterSelect(object sender, TreeViewEventArgs e)
		{
			ResetSelectedVmInfoList();
		}

		private void TreeViewBeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			if (DisableDynamicLoadOnExpand) return;

			// Checked nodes are snapshotted before the children are replaced, so the expand
			// handlers can restore their check marks on the rebuilt nodes.
			_checkedBeforeExpand = GetAllChecked();

			var node = e.Node;

			var selectedHost = node.Tag as Host;
			var selectedCluster = node.Tag as Cluster;
			// Host and cluster nodes are both reset to a single placeholder before they open.
			if (null != selectedHost)
				InitNodeWithText(node);
			else if (null != selectedCluster)
				InitNodeWithText(node);
		}

		public bool DisableDynamicLoadOnExpand { get; set; }

		/// <summary>
		/// async void, so every exception must be caught here. Cancelling the previous source fires
		/// OnCancel, which stops a VM list build, and makes a running VM list task started under
		/// that token give up.
		/// </summary>
		private async void TreeViewAfterExpand(object sender, TreeViewEventArgs e)
		{
			// this will be ran on UI
			_ctsNodeChanged.Cancel();
			_ctsNodeChanged = new CancellationTokenSource();
			// The new token gets the same hook, so the next expand cancels whatever this one
			// leaves running.
			_ctsNodeChanged.Token.Register(OnCancel);

			var ct = _ctsNodeChanged.Token;
			try
			{
				if (!DisableDynamicLoadOnExpand)
				{
					if (!DoNotExpandClusters)
					{
						ct.ThrowIfCancellationRequested();
						if (IsClusterNode(e.Node))
							await ExpandNodesAsync(e.Node).ConfigureAwait(false);
					}
					if (!DoNotExpandVMs)
					{
						ct.ThrowIfCancellationRequested();
						if (IsHostNode(e.Node))
							await ExpandVMs(e.Node).ConfigureAwait(false);
					}
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				// InvalidOperationException is logged as a warning with details, and anything else
				// as an error.
				if (ex is InvalidOperationException)
					Log.Warn(ErrorHelper.GetDetailedErrorMessage(ex));
				else
					Log.Error(ex);
			}
		}

		/// <summary>SelectedCancellation action</summary>
		private void OnCancel()
		{
			_ctsBuildVmList.Cancel();
		}

		/// <summary>
		/// Fetches the host's VMs in the background and rebuilds the children on the UI scheduler.
		/// The first error found wins: the host's license exception, then a fault of the task, then
		/// the error the result reports; any error discards the VM list.
		/// </summary>
		private Task ExpandVMs(TreeNode hostNode)
		{
			var host = (Host)hostNode.Tag;
			return Task.Run(async () => await HyperVManager.ListAllVmInfoAsync(host))
				.ContinueWith(task =>
				{
					if (task.IsCanceled)
					{
						ExpandVmNodes(hostNode, null, new OperationCanceledException());
					}
					else
					{
						var ex = host.LicenseException
							?? (task.IsFaulted
								? task.Exception.GetFirstNonAggregateInnerException()
								: task.Result.Error);
						ExpandVmNodes(hostNode,
							ex != null ? null : task.Result.VmInfoList, ex);
					}
				}, _uiFactory.Scheduler);
		}

		private void SetDcNode(TreeNode dcNode, bool active)
		{
			if (InvokeRequired)
			{
				// Re-posted to the UI thread without waiting; once the handle is gone the update
				// is skipped.
				BeginInvoke(new Action<TreeNode, bool>(SetDcNode), dcNode, active);
			}
			else
			{
				if (!IsHandleCreated) return;

				dcNode.ImageKey = dcNode.SelectedImageKey = (active
					? Images.IconImage.DatacenterConnected
					: Images.IconImage.DatacenterOffline).ToString();
			}
		}

		/// <summary>
		/// Stores the new host state, then recomputes the icons upward. A host sits either under a
		/// cluster node below a datacenter node, or directly under a datacenter node. With no
		/// parent node it returns after storing the state and changes no icon.
		/// </summary>
		internal void SetHostImage(TreeNode hostNode, NodeState hostState)
		{
			var host = hostNode.Tag as Host;
			if (null == host) return;

			host.State = hostState;

			var img = host.GetStateImageKey();

			var dc = host.Datacenter;
			// Holds every cluster host whatever its state; only the Any below filters by IsUp.
			var onlineClusterHosts = dc == null || dc.Clusters == null
				? new Host[0]
				: dc.Clusters.SelectMany(c => c.Hosts).ToArray();

			//Image cluster and DC image
			var anyConnectedHostsInDc = onlineClusterHosts.Union(dc != null && dc.Hosts != null
					? dc.Hosts.ToArray()
					: new Host[0])
				.Any(h => null != h && h.IsUp());

			var clusterNode = hostNode.Parent;
			if (null == clusterNode) return;

			var cluster = clusterNode.Tag as Cluster;
			// For a host under a cluster, clusterParentNode ends as the cluster node and
			// clusterNode moves up to the datacenter node. For a host directly under a datacenter,
			// clusterParentNode becomes null and clusterNode is already the datacenter node.
			var clusterParentNode = clusterNode;

			var anyConnectedHostsInCluster = false;
			if (null != cluster)
			{
				anyConnectedHostsInCluster = cluster.Hosts.Any(h => null != h && h.IsUp());
				clusterNode = clusterNode.Parent;
			}
			else
			{
				clusterParentNode = null;
			}
			var dcNode = clusterNode;

			// set cluster node image
			if (null != clusterParentNode) 
				SetClusterImage(clusterParentNode, anyConnectedHostsInCluster);

			// set datacenter node image
			if (null != dc)
				SetDcNode(dcNode, anyConnectedHostsInDc);

			// set host node image
			SetHostImage(hostNode, img.ToString());
		}

		private void SetHostImage(TreeNode hostNode, string imageKey)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<TreeNode, string>(SetHostImage), hostNode, imageKey);
			}
			else
			{
				if (!IsHandleCreated) return;

				var host = hostNode.Tag as Host;
				if (null == host) return;

				hostNode.Text = host.ToString();
				// The text is refreshed from the host together with the icon, so a state change
				// also shows in the label.
				hostNode.ImageKey = hostNode.SelectedImageKey = imageKey;
			}
		}

		internal void SetVmImage(TreeNode vmNode, VMInfo vmInfo)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<TreeNode, VMInfo>(SetVmImage), vmNode, vmInfo);
			}
			else
			{
				if (!IsHandleCreated) return;

				string key = vmInfo.ImageKey;
				// The key is assigned only when it differs, which avoids redrawing a node whose
				// icon did not change.
				if (vmNode.ImageKey != key)
					vmNode.ImageKey = vmNode.SelectedImageKey = key;
			}
		}

		internal void ExpandVmNodes(TreeNode hostNode, IReadOnlyList<VMInfo> vms, Exception error = null)
		{
			// Runs on the UI thread. A cancelled load collapses the host and keeps its
			// placeholder; an error replaces the children with one error node; otherwise the VMs
			// are rebuilt sorted by name. Early returns still reach EndUpdate but skip
			// CheckSelected.
			using (var tm = new TimeMeter($"ExpandVmNodes for '{hostNode.Tag}'"))
			{
				BeginUpdate();
				try
				{
					if (!IsHandleCreated) return;

					var host = (Host) hostNode.Tag;
					hostNode.Text = host.ToString();

					if (error != null)
					{
						if (error is OperationCanceledException)
						{
							hostNode.Collapse();
							return;
						}

						if (!(error is InvalidOperationException))
							Log.Error(error);

						hostNode.Nodes.Clear();
						TreeNode node = hostNode.Nodes.Add(ErrorHelper.GetErrorMessage(error, "Error:"));
						node.ImageKey = node.SelectedImageKey = ErrorImageKey;
						return;
					}

					if (null != vms)
					{
						using (new TimeMeter($"Update tree nodes for {vms.Count} VM(s)"))
						{
							// Keyed on the node tag, so a VM is found by its own Equals on VMInfo;
							// a new VM node is checked when the host node carries state image 1 or
							// when the node snapshotted for an equal VM was checked.
							var oldNodes = _checkedBeforeExpand?.Where(p => p.Tag != null).ToDictionary(p => p.Tag, p => p)
										   ?? new Dictionary<object, TreeNode>();

							hostNode.Nodes.Clear();

							var h1 = vms.ToList();
							h1.Sort(VMInfo.VmSortComparerByName);

							var checkFlag = hostNode.StateImageIndex == 1;
							foreach (var vm in h1)
							{
								var vmInfo = vm;
								TreeNode oldNode;
								oldNodes.TryGetValue(vm, out oldNode);

								var newNode = new TreeNode(vm.VmName)
								{
									Tag = vmInfo,
									Checked = checkFlag || (oldNode != null && oldNode.Checked)
								};
								SetVmImage(newNode, vmInfo);
								hostNode.Nodes.Add(newNode);
							}

						}
					}
				}
				finally
				{
					EndUpdate();
					if (CheckBoxes)
						Refresh();
				}

				// Reapplies the ids from SetSelected to the newly built VM nodes.
				CheckSelected();
			}
		}

		private static bool IsClusterNode(TreeNode node)
		{
			return node.Tag is Cluster;
		}

		private static bool IsHostNode(TreeNode node)
		{
			return node.Tag is Host;
		}

		private Task ExpandNodesAsync(TreeNode clusterNode)
		{
			// Loads the cluster's hosts and hands the result or the first real exception to
			// ExpandClusterNodes on the UI scheduler.
			return HyperVManager.GetClusterHostsAsync((Cluster)clusterNode.Tag, false)
				.ContinueWith(task =>
				{
					if (task.IsCanceled)
					{
						ExpandClusterNodes(clusterNode, null, new OperationCanceledException());
					}
					else
						ExpandClusterNodes(clusterNode,
							task.IsFaulted ? null : task.Result,
							task.Exception != null ? task.Exception.GetFirstNonAggregateInnerException() : null);
				}, _uiFactory.Scheduler);
		}

		private void ExpandClusterNodes(
			TreeNode clusterNode, ICollection<Host> nodes,
			Exception error = null)
		{
			BeginUpdate();

			try
			{
				if (!IsHandleCreated) return;

				if (error != null)
				{
					// A cancelled load leaves the children unchanged. Access, COM and
					// invalid-operation errors are shown in the tree without being logged.
					if (error is OperationCanceledException) return;
					if (!(
						error is InvalidOperationException ||
						error is UnauthorizedAccessException ||
						error is System.Runtime.InteropServices.COMException
						)) Log.Error(error);

					clusterNode.Nodes.Clear();
					TreeNode node = clusterNode.Nodes.Add(ErrorHelper.GetErrorMessage(error, "Error:"));
					node.ImageKey = node.SelectedImageKey = ErrorImageKey;
					return;
				}

				if (nodes != null)
				{
					var oldNodes = _checkedBeforeExpand?.Where(p => p.Tag != null).ToDictionary(p => p.Tag, p => p)
								   ?? new Dictionary<object, TreeNode>();

					var checkFlag = clusterNode.StateImageIndex == 1;
					clusterNode.Nodes.Clear();
					var hosts = nodes.ToArray();
					foreach (var host in hosts)
					{
						TreeNode oldNode;
						oldNodes.TryGetValue(host, out oldNode);
						var newNode = new TreeNode(host.ToString())
						{
							Tag = host,
							Checked = checkFlag || (oldNode != null && oldNode.Checked)
						};
						clusterNode.Nodes.Add(newNode);
						// Each new host node gets its own placeholder so that it can be expanded
						// for its VMs.
						InitNodeWithText(newNode);

						// Called on the UI thread, so it also stores the state and updates the
						// cluster and datacenter icons for each host in turn; the call below sets
						// the final cluster icon.
						SetHostImage(newNode, host.State);
					}
					// update cluster node image - active if any host is active
					var anyConnectedHosts = hosts.Any(n => n != null && n.IsUp());
					SetClusterImage(clusterNode, anyConnectedHosts);
				}
			}
			finally
			{
				EndUpdate();
				if (CheckBoxes)
					Refresh();
			}
		}

		/// <summary>
		/// Sets the cluster icon and can only promote the parent datacenter to connected, never
		/// demote it; the cluster node must have a parent.
		/// </summary>
		internal void SetClusterImage(TreeNode clusterNode, bool clusterActive)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<TreeNode, bool>(SetClusterImage), clusterNode, clusterActive);
			}
			else
			{
				if (!IsHandleCreated) return;

				// set cluster node image
				clusterNode.SelectedImageKey = clusterNode.ImageKey = (
					clusterActive
						? Images.IconImage.NodeConnected
						: Images.IconImage.NodeOffline).ToString();

				// set datacenter node image - active if any cluster is active
				var dcNode = clusterNode.Parent;
				if (clusterActive)
					dcNode.SelectedImageKey = dcNode.ImageKey = Images.IconImage.DatacenterConnected.ToString();
			}
		}

		/// <summary>
		/// Set by BeforeExpand and read by the expand handlers when rebuilding children; null while
		/// check boxes are off.
		/// </summary>
		private IEnumerable<TreeNode> _checkedBeforeExpand = null;

		/// <summary>Enumerate all checked nodes</summary>
		public IEnumerable<TreeNode> GetAllChecked()
		{
			// Without check boxes this returns null, not an empty list, and callers use ?. for
			// that case.
			if (!CheckBoxes) return null;

			var result = new List<TreeNode>();
			foreach (TreeNode node in Nodes)
				GetChecked(node, result);
			return result;
		}

		private static void GetChecked(TreeNode node, ICollection<TreeNode> list)
		{
			if (node.Checked)
			{
				// A checked node with state image 1 is collected and its subtree skipped; a
				// checked node with another state image is passed through to its children.
				// Unchecked nodes stop the descent.
				if (node.StateImageIndex == 1) list.Add(node);
				else
					foreach (TreeNode child in node.Nodes)
						GetChecked(child, list);
			}
		}

		private List<Guid> _entities = new List<Guid>();

		/// <summary>
		/// Stores the list reference and raises SelectionChanged; nodes are marked only when
		/// CheckSelected runs.
		/// </summary>
		public void SetSelected(List<Guid> entities)
		{
			_entities = entities;
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>The entities set through SetSelected changed.</summary>
		public event EventHandler SelectionChanged;

		public void CheckSelected()
		{
			// Does nothing without check boxes or without stored ids.
			if (!CheckBoxes || _entities == null || _entities.Count == 0) return;

			foreach (TreeNode node in Nodes)
				SetChecked(node, _entities);

		}

		/// <summary>
		/// Hosts are matched by Id and VMs by VmId. A matched node gets state image 1 and a check
		/// mark, a matched VM's host is expanded, and the whole subtree is always visited.
		/// </summary>
		private static void SetChecked(TreeNode node, List<Guid> list)
		{
			var nodeHost = node.Tag as Host;
			if (nodeHost != null && list.Contains(nodeHost.Id))
			{
				node.StateImageIndex = 1;
				node.Checked = true;
			}
			var vmHost = node.Tag as VMInfo;
			if (vmHost != null && list.Contains(vmHost.VmId))
			{
				node.StateImageIndex = 1;
				node.Checked = true;
				node.Parent.Expand();
			}

			foreach (TreeNode child in node.Nodes)
				SetChecked(child, list);
		}

		public bool InvokePossible
		{
			// True only while the window handle exists and the control is not disposed; it guards
			// every cross-thread Invoke here.
			get { return IsHandleCreated && !IsDisposed; }
		}

		/// <summary>A selected VM is read as a VM selection, anything else as the host list.</summary>
		public HostSelectionMode SelectionType
		{
			get { return SelectedObject is VMInfo ? HostSelectionMode.VMS : HostSelectionMode.STANDARD_HOST_LIST_VIEW; }
		}

		public VMInfo SelectedVm
		{
			get { return GetSelected<VMInfo>(); }
		}

		public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			// Marshals to the UI thread when it can; otherwise the box is shown from the calling
			// thread.
			return InvokeRequired && InvokePossible
				? (DialogResult)Invoke(new Func<DialogResult>(() => ShowMessageBox(text, caption, buttons, icon, defaultButton)))
				: MessageBox.Show(this, text, caption, buttons, icon, defaultButton);
		}

		/// <summary>
		/// Gives the state of a VM to its node: the VM the node holds takes the new state and its
		/// icon is redrawn. Returns the VM as the tree holds it (the given one when no node shows it).
		/// </summary>
		public VMInfo UpdateVm(VMInfo vmInfo)
		{
			// Off the UI thread with no usable handle the given VM is returned unchanged.
			if (InvokeRequired)
				return InvokePossible ? (VMInfo)Invoke(new Func<VMInfo>(() => UpdateVm(vmInfo))) : vmInfo;

			// The VM must match both by VmId and by its host's Id; a VM without a host never
			// matches.
			var node = FindNode(n => n.Tag is VMInfo vm && vm.VmId == vmInfo.VmId && vm.Host != null && vmInfo.Host != null && vm.Host.Id == vmInfo.Host.Id);
			if (node == null)
				return vmInfo;

			var held = (VMInfo)node.Tag;
			// The held object is updated in place, so code already holding it sees the new state.
			if (!ReferenceEquals(held, vmInfo))
				held.UpdateState(vmInfo);
			SetVmImage(node, held);
			return held;
		}

		/// <summary>The first node, in tree order, that matches.</summary>
		internal TreeNode FindNode(Func<TreeNode, bool> match)
		{
			return Nodes.Cast<TreeNode>().Traverse(n => n.Nodes.Cast<TreeNode>()).FirstOrDefault(match);
		}

		object IObjectView.Invoke(Delegate d)
		{
			return base.Invoke(d);
		}

		TreeNode IObjectView.SelectedNode { get { return base.SelectedNode; } }

		/// <summary>
		/// Builds filename for appearance of control based on prefix
		/// </summary>
		private static string GetControlLayoutFileName(
			Control gridControl,
			string prefixName)
		{
			// For prefix "Main" and a control named "grid1" this gives "Main_grid1.xml" in the
			// roaming application data folder.
			return Path.Combine(ApplicationData.RoamingFolderPath, $"{prefixName}_{gridControl.Name}.xml");
		}

		public void ControlSaveLayout(Control control, string prefixName)
		{
			// saving of UI state to the roaming application data folder
			var filename = GetControlLayoutFileName(control, prefixName);
			if (string.IsNullOrEmpty(filename)) return;

			var gridControl = control as GridControl;
			// Only grid controls are saved; other controls are ignored.
			gridControl?.MainView.SaveLayoutToXml(filename);
		}

		public void ControlRestoreLayout(Control control, string prefixName)
		{
			// restore UI state from the roaming application data folder
			var filename = GetControlLayoutFileName(control, prefixName);

			var gridControl = control as GridControl;
			// Only grid controls are restored, and a missing layout file leaves the grid's
			// defaults in place.
			if (null == gridControl) return;

			// Initializes the GridControl and all its LevelContrlas and child-dependent views
			gridControl.ForceInitialize();

			// restore appearance of grid from settings in the roaming application data folder
			if (File.Exists(filename))
				gridControl.MainView.RestoreLayoutFromXml(filename);
		}
	}
}
