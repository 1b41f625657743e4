/*
 * Connects a cluster object to WMI. The constructor builds the per-kind adapters, hands itself to
 * the cluster as its server and creates empty name/id maps, and the interface properties expose
 * those adapters. SubscribeNotifications starts a watcher on MSCluster_Event within Scope, and
 * EventsEventArrived parses each event and routes it by object type to the group, resource or node
 * adapter's ProcessEvent. Separately, a locked queue with two reset events lets producers call
 * EnqueueNotification while a consumer pulls items through DequeueNotification, which blocks while
 * paused. Scope must be set before SubscribeNotifications, which reads the server name from it.
 */
namespace LorreTro.FailoverClustering.ClusterAdapters
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Management;
	using System.Runtime.InteropServices;
	using System.Threading;

	using log4net;

	using LorreTro.Clustering.ClusterObjects;
	using LorreTro.Clustering.Enums;
	using LorreTro.FailoverClustering.ClusterHelpers;
	using LorreTro.FailoverClustering.ClusterObjects;
	using LorreTro.FailoverClustering.EventsHelpers;
	using LorreTro.FailoverClustering.ExceptionsHelpers;
	using LorreTro.FailoverClustering.Interfaces;
	using LorreTro.WMI;

	/// <summary>
	/// Wmi adapter
	/// </summary>
	internal class WmiAdapter : IConnectionAdapter, IDisposable
	{
		#region Static

		/// <summary>
		/// Reverses the GUID's byte array and reads the first eight bytes of the result, so the
		/// value comes from the last eight bytes of ToByteArray in reversed order;
		/// EventsEventArrived uses it to match a numeric node id against node GUID keys.
		/// </summary>
		private static long ToInt64(Guid guid)
		{
			var array = guid.ToByteArray().Reverse().ToArray();
			return BitConverter.ToInt64(array, 0);
		}

		#endregion // #region Static



		#region Private fields

		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#region Notifications
		/// <summary>
		/// Selects every MSCluster_Event instance; the concrete class of each arriving event is
		/// later read from its ClassPath.
		/// </summary>
		private readonly string _subscribeNotificationsQuery = string.Format("SELECT * FROM {0}", "MSCluster_Event");
		private readonly object _notificationLock = new object();
		/// <summary>
		/// Guarded by _notificationLock in every method that touches it under a lock.
		/// </summary>
		private readonly Queue<Notification> _notificationQueue = new Queue<Notification>();
		/// <summary>
		/// Set whenever an item is enqueued; reset by ResetNotifications and by each dequeue.
		/// </summary>
		private readonly ManualResetEvent _notificationReady = new ManualResetEvent(false);
		/// <summary>
		/// Starts set, meaning not paused; resetting it makes DequeueNotification block.
		/// </summary>
		private readonly ManualResetEvent _notificationsPaused = new ManualResetEvent(true);
		private readonly NotificationManager _notificationManager;
		#endregion


		#endregion // #region Private fields



		#region Public Fields

		public ConcurrentDictionary<Guid, string> MappingIdNameGroup { get; }
		public ConcurrentDictionary<string, Guid> MappingNameIdGroup { get; }
		public ConcurrentDictionary<Guid, string> MappingIdNameResource { get; }
		public ConcurrentDictionary<string, Guid> MappingNameIdResource { get; }
		public ConcurrentDictionary<Guid, string> MappingIdNameNode { get; }
		public ConcurrentDictionary<string, Guid> MappingNameIdNode { get; }
		public ConcurrentDictionary<Guid, string> MappingIdNameResourceType { get; }
		public ConcurrentDictionary<string, Guid> MappingNameIdResourceType { get; }

		public ConcurrentDictionary<string, string> MappingGroupNameOwnerNode { get; }
		

		public ManagementObject ClusterMof;
		public ClusterAdapter Clusters;
		
		public ManagementObject GroupMof;
		public GroupAdapter Groups;

		public ManagementObject NodeMof;
		public NodeAdapter Nodes;

		public ManagementObject ResourceMof;
		public ManagementObject PrivateProp;
		public ResourceTypeAdapter ResourceTypes;
		public ResourceAdapter Resources;

		public ManagementScope Scope;
		public StorageAdapter Storage;

		#endregion

		/// <summary>
		/// The maps are created after the adapters, so they stay null until this constructor
		/// finishes.
		/// </summary>
		public WmiAdapter(Cluster cluster)
		{
			if (cluster == null)
				throw new ArgumentNullException("cluster");

			this.Clusters = new ClusterAdapter(this, cluster);
			this.Nodes = new NodeAdapter(this);
			this.Groups = new GroupAdapter(this);
			this.Resources = new ResourceAdapter(this);
			this.ResourceTypes = new ResourceTypeAdapter(this);
			this.Storage = new StorageAdapter(this);
			this.CommonAdapter = new AdapterBase(this);

			cluster.Server = this;

			MappingIdNameGroup = new ConcurrentDictionary<Guid, string>();
			MappingNameIdGroup = new ConcurrentDictionary<string, Guid>();
			MappingIdNameResource = new ConcurrentDictionary<Guid, string>();
			MappingNameIdResource = new ConcurrentDictionary<string, Guid>();
			MappingIdNameNode = new ConcurrentDictionary<Guid, string>();
			MappingNameIdNode = new ConcurrentDictionary<string, Guid>();
			MappingIdNameResourceType = new ConcurrentDictionary<Guid, string>();
			MappingNameIdResourceType = new ConcurrentDictionary<string, Guid>();
			MappingGroupNameOwnerNode = new ConcurrentDictionary<string, string>();

			_notificationManager = new NotificationManager(cluster);
		}

		private AdapterBase CommonAdapter { get; }

		#region IConnectionAdapter Members

		/// Interfaces

		public IConnectionAdapterCluster Cluster
		{
			get { return this.Clusters; 
				}
		}

		public IConnectionAdapterGroup Group
		{
			get { return this.Groups; }
		}

		public IConnectionAdapterResource Resource
		{
			get { return this.Resources; }
		}

		public IConnectionAdapterNode Node
		{
			get { return this.Nodes; }
		}

		public IConnectionAdapterResourceType ResourceType
		{
			get { return this.ResourceTypes; }
		}

		/// <summary>
		/// Logs only when a Scope exists, then drops the notification-manager subscription and
		/// closes the cluster handle if one is held.
		/// </summary>
		public void Close()
		{
			if(this.Scope != null)
				Log.Debug(string.Format("WMI adapter close for {0}", this.Server));
			_notificationManager?.Unsubscribe();             // Remove subscription to notificatio manager

			// Close and remove handles to cluster stuff

			this.Clusters.Cluster?.Close();                // Close cluster
		}

		public void Subscribe()
		{
			_notificationManager.Subscribe(this);
		}

		private string Server { get; set; }

		/// <summary>
		/// Clearing the exit flag lets EnqueueNotification accept items again after an earlier
		/// ExitNotifications.
		/// </summary>
		public void SubscribeNotifications(Action notificationLostAction, Action<ClusterException> notificationConnectionUnrepairableAction)
		{
			this._exitNotifications = false;

			Server = this.Scope.GetServer();
			Log.Debug(string.Format("Subscribing notifications for {0}", this.Server));

			// BlockSize 1 delivers each event on its own instead of in batches; the watcher uses a
			// one-second timeout.
			var options = new EventWatcherOptions {BlockSize = 1, Timeout = new TimeSpan(0, 0, 1)};
			this._notifications = new WmiManagementEventWatcher(this.Scope, new EventQuery(this._subscribeNotificationsQuery), options, default(CancellationToken));
			this._notifications.EventArrived += EventsEventArrived;
			this._notifications.Start();

			Log.Debug("Subscribed notifications for " + this.Scope.GetServer());
		}

		/// <summary>
		/// Disposes the watcher, logging COM errors as warnings and any other error as an error; no
		/// exception leaves this method.
		/// </summary>
		public void UnsubscribeNotifications()
		{
			try
			{
				Log.Debug(string.Format("Unsubscribing notifications for {0}", this.Server));

				// unbind events
				if (this._notifications != null)
				{
					try
					{
						this._notifications.Dispose();
						Log.Debug(string.Format("Unsubscribed notifications for {0}", this.Server));
					}
					catch (Exception ex)
					{
						if (ex is COMException)
							Log.WarnFormat(string.Format("Error on '{0}': {1}", this.Server, ex.Message));
						else
							Log.Error("Unsubscribe notifications failed", ex);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		/// <summary>
		/// After ExitNotifications, items are dropped silently. The signal is set inside the lock,
		/// so a consumer resetting it under the same lock cannot miss a newly added item.
		/// </summary>
		public void EnqueueNotification(Notification notification)
		{
			if (_exitNotifications)
				return;

			lock (_notificationLock)
			{
				_notificationQueue.Enqueue(notification);
				_notificationReady.Set();
			}
		}

		/// <summary>
		/// Has no effect once exited, so the Set done by ExitNotifications stays in force.
		/// </summary>
		public void PauseNotifications()
		{
			if (!_exitNotifications)
				_notificationsPaused.Reset();
		}

		public void ResumeNotifications()
		{
			if (!_exitNotifications)
				_notificationsPaused.Set();
		}

		/// <summary>
		/// Setting the pause event releases a consumer blocked in DequeueNotification so it sees
		/// the exit flag and throws.
		/// </summary>
		public void ExitNotifications()
		{
			_exitNotifications = true;
			_notificationsPaused.Set();
		}

		public void ResetNotifications()
		{
			lock (_notificationLock)
			{
				_notificationQueue.Clear();
				_notificationReady.Reset();
			}
		}

		/// <summary>
		/// Waits without limit while paused, throws after exit, waits up to milliSecondsTimeout
		/// only when the queue looks empty, then returns null on timeout or one item. A timeout of
		/// -1 waits forever.
		/// </summary>
		public Notification DequeueNotification(int milliSecondsTimeout)
		{
			_notificationsPaused.WaitOne(-1);

			if (_exitNotifications)
				throw new InvalidOperationException("A notification can be dequeued when the notification process has not been started");

			if (_notificationQueue.Count == 0)
				if (!_notificationReady.WaitOne(milliSecondsTimeout))
					return null;

			lock (_notificationLock)
			{
				// The signal is cleared even when items remain, so the next call depends on the
				// Count check to skip waiting: with two items queued, the first call resets and
				// returns one, and the second sees Count 1 and returns the other without waiting.
				_notificationReady.Reset();
				if (_notificationQueue.Count == 0)
					return null;
				return _notificationQueue.Dequeue();
			}
		}

		

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool _disposed;
		private bool _exitNotifications;
		private WmiManagementEventWatcher _notifications;

		/// <summary>
		/// On the finalizer path (disposing false) the watcher is left alone and only the flag is
		/// set; repeated calls do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (this._disposed)
				return;

			if (disposing)
				this._notifications?.Dispose();

			this._disposed = true;
		}

		~WmiAdapter()
		{
			Dispose(false);
		}
		#endregion


		/// <summary>
		/// Handles one WMI event: builds the parameters, dispatches by object type, and turns WMI,
		/// COM and access errors into cluster exceptions.
		/// </summary>
		private void EventsEventArrived(object sender, NewEventArrivedEventArgs eventArgs)
		{
			try
			{
				using (var e = eventArgs.NewEvent)
				{
					// Each arriving event pushes the heartbeat ten seconds past the current time.
					Clusters.HeartBeat = DateTime.Now.AddSeconds(10d);

					var objectType = (ClusterObjectType)(uint)e["EventObjectType"];
					var objectName = (string)e["EventObjectName"];
					var nodeName = string.Empty;
					string objectPath = string.Empty;
					Guid guid = Guid.Empty;
					// Path, node and id properties are read only when the event instance carries
					// them; an empty id leaves Guid.Empty.
					var props = e.Properties.OfType<System.Management.PropertyData>().Select(p => p.Name).ToList();
					if (props.Contains("EventObjectPath"))
						objectPath = (string)e["EventObjectPath"];

					if (props.Contains("EventNode"))
						nodeName = (string)e["EventNode"];

					if (props.Contains("EventObjectId"))
					{
						var id = (string)e["EventObjectId"];
						if (!string.IsNullOrEmpty(id))
							guid = new Guid(id);
					}

					var eventParams = new EventObjectParameters(objectType, objectName, nodeName, guid, objectPath, e.ClassPath.ClassName);

					try
					{
						var result = false;
						switch (objectType)
						{
							case ClusterObjectType.Group:
								result = Groups.ProcessEvent(eventParams, e);
								break;

							case ClusterObjectType.Resource:
								result = Resources.ProcessEvent(eventParams, e);
								break;

							// A name such as "Nodes\3\State" yields "3", which is matched against
							// node GUIDs through ToInt64. Without a match, FirstOrDefault returns
							// a pair with an empty key and nothing is processed. A non-numeric
							// part is logged as a warning, and a number beyond Int32 throws
							// OverflowException, which the general catch below logs.
							case ClusterObjectType.Node:
								// Process node notification to group as needed

								if (objectName.StartsWith("Nodes\\"))
								{
									var nodePath = objectName.Substring("Nodes\\".Length);
									var index = nodePath.IndexOf("\\", StringComparison.Ordinal);
									if (index > 0)
										nodePath = nodePath.Substring(0, index);

									try
									{
										var nodeId = Convert.ToInt32(nodePath);

										var nodeInfo = MappingIdNameNode.ToArray().FirstOrDefault(n => WmiAdapter.ToInt64(n.Key) == nodeId);
										if (!Guid.Empty.Equals(nodeInfo.Key))
										{
											eventParams = new EventObjectParameters(objectType, nodeInfo.Value, nodeName, nodeInfo.Key, objectPath, e.ClassPath.ClassName);
											result = Nodes.ProcessEvent(eventParams, e);
										}
									}
									catch (FormatException fe)
									{
										Log.Warn(string.Format("EventObjectName: '{0}'. NodeId: '{1}'. Error: {2}", objectName, nodePath, fe.Message));
									}
								}

								break;

							// Cluster-level events go to the node adapter with the original
							// parameters.
							case ClusterObjectType.Cluster:
								result = Nodes.ProcessEvent(eventParams, e);
								break;
						}

						// When no adapter handled the event, the three change classes listed are
						// ignored and any other class is logged as a warning.
						if (!result)
						{
							switch (e.ClassPath.ClassName)
							{
									case "MSCluster_EventPropertyChange":
									case "MSCluster_EventRegistryChange":
									case "MSCluster_EventStateChange":
									// Not supported Yet
									break;
								default:
									ClusterLog.LogWarning(string.Format("Event not found: '{0}'", e.ClassPath));
									break;
							}
						}
					}
					catch (ClusterObjectNotFoundException)
					{
					}
					catch (Exception exc)
					{
						ClusterLog.LogException(exc, "Error Processing Cluster Notifications");
					}
				}
			}
			catch (ManagementException wmiException)
			{
				// Timeouts are ignored; any other WMI error is converted and rethrown from the
				// handler.
				if (wmiException.ErrorCode != ManagementStatus.Timedout)
					throw this.CommonAdapter.ConvertException(wmiException, null);
			}
			catch (COMException wmiException)
			{
				// Rethrown only when conversion yields an exception; a null result means the COM
				// error is dropped.
				ClusterException convertedException = this.CommonAdapter.ConvertException(wmiException, Clusters.Cluster.Name);
				if (convertedException != null)
					throw convertedException;
			}
			catch (UnauthorizedAccessException uaex)
			{
				throw new ClusterDefaultException(uaex);
			}
		}
	}
}
