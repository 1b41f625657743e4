using System;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// System.Management.Instrumentation.InstanceNotFoundException (a WMI instance that is not
    /// there) is in System.Core of the .NET Framework but not of Mono, where a method that names
    /// it, even in a type test, cannot be compiled at run time. Callers test the type by its name.
    /// </summary>
    internal static class InstanceNotFound
    {
        private const string TypeName = "System.Management.Instrumentation.InstanceNotFoundException";

        internal static bool Is(Exception exception)
        {
            return exception?.GetType().FullName == TypeName;
        }
    }
}
