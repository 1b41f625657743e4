/*
 * Defines a WindowsNotFoundException subtype that wraps the caller's message in an ErrorInfo with
 * ErrorCode.WindowsNotFound and the label "Error".
 */
using System;
using System.Runtime.Serialization;
using LorreTro.Virtualization.Exceptions;

namespace LorreTro.SysPrepUtils
{
    [Serializable]
    public class BootOrSystemVolumeNotFoundException : WindowsNotFoundException
    {
        public BootOrSystemVolumeNotFoundException(string error)
            : base(new ErrorInfo(ErrorCode.WindowsNotFound, "Error", error))
        {
        }
        /// <summary>
        /// Deserialization constructor; the base class rebuilds the state from the serialized data.
        /// </summary>
        public BootOrSystemVolumeNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
