/*
 * Owns three WMI management services for one ManagementScope and creates each lazily on first
 * access of Vsms, Vswms or Ims, then reuses it. Each service has its own lock object, so creating
 * one does not block access to the others. Dispose disposes only the services that were created,
 * taking the same locks as the getters so that it cannot overlap a creation in progress.
 */
using System;
using System.Management;
using LorreTro.Virtualization;

namespace LorreTro.Manager.Interfaces
{
    public class ManagementServices : IDisposable
    {
        private readonly object _syncVirtualSystemManagementService = new object();
        private readonly object _syncVirtualSwitchManagementService = new object();
        private readonly object _syncImageManagementService = new object();

        private VirtualSystemManagementService _virtualSystemManagementService;
        private VirtualSwitchManagementService _virtualSwitchManagementService;
        private ImageManagementService _imageManagementService;

        public ManagementServices(ManagementScope scope)
        {
            Scope = scope;
        }

        public ManagementScope Scope { get; }

        public VirtualSystemManagementService Vsms
        {
            get
            {
                lock (_syncVirtualSystemManagementService)
                {
                    // Checking and assigning inside the lock means that concurrent first calls
                    // create only one instance.
                    return _virtualSystemManagementService ?? (_virtualSystemManagementService = new VirtualSystemManagementService(Scope));
                }
            }
        }

        public VirtualSwitchManagementService Vswms
        {
            get
            {
                lock (_syncVirtualSwitchManagementService)
                {
                    return _virtualSwitchManagementService ?? (_virtualSwitchManagementService = new VirtualSwitchManagementService(Scope));
                }
            }
        }

        public ImageManagementService Ims
        {
            get
            {
                lock (_syncImageManagementService)
                {
                    return _imageManagementService ?? (_imageManagementService = new ImageManagementService(Scope));
                }
            }
        }

        /// <summary>
        /// Scope is not disposed here; only the services built on it are.
        /// </summary>
        public void Dispose()
        {
            lock (_syncVirtualSystemManagementService)
            {
                _virtualSystemManagementService?.Dispose();
            }
            lock (_syncVirtualSwitchManagementService)
            {
                _virtualSwitchManagementService?.Dispose();
            }
            lock (_syncImageManagementService)
            {
                _imageManagementService?.Dispose();
            }
        }
    }
}
