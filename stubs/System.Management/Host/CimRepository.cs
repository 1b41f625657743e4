// Stands in for the Windows WMI service with a Hyper-V host behind it: the CIM repository of
// one host, read from its host file, kept in memory for the process. Every query, path and
// method works on it; each change raises the instance events watchers see.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.Management
{
	internal sealed class CimNamespace
	{
		public string Name;
		public readonly Dictionary<string, CimClass> Classes = new Dictionary<string, CimClass>(StringComparer.OrdinalIgnoreCase);
		public readonly List<CimData> Instances = new List<CimData>();

		public CimClass FindClass(string name) => name != null && Classes.TryGetValue(name, out var c) ? c : null;
	}

	/// <summary>A change of the model: Kind is __InstanceCreationEvent, __InstanceModificationEvent or __InstanceDeletionEvent.</summary>
	internal sealed class CimChange
	{
		public string Kind;
		public string Namespace;
		public CimData Target;
		public CimData Previous;
	}

	internal sealed class CimRepository
	{
		private readonly Dictionary<string, CimNamespace> namespaces = new Dictionary<string, CimNamespace>(StringComparer.OrdinalIgnoreCase);
		private readonly List<Action<CimChange>> listeners = new List<Action<CimChange>>();

		/// <summary>Taken for every read and change of the model.</summary>
		public readonly object Sync = new object();

		/// <summary>The host's computer name (__SERVER of its objects).</summary>
		public string HostName { get; private set; }
		public string FilePath { get; private set; }
		/// <summary>Other names the host answers to (HOST ALIASES="a,b").</summary>
		public string[] Aliases { get; private set; }

		public static CimRepository Load(string hostFile, string schemaFile)
		{
			var repo = new CimRepository { FilePath = hostFile };
			var schema = CimXml.ReadSchema(XDocument.Load(schemaFile));
			var host = XDocument.Load(hostFile).Root;
			repo.HostName = (string)host.Attribute("NAME") ?? Path.GetFileNameWithoutExtension(hostFile);
			repo.Aliases = ((string)host.Attribute("ALIASES") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).ToArray();

			schema.TryGetValue("*", out var common);
			foreach (var nsEl in host.Elements("NAMESPACE"))
			{
				string nsName = ((string)nsEl.Attribute("NAME")).Trim('\\');
				var ns = repo.AddNamespace(nsName, common, schema.TryGetValue(nsName, out var own) ? own : null);
				foreach (var instEl in nsEl.Elements("INSTANCE"))
				{
					var data = CimXml.ReadInstance(instEl, ns.FindClass, strict: true);
					data.Server = repo.HostName;
					data.Namespace = ns.Name;
					ns.Instances.Add(data);
				}
				// Parent namespaces (root, root\virtualization) exist, holding the system classes only.
				for (int cut = nsName.LastIndexOf('\\'); cut > 0; cut = nsName.LastIndexOf('\\', cut - 1))
				{
					string parent = nsName.Substring(0, cut);
					if (!repo.namespaces.ContainsKey(parent))
						repo.AddNamespace(parent, common?.Where(c => c.Name.StartsWith("__", StringComparison.Ordinal)).ToList(), null);
				}
			}
			foreach (var ns in repo.namespaces.Values) repo.ResolveReferences(ns);
			HostFiles.Make(repo, host.Element("FILES"));
			return repo;
		}

		private CimNamespace AddNamespace(string name, List<CimClass> common, List<CimClass> own)
		{
			var ns = new CimNamespace { Name = name };
			// Classes are read afresh for each host, so no two hosts share a declaration.
			foreach (var c in (common ?? new List<CimClass>()).Concat(own ?? new List<CimClass>()))
				ns.Classes[c.Name] = CloneDecl(c);
			foreach (var c in ns.Classes.Values) c.Resolve(ns.FindClass);
			namespaces[name] = ns;
			return ns;
		}

		private static CimClass CloneDecl(CimClass c)
		{
			return new CimClass
			{
				Name = c.Name, SuperClassName = c.SuperClassName, Qualifiers = c.Qualifiers,
				Properties = c.Properties.Select(p => p.Copy()).ToList(), Methods = c.Methods
			};
		}

		/// <summary>
		/// Turns the references of the host file (relative paths, any identifying properties) into
		/// the full paths Windows stores (\\HOST\namespace:Class.Key="v").
		/// </summary>
		private void ResolveReferences(CimNamespace ns)
		{
			foreach (var inst in ns.Instances)
				foreach (var decl in inst.Class.AllProperties.Where(p => p.Type == CimType.Reference))
				{
					object v = inst.Get(decl.Name);
					if (v is string s)
						inst.Values[decl.Name] = CanonicalReference(ns, s, inst.ClassName + "." + decl.Name);
					else if (v is string[] arr)
						inst.Values[decl.Name] = arr.Select(x => CanonicalReference(ns, x, inst.ClassName + "." + decl.Name)).ToArray();
				}
		}

		private string CanonicalReference(CimNamespace ns, string text, string where)
		{
			var path = new ManagementPath(text);
			var target = path.NamespacePath.Length > 0 ? FindNamespace(path.NamespacePath) : ns;
			var matches = target?.Instances.Where(i => i.Class.IsA(path.ClassName) && i.MatchesKeys(path.Keys)).ToList();
			if (matches == null || matches.Count != 1)
				throw new InvalidOperationException($"WMI data: reference {where} = {text} matches {matches?.Count ?? 0} instances in {FilePath}");
			return matches[0].FullPath;
		}

		public CimNamespace FindNamespace(string name)
		{
			if (name == null) return null;
			return namespaces.TryGetValue(name.Replace('/', '\\').Trim('\\'), out var ns) ? ns : null;
		}

		/// <summary>The namespace, or ManagementException InvalidNamespace as Windows gives it.</summary>
		public CimNamespace Namespace(string name)
		{
			return FindNamespace(name) ?? throw ManagementException.For(ManagementStatus.InvalidNamespace);
		}

		/// <summary>Instances of the class and of every class derived from it.</summary>
		public List<CimData> InstancesOf(CimNamespace ns, string className)
		{
			lock (Sync)
				return ns.Instances.Where(i => i.Class.IsA(className)).ToList();
		}

		/// <summary>
		/// Makes afresh from the model the instances computed rather than kept (files, formatted
		/// counters, LAN endpoints, uptimes), when a query or path names <paramref name="cls"/>.
		/// </summary>
		internal void RefreshComputed(CimNamespace ns, CimClass cls)
		{
			CIM_LogicalFile.Refresh(this, ns, cls);
			PerfFormattedData.Refresh(this, ns, cls);
			LanEndpoints.Refresh(this, ns, cls);
			HyperVModel.RefreshUpTimes(this, ns, cls);
		}

		/// <summary>The instance a path names (in the namespace given, or the path's own).</summary>
		public CimData Find(CimNamespace ns, ManagementPath path)
		{
			if (path.NamespacePath.Length > 0) ns = Namespace(path.NamespacePath);
			var cls = ns.FindClass(path.ClassName);
			if (cls == null) return null;
			RefreshComputed(ns, cls);
			lock (Sync)
			{
				if (path.IsSingleton || (cls.IsSingleton && path.Keys.Count == 0))
					return ns.Instances.FirstOrDefault(i => i.Class.IsA(cls.Name));
				if (path.Keys.Count == 0) return null;
				return ns.Instances.FirstOrDefault(i => i.Class.IsA(cls.Name) && i.MatchesKeys(path.Keys));
			}
		}

		public CimData Find(CimNamespace ns, string path) => Find(ns, new ManagementPath(path));

		#region Changes

		public void Subscribe(Action<CimChange> listener)
		{
			lock (listeners) listeners.Add(listener);
		}

		public void Unsubscribe(Action<CimChange> listener)
		{
			lock (listeners) listeners.Remove(listener);
		}

		private void Raise(CimChange change)
		{
			Action<CimChange>[] copy;
			lock (listeners) copy = listeners.ToArray();
			foreach (var l in copy) l(change);
		}

		/// <summary>Adds an instance (class defaults filled in) and raises __InstanceCreationEvent.</summary>
		public CimData Create(CimNamespace ns, string className, IDictionary<string, object> values)
		{
			var cls = ns.FindClass(className) ?? throw ManagementException.For(ManagementStatus.InvalidClass);
			var data = new CimData(cls) { Server = HostName, Namespace = ns.Name };
			foreach (var decl in cls.AllProperties)
				if (decl.Default != null) data.Values[decl.Name] = CimValue.Copy(decl.Default);
			foreach (var kv in values)
			{
				var decl = cls.FindProperty(kv.Key) ?? throw ManagementException.For(ManagementStatus.NotFound);
				data.Values[decl.Name] = CimValue.Coerce(kv.Value, decl.Type, decl.IsArray);
			}
			return Add(ns, data);
		}

		public CimData Add(CimNamespace ns, CimData data)
		{
			data.Server = HostName;
			data.Namespace = ns.Name;
			lock (Sync)
			{
				if (data.RelPath == null) throw ManagementException.For(ManagementStatus.InvalidObject);
				if (ns.Instances.Any(i => i.Class.Dynasty == data.Class.Dynasty && i.RelPath.Equals(data.RelPath, StringComparison.OrdinalIgnoreCase)))
					throw ManagementException.For(ManagementStatus.AlreadyExists);
				ns.Instances.Add(data);
			}
			Raise(new CimChange { Kind = "__InstanceCreationEvent", Namespace = ns.Name, Target = data.Clone() });
			return data;
		}

		/// <summary>Changes an instance and raises __InstanceModificationEvent if a value changed.</summary>
		public void Modify(CimData instance, Action<CimData> change)
		{
			CimData before, after;
			lock (Sync)
			{
				before = instance.Clone();
				change(instance);
				if (CimValue.SameValues(before, instance)) return;
				after = instance.Clone();
			}
			Raise(new CimChange { Kind = "__InstanceModificationEvent", Namespace = instance.Namespace, Target = after, Previous = before });
		}

		/// <summary>Sets properties by name (converted to their declared types).</summary>
		public void Set(CimData instance, IDictionary<string, object> values)
		{
			Modify(instance, i =>
			{
				foreach (var kv in values)
				{
					var decl = i.FindProperty(kv.Key) ?? throw ManagementException.For(ManagementStatus.NotFound);
					i.Values[decl.Name] = CimValue.Coerce(kv.Value, decl.Type, decl.IsArray);
				}
			});
		}

		public void Delete(CimData instance)
		{
			CimNamespace ns = Namespace(instance.Namespace);
			lock (Sync)
				if (!ns.Instances.Remove(instance)) return;
			Raise(new CimChange { Kind = "__InstanceDeletionEvent", Namespace = ns.Name, Target = instance.Clone() });
		}

		#endregion

		#region Associations

		/// <summary>The association instances that refer to <paramref name="source"/> (REFERENCES OF).</summary>
		public List<CimData> References(CimNamespace ns, CimData source, string resultClass, string role)
		{
			var result = new List<CimData>();
			lock (Sync)
				foreach (var assoc in ns.Instances)
				{
					if (resultClass != null && !assoc.Class.IsA(resultClass)) continue;
					if (RefsTo(assoc, source).Any(r => role == null || r.Equals(role, StringComparison.OrdinalIgnoreCase)))
						result.Add(assoc);
				}
			return result;
		}

		/// <summary>The objects associated with <paramref name="source"/> (ASSOCIATORS OF).</summary>
		public List<CimData> Associators(CimNamespace ns, CimData source, string assocClass, string resultClass, string role, string resultRole)
		{
			var result = new List<CimData>();
			lock (Sync)
				foreach (var assoc in ns.Instances)
				{
					if (assocClass != null && !assoc.Class.IsA(assocClass)) continue;
					var roles = RefsTo(assoc, source).Where(r => role == null || r.Equals(role, StringComparison.OrdinalIgnoreCase)).ToList();
					if (roles.Count == 0) continue;
					foreach (var decl in assoc.Class.AllProperties.Where(p => p.Type == CimType.Reference && !p.IsArray))
					{
						if (roles.Count == 1 && decl.Name.Equals(roles[0], StringComparison.OrdinalIgnoreCase)) continue;
						if (resultRole != null && !decl.Name.Equals(resultRole, StringComparison.OrdinalIgnoreCase)) continue;
						if (!(assoc.Get(decl.Name) is string target)) continue;
						var other = FindUnlocked(target);
						if (other == null || ReferenceEquals(other, source)) continue;
						if (resultClass != null && !other.Class.IsA(resultClass)) continue;
						if (!result.Contains(other)) result.Add(other);
					}
				}
			return result;
		}

		private IEnumerable<string> RefsTo(CimData assoc, CimData source)
		{
			if (ReferenceEquals(assoc, source)) yield break;
			foreach (var decl in assoc.Class.AllProperties)
				if (decl.Type == CimType.Reference && !decl.IsArray && assoc.Get(decl.Name) is string s && SamePath(s, source))
					yield return decl.Name;
		}

		private CimData FindUnlocked(string pathText)
		{
			var path = new ManagementPath(pathText);
			var ns = FindNamespace(path.NamespacePath);
			return ns?.Instances.FirstOrDefault(i => i.Class.IsA(path.ClassName) && i.MatchesKeys(path.Keys));
		}

		private static bool SamePath(string pathText, CimData target)
		{
			var path = new ManagementPath(pathText);
			if (path.NamespacePath.Length > 0 && !path.NamespacePath.Equals(target.Namespace, StringComparison.OrdinalIgnoreCase)) return false;
			return target.Class.IsA(path.ClassName) && target.MatchesKeys(path.Keys);
		}

		#endregion
	}
}
