using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using LorreTro.FailoverClustering.EventsHelpers;
using LorreTro.FailoverClustering.ExceptionsHelpers;
using LorreTro.Helpers;
using LorreTro.WMI;

namespace LorreTro.FailoverClustering.ClusterAdapters
{
    /// <summary>
    /// What the adapters of one kind of cluster object share: the connection, the handling of
    /// the cluster's events (none here) and the calls of the provider's methods.
    /// </summary>
    internal class AdapterBase
    {
        /// <summary>
        /// The Win32 errors of an object the cluster does not have (resource, group, node, network).
        /// </summary>
        private static readonly int[] NotFoundErrors = { 5007, 5013, 5042, 5045, 1168 };

        /// <summary>
        /// WBEM_E_CALL_CANCELLED: a subscription ended while its watcher was being torn down.
        /// </summary>
        private const int CallCancelled = unchecked((int)0x80041032);

        public AdapterBase(WmiAdapter wmiAdapter)
        {
            WmiAdapter = wmiAdapter;
        }

        protected WmiAdapter WmiAdapter { get; }

        protected ManagementScope Scope => WmiAdapter.Scope;

        /// <summary>
        /// Handles a cluster event about an object of the adapter's kind; false when it does not.
        /// </summary>
        public virtual bool ProcessEvent(EventObjectParameters eventObject, ManagementBaseObject newEvent)
        {
            return false;
        }

        public ClusterException ConvertException(ManagementException exception, string objectName)
        {
            if (exception.ErrorCode == ManagementStatus.NotFound)
                return new ClusterObjectNotFoundException(string.IsNullOrEmpty(objectName)
                    ? exception.Message
                    : "'{0}' is not found in the cluster".FormatString(objectName), exception);
            return new ClusterDefaultException(exception);
        }

        /// <summary>
        /// Null for a cancelled call, which tells nothing.
        /// </summary>
        public ClusterException ConvertException(COMException exception, string clusterName)
        {
            if (exception.ErrorCode == CallCancelled)
                return null;
            return new ClusterException("Cluster '{0}': {1}".FormatString(clusterName, exception.Message), exception);
        }

        /// <summary>
        /// The object of the class with that name (its key).
        /// </summary>
        /// <exception cref="ClusterObjectNotFoundException">There is none.</exception>
        protected ManagementObject GetObject(string className, string name)
        {
            var result = Scope.GetFirstOrDefaultWmiObject(className, "Name = '{0}'".FormatString((name ?? string.Empty).EscapePath()));
            if (result == null)
                throw new ClusterObjectNotFoundException("'{0}' is not found in the cluster".FormatString(name));
            return result;
        }

        /// <summary>
        /// Calls the method of the object with the parameters given as name, value pairs.
        /// </summary>
        /// <exception cref="ClusterException">The cluster answers with an error (ClusterObjectNotFoundException for a missing object).</exception>
        protected static void Invoke(ManagementObject target, string methodName, string objectName, params object[] parameters)
        {
            using (var inParams = target.RetryGetMethodParameters(methodName))
            {
                for (var i = 0; i + 1 < parameters.Length; i += 2)
                    inParams[(string)parameters[i]] = parameters[i + 1];
                using (var outParams = target.RetryInvokeMethod(methodName, inParams))
                {
                    var code = (int)outParams.GetReturnValue();
                    if (code == 0)
                        return;
                    var operation = "{0} of '{1}'".FormatString(methodName, objectName);
                    throw NotFoundErrors.Contains(code)
                        ? new ClusterObjectNotFoundException(code, operation)
                        : new ClusterException(code, operation);
                }
            }
        }
    }
}
