// Stands in for System.Management (the Windows WMI service, with a Hyper-V host behind it):
// a class of the host's schema, with its methods and qualifiers; static methods run on it.
using System.Linq;

namespace System.Management
{
	public class ManagementClass : ManagementObject
	{
		public ManagementClass() : this((ManagementScope)null, null, null)
		{
		}

		public ManagementClass(ManagementPath path) : this(null, path, null)
		{
		}

		public ManagementClass(string path) : this(null, new ManagementPath(path), null)
		{
		}

		public ManagementClass(ManagementPath path, ObjectGetOptions options) : this(null, path, options)
		{
		}

		public ManagementClass(string path, ObjectGetOptions options) : this(null, new ManagementPath(path), options)
		{
		}

		public ManagementClass(string scope, string path, ObjectGetOptions options)
			: this(new ManagementScope(scope), new ManagementPath(path), options)
		{
		}

		public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options) : base(scope, path, options)
		{
		}

		internal override CimData LoadFrom(CimRepository repo, CimNamespace ns)
		{
			var cls = ns.FindClass(Path.ClassName) ?? throw ManagementException.For(ManagementStatus.NotFound);
			var d = new CimData(cls) { IsClass = true, Server = repo.HostName, Namespace = ns.Name };
			foreach (var p in cls.AllProperties)
				if (p.Default != null) d.Values[p.Name] = CimValue.Copy(p.Default);
			return d;
		}

		public MethodDataCollection Methods => new MethodDataCollection(Data.Class);

		/// <summary>A new instance of the class, not yet on the host (Put adds it).</summary>
		public ManagementObject CreateInstance()
		{
			var cls = Data.Class;
			var d = new CimData(cls);
			foreach (var p in cls.AllProperties)
				if (p.Default != null) d.Values[p.Name] = CimValue.Copy(p.Default);
			var scope = EffectiveScope();
			var obj = new ManagementObject(scope, new ManagementPath { ClassName = cls.Name }, null);
			obj.data = d;
			return obj;
		}

		public ManagementObjectCollection GetInstances() => GetInstances(null);

		public ManagementObjectCollection GetInstances(EnumerationOptions options)
		{
			return new ManagementObjectSearcher(EffectiveScope(), new SelectQuery(Path.ClassName), options).Get();
		}

		public override object Clone()
		{
			var copy = new ManagementClass(Scope, Path, Options);
			return copy;
		}
	}
}
