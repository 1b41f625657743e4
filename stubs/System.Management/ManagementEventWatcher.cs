// Stands in for System.Management (the Windows WMI service, with a Hyper-V host behind it):
// event subscriptions. SELECT * FROM __InstanceOperationEvent (or its Creation, Modification,
// Deletion subclasses) [WITHIN n] [WHERE TargetInstance ISA 'Class' ...] sees each change of the
// host's model as it happens; SELECT * FROM MSCluster_Event (or a subclass) sees each change of a
// cluster's nodes, groups and resources as the cluster event it is (ClusterModel.ClusterEvent);
// events are delivered on a background thread, in order.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;

namespace System.Management
{
	public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

	public delegate void StoppedEventHandler(object sender, StoppedEventArgs e);

	public abstract class ManagementEventArgs : EventArgs
	{
		internal ManagementEventArgs(object context)
		{
			Context = context;
		}

		public object Context { get; }
	}

	public class EventArrivedEventArgs : ManagementEventArgs
	{
		internal EventArrivedEventArgs(object context, ManagementBaseObject newEvent) : base(context)
		{
			NewEvent = newEvent;
		}

		public ManagementBaseObject NewEvent { get; }
	}

	public class StoppedEventArgs : ManagementEventArgs
	{
		internal StoppedEventArgs(object context, ManagementStatus status) : base(context)
		{
			Status = status;
		}

		public ManagementStatus Status { get; }
	}

	public class ManagementEventWatcher : Component
	{
		private ManagementScope scope;
		private EventQuery query;
		private EventWatcherOptions options;

		private readonly object gate = new object();
		private Subscription current;

		public ManagementEventWatcher() : this((ManagementScope)null, null, null)
		{
		}

		public ManagementEventWatcher(EventQuery query) : this(null, query, null)
		{
		}

		public ManagementEventWatcher(string query) : this(null, new EventQuery(query), null)
		{
		}

		public ManagementEventWatcher(ManagementScope scope, EventQuery query) : this(scope, query, null)
		{
		}

		public ManagementEventWatcher(string scope, string query) : this(new ManagementScope(scope), new EventQuery(query), null)
		{
		}

		public ManagementEventWatcher(string scope, string query, EventWatcherOptions options)
			: this(new ManagementScope(scope), new EventQuery(query), options)
		{
		}

		public ManagementEventWatcher(ManagementScope scope, EventQuery query, EventWatcherOptions options)
		{
			this.scope = scope?.Clone() ?? new ManagementScope();
			this.query = (EventQuery)query?.Clone() ?? new EventQuery();
			this.options = (EventWatcherOptions)options?.Clone() ?? new EventWatcherOptions();
		}

		public event EventArrivedEventHandler EventArrived;

		public event StoppedEventHandler Stopped;

		public ManagementScope Scope
		{
			get => scope;
			set => scope = value?.Clone() ?? new ManagementScope();
		}

		public EventQuery Query
		{
			get => query;
			set => query = (EventQuery)value?.Clone() ?? new EventQuery();
		}

		public EventWatcherOptions Options
		{
			get => options;
			set => options = (EventWatcherOptions)value?.Clone() ?? new EventWatcherOptions();
		}

		/// <summary>Subscribes and delivers each matching event to EventArrived on a background thread.</summary>
		public void Start()
		{
			lock (gate)
			{
				if (current != null) Stop();
				current = Subscribe();
				var sub = current;
				var thread = new Thread(() => Deliver(sub)) { IsBackground = true, Name = "WMI event delivery" };
				thread.Start();
			}
		}

		/// <summary>Cancels the subscription; Stopped follows (Status CallCanceled).</summary>
		public void Stop()
		{
			Subscription sub;
			lock (gate)
			{
				sub = current;
				current = null;
			}
			if (sub == null) return;
			sub.Close();
		}

		private Subscription Subscribe()
		{
			var repo = scope.Repository;
			var ns = scope.Namespace;
			var q = WqlQuery.Parse(query.QueryString) as WqlSelect ?? throw ManagementException.For(ManagementStatus.InvalidQuery);
			var eventClass = ns.FindClass(q.ClassName) ?? throw ManagementException.For(ManagementStatus.InvalidClass);
			bool cluster = eventClass.IsA("MSCluster_Event");
			if (!cluster && !eventClass.IsA("__InstanceOperationEvent"))
				throw ManagementException.For(eventClass.IsA("__Event") ? ManagementStatus.NotSupported : ManagementStatus.NotEventClass);
			var sub = new Subscription { Repository = repo };
			sub.Listener = change =>
			{
				if (!change.Namespace.Equals(ns.Name, StringComparison.OrdinalIgnoreCase)) return;
				CimData e;
				if (cluster)
				{
					e = ClusterModel.ClusterEvent(ns, change);
					if (e == null || !e.Class.IsA(eventClass.Name)) return;
				}
				else
				{
					var kind = ns.FindClass(change.Kind);
					if (kind == null || !kind.IsA(eventClass.Name)) return;
					e = new CimData(kind);
					e.Values["TargetInstance"] = Embedded(change.Target);
					if (change.Previous != null && kind.FindProperty("PreviousInstance") != null)
						e.Values["PreviousInstance"] = Embedded(change.Previous);
					if (kind.FindProperty("TIME_CREATED") != null)
						e.Values["TIME_CREATED"] = (ulong)DateTime.UtcNow.ToFileTimeUtc();
				}
				bool match;
				try
				{
					match = q.Where == null || q.Where.Eval(e);
				}
				catch (ManagementException)
				{
					match = false;
				}
				if (match) sub.Queue.Add(e);
			};
			repo.Subscribe(sub.Listener);
			return sub;
		}

		/// <summary>The instance as events carry it: __RELPATH kept, not located (__PATH null), as on Windows.</summary>
		private static CimData Embedded(CimData instance)
		{
			var copy = instance.Clone();
			copy.Server = null;
			copy.Namespace = null;
			return copy;
		}

		private void Deliver(Subscription sub)
		{
			foreach (var e in sub.Queue.GetConsumingEnumerable())
			{
				try
				{
					EventArrived?.Invoke(this, new EventArrivedEventArgs(null, new ManagementBaseObject(e)));
				}
				catch (Exception)
				{
					// A handler that throws does not end the subscription (the sink swallows it on Windows too).
				}
			}
			Stopped?.Invoke(this, new StoppedEventArgs(null, ManagementStatus.CallCanceled));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) Stop();
			base.Dispose(disposing);
		}

		private sealed class Subscription
		{
			public CimRepository Repository;
			public Action<CimChange> Listener;
			public readonly BlockingCollection<CimData> Queue = new BlockingCollection<CimData>();

			public void Close()
			{
				Repository.Unsubscribe(Listener);
				Queue.CompleteAdding();
			}
		}
	}
}
