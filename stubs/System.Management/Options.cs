// Stands in for System.Management (the Windows WMI service, with a Hyper-V host behind it):
// connection and operation options. The host reads none of them except the user name (a user
// name on a local connection is refused as Windows refuses it).
using System.Collections.Specialized;
using System.Security;

namespace System.Management
{
	public class ManagementNamedValueCollection : NameObjectCollectionBase
	{
		public object this[string name] => BaseGet(name);

		public void Add(string name, object value)
		{
			BaseRemove(name);
			BaseAdd(name, value);
		}

		public void Remove(string name) => BaseRemove(name);

		public void RemoveAll() => BaseClear();

		public ManagementNamedValueCollection Clone()
		{
			var copy = new ManagementNamedValueCollection();
			foreach (string key in BaseGetAllKeys()) copy.Add(key, BaseGet(key));
			return copy;
		}
	}

	public abstract class ManagementOptions : ICloneable
	{
		public static readonly TimeSpan InfiniteTimeout = TimeSpan.MaxValue;

		private ManagementNamedValueCollection context;

		internal ManagementOptions() : this(null, InfiniteTimeout)
		{
		}

		internal ManagementOptions(ManagementNamedValueCollection context, TimeSpan timeout)
		{
			this.context = context;
			Timeout = timeout;
		}

		public ManagementNamedValueCollection Context
		{
			get => context ?? (context = new ManagementNamedValueCollection());
			set => context = value?.Clone();
		}

		public TimeSpan Timeout { get; set; }

		public abstract object Clone();

		internal ManagementNamedValueCollection CloneContext() => context?.Clone();
	}

	public class ConnectionOptions : ManagementOptions
	{
		// Named as on Windows: the suite reads the password from this field by reflection.
		private SecureString securePassword;

		public ConnectionOptions() : base(null, InfiniteTimeout)
		{
			Impersonation = ImpersonationLevel.Impersonate;
			Authentication = AuthenticationLevel.Unchanged;
		}

		public ConnectionOptions(string locale, string username, string password, string authority,
			ImpersonationLevel impersonation, AuthenticationLevel authentication, bool enablePrivileges,
			ManagementNamedValueCollection context, TimeSpan timeout) : base(context, timeout)
		{
			Locale = locale;
			Username = username;
			Password = password;
			Authority = authority;
			Impersonation = impersonation;
			Authentication = authentication;
			EnablePrivileges = enablePrivileges;
		}

		public ConnectionOptions(string locale, string username, SecureString password, string authority,
			ImpersonationLevel impersonation, AuthenticationLevel authentication, bool enablePrivileges,
			ManagementNamedValueCollection context, TimeSpan timeout) : base(context, timeout)
		{
			Locale = locale;
			Username = username;
			SecurePassword = password;
			Authority = authority;
			Impersonation = impersonation;
			Authentication = authentication;
			EnablePrivileges = enablePrivileges;
		}

		public string Locale { get; set; }
		public string Username { get; set; }
		public string Authority { get; set; }
		public ImpersonationLevel Impersonation { get; set; }
		public AuthenticationLevel Authentication { get; set; }
		public bool EnablePrivileges { get; set; }

		public string Password
		{
			set
			{
				if (value == null)
				{
					securePassword = null;
					return;
				}
				var s = new SecureString();
				foreach (char c in value) s.AppendChar(c);
				s.MakeReadOnly();
				securePassword = s;
			}
		}

		public SecureString SecurePassword
		{
			set => securePassword = value?.Copy();
		}

		public override object Clone()
		{
			var copy = new ConnectionOptions(Locale, Username, (SecureString)null, Authority, Impersonation,
				Authentication, EnablePrivileges, CloneContext(), Timeout);
			copy.securePassword = securePassword?.Copy();
			return copy;
		}
	}

	public class EnumerationOptions : ManagementOptions
	{
		public EnumerationOptions() : this(null, InfiniteTimeout, 1, true, true, false, false, false, false, false)
		{
		}

