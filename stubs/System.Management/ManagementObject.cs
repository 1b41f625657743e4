// Stands in for System.Management (the Windows WMI service, with a Hyper-V host behind it):
// an instance of the host's model, named by its path. Its data is read on first use or by
// Get; Put writes it back; InvokeMethod has the host carry out the method.
using System.Linq;

namespace System.Management
{
	public class ManagementObject : ManagementBaseObject
	{
		private ManagementPath path;
		private ManagementScope scope;
		private ObjectGetOptions options;

		public ManagementObject() : this((ManagementScope)null, null, null)
		{
		}

		public ManagementObject(ManagementPath path) : this(null, path, null)
		{
		}

		public ManagementObject(string path) : this(null, new ManagementPath(path), null)
		{
		}

		public ManagementObject(ManagementPath path, ObjectGetOptions options) : this(null, path, options)
		{
		}

		public ManagementObject(string path, ObjectGetOptions options) : this(null, new ManagementPath(path), options)
		{
		}

		public ManagementObject(string scopeString, string pathString, ObjectGetOptions options)
			: this(new ManagementScope(scopeString), new ManagementPath(pathString), options)
		{
		}

		public ManagementObject(ManagementScope scope, ManagementPath path, ObjectGetOptions options) : base(null)
		{
			this.path = path?.Clone() ?? new ManagementPath();
			this.options = (ObjectGetOptions)options?.Clone() ?? new ObjectGetOptions();
			if (scope != null)
				this.scope = scope.Clone();
			else
			{
				var sp = new ManagementPath(ManagementPath.DefaultPath.Path);
				if (this.path.Server.Length > 0) sp.Server = this.path.Server;
				if (this.path.NamespacePath.Length > 0) sp.NamespacePath = this.path.NamespacePath;
				this.scope = new ManagementScope(sp);
			}
		}

		/// <summary>An object read from the host (query result, association end).</summary>
		internal ManagementObject(ManagementScope scope, CimData located) : base(located)
		{
			this.scope = scope;
			path = new ManagementPath(located.FullPath ?? located.RelPath ?? "");
			options = new ObjectGetOptions();
		}

		public virtual ManagementPath Path
		{
			get => path;
			set
			{
				lock (sync)
				{
					path = value?.Clone() ?? new ManagementPath();
					data = null;
				}
			}
		}

		public ManagementScope Scope
		{
			get => scope;
			set
			{
				lock (sync) scope = value?.Clone() ?? new ManagementScope();
			}
		}

		public ObjectGetOptions Options
		{
			get => options;
			set => options = (ObjectGetOptions)value?.Clone() ?? new ObjectGetOptions();
		}

		public override ManagementPath ClassPath
		{
			get
			{
				var d = Data;
				var p = new ManagementPath { Server = d.Server ?? path.Server, NamespacePath = d.Namespace ?? EffectiveScope().NamespaceName };
				p.ClassName = d.ClassName;
				return p;
			}
		}

		/// <summary>The scope the path means: its own server/namespace where it names them, else the object's scope.</summary>
		internal ManagementScope EffectiveScope()
		{
			var s = scope ?? new ManagementScope();
			bool otherServer = path.Server.Length > 0 && !path.Server.Equals(s.Path.Server, StringComparison.OrdinalIgnoreCase);
			bool otherNamespace = path.NamespacePath.Length > 0 && !path.NamespacePath.Equals(s.NamespaceName, StringComparison.OrdinalIgnoreCase);
			return otherServer || otherNamespace ? s.For(otherServer ? path.Server : null, otherNamespace ? path.NamespacePath : null) : s;
		}

		internal override void Load()
		{
			if (data != null) return;
			lock (sync)
				if (data == null) Get();
		}

		public void Get()
		{
			var s = EffectiveScope();
			var repo = s.Repository;
			var ns = s.Namespace;
			var found = LoadFrom(repo, ns);
			lock (sync) data = found;
		}

		internal virtual CimData LoadFrom(CimRepository repo, CimNamespace ns)
		{
			if (path.ClassName.Length == 0) throw ManagementException.For(ManagementStatus.InvalidObjectPath);
			if (ns.FindClass(path.ClassName) == null) throw ManagementException.For(ManagementStatus.NotFound);
			var inst = repo.Find(ns, path) ?? throw ManagementException.For(ManagementStatus.NotFound);
			lock (repo.Sync) return inst.Clone();
		}

		public ManagementPath Put() => Put((PutOptions)null);

