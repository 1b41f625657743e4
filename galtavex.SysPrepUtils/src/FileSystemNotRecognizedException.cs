/*
 * Defines a WindowsNotFoundException subtype like the boot-volume one, but its message constructor
 * reports ErrorCode.FileSystemNotRecognized instead of WindowsNotFound.
 */
using System;
using System.Runtime.Serialization;
using LorreTro.Virtualization.Exceptions;

namespace LorreTro.SysPrepUtils
{
    [Serializable]
    public class FileSystemNotRecognizedException : WindowsNotFoundException
    {
        public FileSystemNotRecognizedException(string error)
            : base(new ErrorInfo(ErrorCode.FileSystemNotRecognized, "Error", error))
        {
        }
        /// <summary>
        /// Serialization constructor; the base class rebuilds the instance when it is deserialized.
        /// </summary>
        public FileSystemNotRecognizedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
