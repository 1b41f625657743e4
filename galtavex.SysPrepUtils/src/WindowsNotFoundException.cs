/*
 * Abstract serializable exception base that subclasses build from an ErrorInfo or restore from
 * serialized data, passing both to LorreTroException.
 */
using System;
using System.Runtime.Serialization;
using LorreTro.Virtualization.Exceptions;

namespace LorreTro.SysPrepUtils
{
	[Serializable]
	public abstract class WindowsNotFoundException : LorreTroException
	{
		protected WindowsNotFoundException(ErrorInfo error) :base(error) { }

		/// <summary>
		/// Derived exceptions chain to this constructor so that they can be rebuilt during
		/// deserialization.
		/// </summary>
		protected WindowsNotFoundException(SerializationInfo info, StreamingContext context) :base(info, context){	}
		
    }	
}
