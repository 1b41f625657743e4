/*
 * Watches Hyper-V virtual machine creation, deletion and modification through a WMI event
 * subscription and passes relevant changes to a callback. StartWatcher builds a polled WQL query
 * against the virtualization v2 scope and hooks the event handler. The handler wraps each event's
 * TargetInstance, together with the shared Hyper-V information, into a change record. StopWatcher
 * clears the callback before stopping, and Dispose releases the watcher if it is still held.
 */
#region Using Directives

using System;
using System.Management;

using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.Watchers;

using LorreTro.VirtualFirewall.Helpers;

#endregion

namespace LorreTro.VirtualFirewall.Watchers
{
    internal class VMComputerSystemWatcher : IWatcher, IDisposable
    {
        #region Constructors
        public VMComputerSystemWatcher(HyperVInformationEx hvInfo, VMComputerSystemUpdated callback)
        {
            this.hvInfo = hvInfo;
            this.callback = callback;
        }
        #endregion

        #region Private members
        private HyperVInformationEx hvInfo;
        private ManagementEventWatcher managementWatcher;
        private VMComputerSystemUpdated callback;
        #endregion

        #region Private events handlers
        /// <summary>
        /// Runs on the WMI delivery thread and returns early when the event or the callback is
        /// missing.
        /// </summary>
        private void managementWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (e.NewEvent != null && this.callback != null)
            {
                // The change record is built from the target instance inside this block, before
                // the instance is disposed.
                using (ManagementBaseObject targetInstance = (ManagementBaseObject)e.NewEvent["TargetInstance"])
                {
                    if (targetInstance["OnTimeInMilliseconds"] != null) // Required for real updates (e.g. when vm added, state changed), in other case some double notifying
                    {
                        VMComputerSystemChangesInfo changes = new VMComputerSystemChangesInfo();
                        // The operation is read from the event object itself, not from the target
                        // instance.
                        changes.Operation = CommonHelper.GetWMIOperation(e.NewEvent);
                        VMInformationEx vmInfo = new VMInformationEx(targetInstance, hvInfo);
                        changes.VMInfo = vmInfo;

                        this.callback(changes);
                    }
                }
            }
        }

        #endregion

        #region IWatcher Members
        public void StartWatcher()
        {
            // WITHIN 10 makes WMI poll for changes every 10 seconds, so notifications can lag by
            // up to that interval.
            WqlEventQuery qEventQ = new WqlEventQuery("SELECT * FROM __InstanceOperationEvent "
                                                      + " WITHIN 10 "
                                                      + "WHERE (__CLASS='__InstanceCreationEvent' OR __CLASS='__InstanceDeletionEvent' OR __CLASS='__InstanceModificationEvent') "
                                                      + "AND TargetInstance ISA 'Msvm_ComputerSystem'");
            this.managementWatcher = new ManagementEventWatcher(qEventQ);
            // The scope is assigned before Start so the subscription targets the virtualization
            // namespace.
            this.managementWatcher.Scope = hvInfo.GetVirtualizationV2Scope();
            this.managementWatcher.EventArrived += new EventArrivedEventHandler(managementWatcher_EventArrived);
            this.managementWatcher.Start();
        }

        public void StopWatcher()
        {
            try
            {
                // Clearing the callback first makes the handler ignore any events that are still
                // being delivered.
                this.callback = null;
                this.managementWatcher.Stop();
                this.managementWatcher.Dispose();
                this.managementWatcher = null;
            }
            catch
            {
            }
        }
        #endregion

        #region IDisposable Members

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When called from the finalizer, disposing is false and the managed watcher is left
        /// alone. The disposed flag turns repeated calls into no-ops.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this.disposed)
            {
                if (disposing && this.managementWatcher != null)
                {
                    this.managementWatcher.Dispose();

                    this.managementWatcher = null;
                }

                this.disposed = true;
            }
        }

        ~VMComputerSystemWatcher()
        {
            Dispose(false);
        }

        #endregion

        #region Public types
        /// <summary>
        /// Carries one change to the callback.
        /// </summary>
        public class VMComputerSystemChangesInfo
        {
            public CommonHelper.WMIOperation Operation { get; set; }
            public VMInformationEx VMInfo { get; set; }
        }

        internal delegate void VMComputerSystemUpdated(VMComputerSystemChangesInfo changes);

        #endregion
    }
}
