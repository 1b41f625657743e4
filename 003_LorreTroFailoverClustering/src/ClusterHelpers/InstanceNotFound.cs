using System;
using System.Management.Instrumentation;

namespace LorreTro.FailoverClustering.ClusterHelpers
{
    /// <summary>
    /// System.Management.Instrumentation.InstanceNotFoundException (a WMI instance that is not
    /// there) is in System.Core of the .NET Framework but not of Mono, where any method that names
    /// it fails to compile. Only a throw compiles the method that makes one.
    /// </summary>
    internal static class InstanceNotFound
    {
        internal static Exception Create(string message)
        {
            return new InstanceNotFoundException(message);
        }
    }
}
