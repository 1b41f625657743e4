// Stands in for System.Management (the Windows WMI service, with a Hyper-V host behind it):
// queries. Get connects; the query runs when the result is enumerated (or counted), and its
// errors (InvalidClass, InvalidQuery, NotFound) come from there, as on Windows.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace System.Management
{
	public class ManagementObjectSearcher : Component
	{
		private ManagementScope scope;
		private ObjectQuery query;
		private EnumerationOptions options;

		public ManagementObjectSearcher() : this((ManagementScope)null, null, null)
		{
		}

		public ManagementObjectSearcher(string queryString) : this(null, new ObjectQuery(queryString), null)
		{
		}

		public ManagementObjectSearcher(ObjectQuery query) : this(null, query, null)
		{
		}

		public ManagementObjectSearcher(string scope, string queryString) : this(new ManagementScope(scope), new ObjectQuery(queryString), null)
		{
		}

		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) : this(scope, query, null)
		{
		}

		public ManagementObjectSearcher(string scope, string queryString, EnumerationOptions options)
			: this(new ManagementScope(scope), new ObjectQuery(queryString), options)
		{
		}

		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query, EnumerationOptions options)
		{
			this.scope = scope?.Clone() ?? new ManagementScope();
			this.query = (ObjectQuery)query?.Clone() ?? new ObjectQuery();
			this.options = (EnumerationOptions)options?.Clone() ?? new EnumerationOptions();
		}

		public ManagementScope Scope
		{
			get => scope;
			set => scope = value?.Clone() ?? new ManagementScope();
		}

		public ObjectQuery Query
		{
			get => query;
			set => query = (ObjectQuery)value?.Clone() ?? new ObjectQuery();
		}

		public EnumerationOptions Options
		{
			get => options;
			set => options = (EnumerationOptions)value?.Clone() ?? new EnumerationOptions();
		}

		public ManagementObjectCollection Get()
		{
			var s = scope;
			var repo = s.Repository;
			var ns = s.Namespace;
			string text = query.QueryString;
			return new ManagementObjectCollection(s, () => Run(repo, ns, text));
		}

		/// <summary>Runs a WQL object query on the model; the results are copies of the instances.</summary>
		internal static List<CimData> Run(CimRepository repo, CimNamespace ns, string text)
		{
			var q = WqlQuery.Parse(text);
			if (q is WqlSelect select)
			{
				var cls = ns.FindClass(select.ClassName) ?? throw ManagementException.For(ManagementStatus.InvalidClass);
				if (cls.IsA("__Event")) throw ManagementException.For(ManagementStatus.InvalidQuery);
				repo.RefreshComputed(ns, cls);
				if (select.Properties != null)
					foreach (var p in select.Properties)
						if (cls.FindProperty(p) == null && !CimData.IsSystemProperty(p)) throw ManagementException.For(ManagementStatus.InvalidQuery);
				lock (repo.Sync)
					return ns.Instances.Where(i => i.Class.IsA(cls.Name) && (select.Where == null || select.Where.Eval(i)))
						.Select(i => i.Clone()).ToList();
			}

			var related = (WqlRelated)q;
			foreach (var c in new[] { related.AssocClass, related.ResultClass })
				if (c != null && ns.FindClass(c) == null) throw ManagementException.For(ManagementStatus.InvalidClass);
			var source = repo.Find(ns, related.SourcePath) ?? throw ManagementException.For(ManagementStatus.NotFound);
			var found = related.Associators
				? repo.Associators(ns, source, related.AssocClass, related.ResultClass, related.Role, related.ResultRole)
				: repo.References(ns, source, related.ResultClass, related.Role);
			lock (repo.Sync)
			{
				if (related.ClassDefsOnly)
					return found.Select(f => f.Class).Distinct()
						.Select(c => new CimData(c) { IsClass = true, Server = repo.HostName, Namespace = ns.Name }).ToList();
				return found.Select(f => f.Clone()).ToList();
			}
		}
	}

	public class ManagementObjectCollection : ICollection, IEnumerable, IDisposable
	{
		private readonly ManagementScope scope;
		private readonly Func<List<CimData>> run;
		private List<CimData> results;

		internal ManagementObjectCollection(ManagementScope scope, Func<List<CimData>> run)
		{
			this.scope = scope;
			this.run = run;
		}

		private List<ManagementBaseObject> Items()
		{
			List<CimData> list;
			lock (this) list = results ?? (results = run());
			return list.Select(d => d.IsClass
				? (ManagementBaseObject)new ManagementClass(scope.Clone(), new ManagementPath(d.FullPath ?? d.RelPath), null) { data = d.Clone() }
				: new ManagementObject(scope.Clone(), d.Clone())).ToList();
		}

		public int Count
		{
			get
			{
				lock (this) return (results ?? (results = run())).Count;
			}
		}

		public bool IsSynchronized => false;

		public object SyncRoot => this;

		public void CopyTo(Array array, int index) => ((ICollection)Items()).CopyTo(array, index);

		public void CopyTo(ManagementBaseObject[] objectCollection, int index) => Items().CopyTo(objectCollection, index);

		public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(Items());

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>Leaves the collection usable, as its objects stay usable.</summary>
		public void Dispose()
		{
		}

		public class ManagementObjectEnumerator : IEnumerator, IDisposable
		{
			private readonly List<ManagementBaseObject> items;
			private int index = -1;

			internal ManagementObjectEnumerator(List<ManagementBaseObject> items)
			{
				this.items = items;
			}

			public ManagementBaseObject Current => items[index];

			object IEnumerator.Current => Current;

			public bool MoveNext() => ++index < items.Count;

			public void Reset() => index = -1;

			public void Dispose()
			{
			}
		}
	}
}