		/// <summary>Writes the object to the host: changes the instance of that path, or adds it.</summary>
		public ManagementPath Put(PutOptions options)
		{
			var s = EffectiveScope();
			var repo = s.Repository;
			var ns = s.Namespace;
			var mine = Snapshot();
			if (mine.IsClass) throw ManagementException.For(ManagementStatus.NotSupported);
			string rel = mine.RelPath ?? throw ManagementException.For(ManagementStatus.InvalidObject);
			var existing = repo.Find(ns, rel);
			var type = options?.Type ?? PutType.UpdateOrCreate;
			if (existing != null)
			{
				if (type == PutType.CreateOnly) throw ManagementException.For(ManagementStatus.AlreadyExists);
				repo.Modify(existing, i =>
				{
					foreach (var decl in i.Class.AllProperties)
						i.Values[decl.Name] = CimValue.Copy(mine.Get(decl.Name));
				});
			}
			else
			{
				if (type == PutType.UpdateOnly) throw ManagementException.For(ManagementStatus.NotFound);
				var added = new CimData(ns.FindClass(mine.ClassName) ?? throw ManagementException.For(ManagementStatus.InvalidClass));
				foreach (var decl in added.Class.AllProperties) added.Values[decl.Name] = CimValue.Copy(mine.Get(decl.Name));
				repo.Add(ns, added);
				existing = added;
			}
			CimData saved;
			lock (repo.Sync) saved = existing.Clone();
			lock (sync)
			{
				data = saved;
				path = new ManagementPath(saved.FullPath);
			}
			return path.Clone();
		}

		public void Delete() => Delete(null);

		/// <summary>Removes the instance of this path from the host (__InstanceDeletionEvent); NotFound when there is none.</summary>
		public void Delete(DeleteOptions options)
		{
			var s = EffectiveScope();
			var repo = s.Repository;
			var ns = s.Namespace;
			var existing = (path.IsInstance ? repo.Find(ns, path) : repo.Find(ns, Data.RelPath ?? "")) ?? throw ManagementException.For(ManagementStatus.NotFound);
			repo.Delete(existing);
		}

		public ManagementBaseObject GetMethodParameters(string methodName)
		{
			var m = Data.Class.FindMethod(methodName) ?? throw ManagementException.For(ManagementStatus.NotFound);
			return m.Parameters.Any(p => p.IsIn) ? new ManagementBaseObject(new CimData(m.ParametersClass(false))) : null;
		}

		/// <summary>Has the host carry out the method; the result holds ReturnValue and the out-parameters.</summary>
		public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
		{
			var s = EffectiveScope();
			var repo = s.Repository;
			var ns = s.Namespace;
			CimData target = null;
			CimClass cls;
			if (this is ManagementClass || path.IsClass)
				cls = ns.FindClass(path.ClassName) ?? throw ManagementException.For(ManagementStatus.NotFound);
			else
			{
				target = repo.Find(ns, path) ?? throw ManagementException.For(ManagementStatus.NotFound);
				cls = target.Class;
			}
			var result = MethodRegistry.Invoke(repo, ns, cls, target, methodName, inParameters?.Snapshot());
			return new ManagementBaseObject(result);
		}

		/// <summary>
		/// Calls a method with its parameters in declaration order; out-parameters come back in
		/// the array, the result is ReturnValue.
		/// </summary>
		public object InvokeMethod(string methodName, object[] args)
		{
			var m = Data.Class.FindMethod(methodName) ?? throw ManagementException.For(ManagementStatus.InvalidMethod);
			ManagementBaseObject inParams = null;
			if (m.Parameters.Any(p => p.IsIn))
			{
				inParams = new ManagementBaseObject(new CimData(m.ParametersClass(false)));
				for (int i = 0; args != null && i < args.Length && i < m.Parameters.Count; i++)
					if (m.Parameters[i].IsIn && args[i] != null) inParams[m.Parameters[i].Name] = args[i];
			}
			var outParams = InvokeMethod(methodName, inParams, null);
			for (int i = 0; args != null && i < args.Length && i < m.Parameters.Count; i++)
				if (m.Parameters[i].IsOut) args[i] = outParams[m.Parameters[i].Name];
			return outParams.Data.FindProperty("ReturnValue") != null ? outParams["ReturnValue"] : null;
		}

		public ManagementObjectCollection GetRelated() => GetRelated(null);

		public ManagementObjectCollection GetRelated(string relatedClass) =>
			GetRelated(relatedClass, null, null, null, null, null, false, null);

		public ManagementObjectCollection GetRelated(string relatedClass, string relationshipClass, string relationshipQualifier,
			string relatedQualifier, string relatedRole, string thisRole, bool classDefinitionsOnly, EnumerationOptions options)
		{
			var q = new RelatedObjectQuery(OwnPath(), relatedClass, relationshipClass, relatedQualifier, relationshipQualifier,
				relatedRole, thisRole, classDefinitionsOnly);
			return new ManagementObjectSearcher(EffectiveScope(), q, options).Get();
		}

		public ManagementObjectCollection GetRelationships() => GetRelationships(null);

		public ManagementObjectCollection GetRelationships(string relationshipClass) =>
			GetRelationships(relationshipClass, null, null, false, null);

		public ManagementObjectCollection GetRelationships(string relationshipClass, string relationshipQualifier, string thisRole,
			bool classDefinitionsOnly, EnumerationOptions options)
		{
			var q = new RelationshipQuery(OwnPath(), relationshipClass, relationshipQualifier, thisRole, classDefinitionsOnly);
			return new ManagementObjectSearcher(EffectiveScope(), q, options).Get();
		}

		private string OwnPath() => path.Path.Length > 0 ? path.Path : Data.FullPath ?? Data.RelPath;

		public override object Clone()
		{
			lock (sync)
			{
				var copy = new ManagementObject(scope, path, options);
				if (data != null) copy.data = data.Clone();
				return copy;
			}
		}

		public override string ToString() => path.Path;
	}
}
