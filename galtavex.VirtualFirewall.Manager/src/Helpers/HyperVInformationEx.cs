/*
 * Extends HyperVInformation for one Hyper-V host, adding WMI discovery of its virtual machines and
 * a list of overloaded resource types. The VM list itself lives in the HostsMonitoring parent.
 * UpdateVMList builds fresh VMInformationEx objects from WMI and hands them to the parent's
 * HostsVMs, and the lookup members read from that same list. OverloadResources is guarded by a
 * lock and hands out copies.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Security;
using System.Threading;
using LorreTro.CommonHelpers;
using System.Globalization;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;

namespace LorreTro.VirtualFirewall.Helpers
{
    internal class HyperVInformationEx : HyperVInformation
    {
        /// <summary>
        /// Static, so one lock object is shared by every instance of this class.
        /// </summary>
        private static object syncOverloadResources = new object();
        private List<RulesManagement.ResourceType> overloadResources = new List<RulesManagement.ResourceType>();
        private HostsMonitoring hostMonitors;

        public HyperVInformationEx(string name) : this(null, name) 
        {
        }

        public HyperVInformationEx(HostsMonitoring parent, string name)
            : this(parent, name, null, null)
        {        
        }

        /// <summary>
        /// Stores the parent that VMList, UpdateVMList, FindVMById, GetAllVMList and
        /// GetOverloadVMResources all delegate to. The single-argument constructor passes null
        /// here.
        /// </summary>
        public HyperVInformationEx(HostsMonitoring parent, string name, string login, SecureString password) : base(name, login, password)
        {
            hostMonitors = parent;
        }

        internal AllVMList VMList
        {
            get 
            {
                return hostMonitors.HostsVMs;
            }
        }

        #region VMList functions

        #region UpdateVMList
        
        internal void UpdateVMList()
        {
            try
            {
                ManagementScope managementScope = GetVirtualizationV2Scope();

                // Selects Msvm_ComputerSystem rows from the V2 virtualization scope, leaving out
                // any row whose OnTimeInMilliseconds is null.
                ObjectQuery query = new ObjectQuery("SELECT * FROM Msvm_ComputerSystem WHERE OnTimeInMilliseconds != NULL");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    using (ManagementObjectCollection collection = searcher.Get())
                    {
                        List<VMInformationEx> hyperVVMs = new List<VMInformationEx>();
                        foreach (ManagementObject virtualMachine in collection)
                        {
                            hyperVVMs.Add(new VMInformationEx(virtualMachine, this));
                        }

                        // The whole list found in this pass is passed in one call, together with
                        // this host instance.
                        hostMonitors.HostsVMs.UpdateVMList(this, hyperVVMs);
                    }
                }
            }
            catch (ManagementException me)
            {
                // A WMI query failure is only logged as a warning, and the method returns
                // normally.
                Logger.Write(string.Format(CultureInfo.InvariantCulture, "UpdateVMList Management Exception: {0}", me.Message), "Diagnostic", System.Diagnostics.TraceEventType.Warning);
            }
            catch (Exception ex)
            {
                // A ThreadAbortException is rethrown rather than handled here. Other errors go to
                // WMIHelper.HandleGetScopeException, and only when that returns false are they
                // passed on to ExceptionPolicy.
                if (ex is ThreadAbortException)
                {
                    throw;
                }

                if (!(WMIHelper.HandleGetScopeException(ex, string.Format(CultureInfo.InvariantCulture, "GetVMList can't connect to: {0}", Name))))
                {
                    ExceptionPolicy.HandleException(ex);
                }
            }
        }

        internal VMInformationEx FindVMById(Guid vmId)
        {
            return hostMonitors.HostsVMs.FindVMById(vmId);
        }

        #endregion

        internal List<VMInformationEx> GetAllVMList()
        {
            return hostMonitors.HostsVMs.GetAllVMList();
        }
        #endregion

        #region Enums
        public List<LorreTro.RulesManagement.ResourceType> OverloadResources
        {
            get 
            {
                // Builds and returns a new list under the lock, so callers can iterate or change
                // it without touching the stored list.
                lock (syncOverloadResources)
                {
                    List<LorreTro.RulesManagement.ResourceType> os = new List<LorreTro.RulesManagement.ResourceType>();
                    foreach (LorreTro.RulesManagement.ResourceType o in overloadResources)
                    {
                        os.Add(o);
                    }
                    return os;
                }
            }
            set 
            {
                lock (syncOverloadResources)
                {
                    // Keeps the reference passed in rather than a copy of it.
                    overloadResources = value;
                }
            }
        }
        #endregion

        public List<LorreTro.RulesManagement.ResourceType> GetOverloadVMResources(Guid id)
        {
            return hostMonitors.GetOverloadVMResources(id);
        }
    }
}
