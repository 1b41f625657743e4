using System;
using System.Management.Instrumentation;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// System.Management.Instrumentation.InstanceNotFoundException (a WMI instance that is not
    /// there) is in System.Core of the .NET Framework but not of Mono, where any method that names
    /// it fails to compile. These keep its name out of the callers: a catch tests the type by its
    /// name, and only a throw compiles the method that makes one. The one copy for every part.
    /// </summary>
    public static class InstanceNotFound
    {
        private const string TypeName = "System.Management.Instrumentation.InstanceNotFoundException";

        public static Exception Create(string message)
        {
            return new InstanceNotFoundException(message);
        }

        public static bool Is(Exception exception)
        {
            return exception?.GetType().FullName == TypeName;
        }
    }
}
