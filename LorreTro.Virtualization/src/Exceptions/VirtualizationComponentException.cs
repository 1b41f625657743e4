using System;

namespace LorreTro.Virtualization.Exceptions
{
	/// <summary>
	/// A guest integration component (e.g. Msvm_ShutdownComponent) that the VM lacks or that is
	/// not enabled.
	/// </summary>
	[Serializable]
	public class VirtualizationComponentException : Exception
	{
		public enum ComponentError
		{
			NotFound,
			NotEnabled
		}

		public VirtualizationComponentException(ComponentError error)
			: base(error == ComponentError.NotFound
				? "The integration component is not found"
				: "The integration component is not enabled")
		{
			Error = error;
		}

		public ComponentError Error { get; }
	}
}
