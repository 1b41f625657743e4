using System;

namespace LorreTro.Virtualization.Exceptions
{
	/// <summary>
	/// An argument the virtualization operation does not accept (e.g. a migration type it has no
	/// operation for).
	/// </summary>
	[Serializable]
	public class VirtualizationInvalidArgumentException : ArgumentException
	{
		public VirtualizationInvalidArgumentException()
			: base("The argument is not valid for the virtualization operation")
		{
		}
	}
}
