// Stands in for System.Management (the Windows WMI service, with a Hyper-V host behind it):
// a connection to one namespace of one host. Connect finds the host's repository (see
// HostDirectory) and its namespace, failing as Windows does.
using System.Runtime.InteropServices;

namespace System.Management
{
	public class ManagementScope : ICloneable
	{
		private ManagementPath path;
		private ConnectionOptions options;
		private CimRepository repository;
		private string connectedTo;

		public ManagementScope() : this(new ManagementPath(ManagementPath.DefaultPath.Path), null)
		{
		}

		public ManagementScope(string path) : this(new ManagementPath(path), null)
		{
		}

		public ManagementScope(string path, ConnectionOptions options) : this(new ManagementPath(path), options)
		{
		}

		public ManagementScope(ManagementPath path) : this(path, null)
		{
		}

		public ManagementScope(ManagementPath path, ConnectionOptions options)
		{
			this.path = path?.Clone() ?? new ManagementPath(ManagementPath.DefaultPath.Path);
			this.options = (ConnectionOptions)options?.Clone() ?? new ConnectionOptions();
		}

		public ManagementPath Path
		{
			get => path;
			set => path = value?.Clone() ?? new ManagementPath(ManagementPath.DefaultPath.Path);
		}

		public ConnectionOptions Options
		{
			get => options;
			set => options = (ConnectionOptions)value?.Clone() ?? new ConnectionOptions();
		}

		public bool IsConnected => repository != null && connectedTo == Target;

		public void Connect()
		{
			string server = path.Server;
			// Windows refuses a user name on a connection to the local machine.
			if (!string.IsNullOrEmpty(options.Username) && HostDirectory.IsLocalName(server))
				throw ManagementException.For(ManagementStatus.LocalCredentials);
			var repo = HostDirectory.Get(server);
			repo.Namespace(NamespaceName);
			repository = repo;
			connectedTo = Target;
		}

		public ManagementScope Clone()
		{
			var copy = new ManagementScope(path, options);
			copy.repository = repository;
			copy.connectedTo = connectedTo;
			return copy;
		}

		object ICloneable.Clone() => Clone();

		public override string ToString() => path.Path;

		private string Target => path.Server + "|" + NamespaceName;

		internal string NamespaceName
		{
			get
			{
				string ns = path.NamespacePath;
				return string.IsNullOrEmpty(ns) ? ManagementPath.DefaultPath.NamespacePath : ns;
			}
		}

		/// <summary>The repository and namespace, connecting first if need be.</summary>
		internal CimRepository Repository
		{
			get
			{
				if (!IsConnected) Connect();
				return repository;
			}
		}

		internal CimNamespace Namespace => Repository.Namespace(NamespaceName);

		/// <summary>A scope for another server/namespace that keeps these options.</summary>
		internal ManagementScope For(string server, string nspace)
		{
			var p = new ManagementPath { Server = string.IsNullOrEmpty(server) ? path.Server : server, NamespacePath = string.IsNullOrEmpty(nspace) ? NamespaceName : nspace };
			var scope = new ManagementScope(p, options);
			if (repository != null)
			{
				// The same host under another name (its computer name for localhost) keeps the connection.
				try
				{
					if (ReferenceEquals(HostDirectory.Get(p.Server), repository) && repository.FindNamespace(scope.NamespaceName) != null)
					{
						scope.repository = repository;
						scope.connectedTo = scope.Target;
					}
				}
				catch (COMException)
				{
				}
			}
			return scope;
		}
	}
}
