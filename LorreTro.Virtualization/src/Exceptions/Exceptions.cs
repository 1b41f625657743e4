/*
 * Two serializable exceptions for virtual machine operations. VmNotFoundException records which VM
 * was not found, by id, name or both, and on which server, and builds its message from the
 * identifiers it was given. KvpInvalidOperationException carries a KvpFailReason, and a helper
 * turns an OperationalStatus into readable text. Each class writes its extra fields in
 * GetObjectData under the property names and reads them back under the same names in its protected
 * serialization constructor.
 */
using System;
using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization.Exceptions
{
	[Serializable]
	public class VmNotFoundException : Exception
	{
		/// <summary>
		/// The message has to be built by a static method because the base constructor runs before
		/// this body assigns any fields.
		/// </summary>
		public VmNotFoundException(Guid vmId, string vmName, string server, Exception ex = null)
			: base(FormatErrorMessage(vmId, vmName, server), ex)
		{
			VmId = vmId;
			VmName = vmName;
			Server = server;
		}

		/// <summary>
		/// A null name marks the name as unknown. The overload below uses Guid.Empty in the same
		/// way for an unknown id.
		/// </summary>
		public VmNotFoundException(Guid vmId, string server) : this(vmId, null, server)
		{
		}

		public VmNotFoundException(string vmName, string server) : this(Guid.Empty, vmName, server)
		{
		}

		private static string FormatErrorMessage(Guid vmId, string vmName, string server)
		{
			// Every constructor passes through this check, so a null server throws
			// ArgumentNullException before the exception object is ever created.
			if (server == null) throw new ArgumentNullException(nameof(server));

			// The most specific message is chosen first. For example, a real id with a null name
			// skips this branch and uses the id-only format.
			if (Guid.Empty != vmId && vmName != null)
				return string.Format("Can't find VM with id: '{0}' and name '{1}' on '{2}'",
					vmId,
					vmName,
					server);
			if (Guid.Empty != vmId)
				return string.Format("Can't find VM with id: '{0}' on '{1}'",
					vmId,
					server);
			if (vmName != null)
				return string.Format("Can't find VM with name: '{0}' on '{1}'",
					vmName,
					server);
			// This is reached only when the id is Guid.Empty and the name is null.
			return string.Format("Can't find <<Unknown>> VM on '{0}'",
				server);
		}

		public Guid VmId { get; }
		public string VmName { get; }
		public string Server { get; }

		protected VmNotFoundException(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			// These keys must match the names written in GetObjectData below, or deserialization
			// fails.
			VmId = (Guid) info.GetValue(nameof(VmId), typeof(Guid));
			VmName = (string) info.GetValue(nameof(VmName), typeof(string));
			Server = (string) info.GetValue(nameof(Server), typeof(string));
		}

		public override void GetObjectData(
			System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(nameof(VmId), VmId);
			info.AddValue(nameof(VmName), VmName);
			info.AddValue(nameof(Server), Server);
		}
	}

	[Serializable]
	public class KvpInvalidOperationException : Exception
	{
		internal KvpInvalidOperationException(KvpFailReason reason, string message)
			: base(message)
		{
			Reason = reason;
		}

		/// <summary>
		/// This returns an empty string for Ok. For unlisted statuses it returns the enum name.
		/// </summary>
		internal static string GetOperationalStatusMessage(OperationalStatus operationalStatus)
		{
			var msg = string.Empty;

			switch (operationalStatus)
			{
				case OperationalStatus.Ok:
					break;
				case OperationalStatus.Degraded:
					msg = "The service is operating normally but the guest service negotiated a compatible communications protocol version";
					break;
				case OperationalStatus.NonRecoverableError:
					msg = "The guest does not support a compatible protocol version";
					break;
				case OperationalStatus.NoContact:
					msg = "The guest service is not installed or has not yet been contacted";
					break;
				case OperationalStatus.LostCommunication:
					msg = "The guest service is no longer responding normally";
					break;
				default:
					msg = operationalStatus.ToString();
					break;
			}
			return msg;
		}

		public KvpFailReason Reason { get; }

		protected KvpInvalidOperationException(
		   System.Runtime.Serialization.SerializationInfo info,
		   System.Runtime.Serialization.StreamingContext context)
		   : base(info, context)
		{
			// The reason is read back under the same key that GetObjectData writes.
			Reason = (KvpFailReason)info.GetValue(nameof(Reason), typeof(KvpFailReason));
		}

		public override void GetObjectData(
			System.Runtime.Serialization.SerializationInfo info, 
			System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(nameof(Reason), Reason);
		}
	}
}
