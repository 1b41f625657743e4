/*
 * Exception, derived from WindowsNotFoundException, that carries ErrorCode.FileSystemNotRecognized
 * in its ErrorInfo.
 */
using System;
using System.Runtime.Serialization;
using LorreTro.Virtualization.Exceptions;

namespace LorreTro.Virtualization.SysPrepUtils
{
    [Serializable]
    public class FileSystemNotRecognizedException : WindowsNotFoundException
    {
        /// <summary>
        /// Passes "Error" followed by the given text as the ErrorInfo's strings.
        /// </summary>
        public FileSystemNotRecognizedException(string error)
            : base(new ErrorInfo(ErrorCode.FileSystemNotRecognized, new string[] { "Error", error }))
        {
        }

        /// <summary>
        /// Lets the Serializable exception be rebuilt by deserialization.
        /// </summary>
        public FileSystemNotRecognizedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
