/*
 * Exception thrown when a WMI connection fails, carrying an optional cluster name in its message
 * and an optional inner exception.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace LorreTro.FailoverClustering.WmiHelpers
{
    [Serializable]
    internal class UnableToConnectToWmiException : Exception
    { 
        /// <summary>
        /// Serialization constructor, used when an instance is deserialized.
        /// </summary>
        protected UnableToConnectToWmiException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public UnableToConnectToWmiException() : this(string.Empty, null)
        { }

        public UnableToConnectToWmiException(string clusterName) : this(clusterName, null)
        { }

        /// <summary>
        /// A null or empty name gives the generic message, and otherwise the name is appended. For
        /// example, "CL1" gives "Unable to connect to WMI of cluster: CL1". The other public
        /// constructors forward here with a null inner exception.
        /// </summary>
        public UnableToConnectToWmiException(string clusterName, Exception innerException)
            : base(string.IsNullOrEmpty(clusterName)
                             ? "Unable to connect to WMI"
                             : string.Format("Unable to connect to WMI of cluster: {0}"
                             , clusterName), innerException)
        { }
    }
}
