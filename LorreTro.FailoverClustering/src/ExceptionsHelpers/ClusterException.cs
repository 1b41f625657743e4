using System;
using System.ComponentModel;

namespace LorreTro.FailoverClustering.ExceptionsHelpers
{
    /// <summary>
    /// A failure the cluster reports; <see cref="ErrorCode"/> is its Win32 error (0 when the
    /// cause is another exception).
    /// </summary>
    [Serializable]
    public class ClusterException : Exception
    {
        public ClusterException(string message, Exception innerException = null) : base(message, innerException)
        {
        }

        public ClusterException(int errorCode, string operation)
            : base(string.Format("{0} failed ({1}): {2}", operation, errorCode, new Win32Exception(errorCode).Message))
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    /// <summary>
    /// Any other failure met while talking to the cluster, kept as the inner exception.
    /// </summary>
    [Serializable]
    public class ClusterDefaultException : ClusterException
    {
        public ClusterDefaultException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }

    /// <summary>
    /// The node, role or resource named is not in the cluster.
    /// </summary>
    [Serializable]
    public class ClusterObjectNotFoundException : ClusterException
    {
        public ClusterObjectNotFoundException(string message, Exception innerException = null) : base(message, innerException)
        {
        }

        public ClusterObjectNotFoundException(int errorCode, string operation) : base(errorCode, operation)
        {
        }
    }
}