		public EnumerationOptions(ManagementNamedValueCollection context, TimeSpan timeout, int blockSize,
			bool rewindable, bool returnImmediatley, bool useAmendedQualifiers, bool ensureLocatable,
			bool prototypeOnly, bool directRead, bool enumerateDeep) : base(context, timeout)
		{
			BlockSize = blockSize;
			Rewindable = rewindable;
			ReturnImmediately = returnImmediatley;
			UseAmendedQualifiers = useAmendedQualifiers;
			EnsureLocatable = ensureLocatable;
			PrototypeOnly = prototypeOnly;
			DirectRead = directRead;
			EnumerateDeep = enumerateDeep;
		}

		public int BlockSize { get; set; }
		public bool Rewindable { get; set; }
		public bool ReturnImmediately { get; set; }
		public bool UseAmendedQualifiers { get; set; }
		public bool EnsureLocatable { get; set; }
		public bool PrototypeOnly { get; set; }
		public bool DirectRead { get; set; }
		public bool EnumerateDeep { get; set; }

		public override object Clone()
		{
			return new EnumerationOptions(CloneContext(), Timeout, BlockSize, Rewindable, ReturnImmediately,
				UseAmendedQualifiers, EnsureLocatable, PrototypeOnly, DirectRead, EnumerateDeep);
		}
	}

	public class EventWatcherOptions : ManagementOptions
	{
		public EventWatcherOptions() : this(null, InfiniteTimeout, 1)
		{
		}

		public EventWatcherOptions(ManagementNamedValueCollection context, TimeSpan timeout, int blockSize)
			: base(context, timeout)
		{
			BlockSize = blockSize;
		}

		public int BlockSize { get; set; }

		public override object Clone() => new EventWatcherOptions(CloneContext(), Timeout, BlockSize);
	}

	public class InvokeMethodOptions : ManagementOptions
	{
		public InvokeMethodOptions() : this(null, InfiniteTimeout)
		{
		}

		public InvokeMethodOptions(ManagementNamedValueCollection context, TimeSpan timeout) : base(context, timeout)
		{
		}

		public override object Clone() => new InvokeMethodOptions(CloneContext(), Timeout);
	}

	public class PutOptions : ManagementOptions
	{
		public PutOptions() : this(null, InfiniteTimeout, false, PutType.UpdateOrCreate)
		{
		}

		public PutOptions(ManagementNamedValueCollection context) : this(context, InfiniteTimeout, false, PutType.UpdateOrCreate)
		{
		}

		public PutOptions(ManagementNamedValueCollection context, TimeSpan timeout, bool useAmendedQualifiers, PutType putType)
			: base(context, timeout)
		{
			UseAmendedQualifiers = useAmendedQualifiers;
			Type = putType;
		}

		public bool UseAmendedQualifiers { get; set; }
		public PutType Type { get; set; }

		public override object Clone() => new PutOptions(CloneContext(), Timeout, UseAmendedQualifiers, Type);
	}

	public class DeleteOptions : ManagementOptions
	{
		public DeleteOptions() : this(null, InfiniteTimeout)
		{
		}

		public DeleteOptions(ManagementNamedValueCollection context, TimeSpan timeout) : base(context, timeout)
		{
		}

		public override object Clone() => new DeleteOptions(CloneContext(), Timeout);
	}

	public class ObjectGetOptions : ManagementOptions
	{
		public ObjectGetOptions() : this(null, InfiniteTimeout, false)
		{
		}

		public ObjectGetOptions(ManagementNamedValueCollection context) : this(context, InfiniteTimeout, false)
		{
		}

		public ObjectGetOptions(ManagementNamedValueCollection context, TimeSpan timeout, bool useAmendedQualifiers)
			: base(context, timeout)
		{
			UseAmendedQualifiers = useAmendedQualifiers;
		}

		public bool UseAmendedQualifiers { get; set; }

		public override object Clone() => new ObjectGetOptions(CloneContext(), Timeout, UseAmendedQualifiers);
	}
}
