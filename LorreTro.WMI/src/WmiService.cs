using System;
using System.Management;
using LorreTro.Helpers;
using LorreTro.WMI.Exceptions;

namespace LorreTro.WMI
{
    /// <summary>
    /// Windows services of a host, read from Win32_Service.
    /// </summary>
    public class WmiService
    {
        /// <summary>
        /// Win32_Service.State, without its spaces.
        /// </summary>
        public enum ServiceState
        {
            Unknown = 0,
            Stopped = 1,
            StartPending = 2,
            StopPending = 3,
            Running = 4,
            ContinuePending = 5,
            PausePending = 6,
            Paused = 7
        }

        private readonly ManagementScope _scope;

        public WmiService(ManagementScope scope)
        {
            _scope = scope.GetScope(WmiConnectionType.CimV2);
        }

        /// <exception cref="ServiceNotFoundException">The host has no service of that name.</exception>
        public ServiceState GetState(string serviceName)
        {
            using (var service = _scope.GetFirstOrDefaultWmiObject("Win32_Service", $"Name = '{serviceName.EscapePath()}'"))
            {
                if (null == service)
                    throw new ServiceNotFoundException(serviceName);
                return GetState(service);
            }
        }

        public static ServiceState GetState(ManagementBaseObject service)
        {
            var state = service.TryGetPropertyValue<string>("State");
            return Enum.TryParse(state?.Replace(" ", string.Empty), true, out ServiceState result) ? result : ServiceState.Unknown;
        }
    }
}
