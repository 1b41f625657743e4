using System.Linq;

namespace LorreTro.Virtualization
{
	/// <summary>
	/// One CIM_Error (Msvm_Error) instance a job or a method reports, given as CIM-XML text.
	/// </summary>
	public class CimError : XmlDocProperties
	{
		public CimError(string xml)
			: base(xml)
		{
			Message = GetNodeValue<string>("Message");
			MessageId = GetNodeValue<string>("MessageID");
			MessageArguments = GetNodeValue<string>("MessageArguments");
			ErrorType = GetNodeValue<ushort>("ErrorType");
			PerceivedSeverity = GetNodeValue<ushort>("PerceivedSeverity");
			ErrorSource = GetNodeValue<string>("ErrorSource");
			OwningEntity = GetNodeValue<string>("OwningEntity");
		}

		public string Message { get; }

		public string MessageId { get; }

		public string MessageArguments { get; }

		public ushort ErrorType { get; }

		public ushort PerceivedSeverity { get; }

		public string ErrorSource { get; }

		public string OwningEntity { get; }

		public override string ToString()
		{
			return Message;
		}

		/// <summary>
		/// None for no texts.
		/// </summary>
		public static CimError[] GetErrors(string[] errors)
		{
			return errors == null ? new CimError[0] : errors.Where(e => !string.IsNullOrEmpty(e)).Select(e => new CimError(e)).ToArray();
		}
	}
}
