/*
 * Records which filter IDs belong to which virtual machine and holds the handle of an open
 * filtering engine session. AddFilterToList and RemoveFiltersFromList write the per-VM table, and
 * GetFiltersIDs and GetAllVMFilters read it, all under one lock object. Readers get copies, so
 * callers can keep and change the results without touching the shared table. InitFilterManager
 * opens the session. Dispose(true) clears filters and then closes the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using System.Collections.Generic;
using System.Threading;
using LorreTro.CommonHelpers;
using System.Runtime.CompilerServices;

namespace LorreTro.VirtualFirewall
{
    unsafe internal partial class FilterManager : IDisposable
    {
        //////////////////////////////////////////////////////////////
        /// WFP
        private ushort* ServerName; // Network device running WFP
        /// <summary>
        /// Maps a VM id to the filter IDs added for it; every access goes through AddedFiltersSync.
        /// </summary>
        private Dictionary<Guid, List<ulong>> AddedFilters;
        private object AddedFiltersSync;

        /// <summary>
        /// Null means no session is open; ReleaseResources and CloseWFPEngine both check it and
        /// reset it after closing.
        /// </summary>
        private void* m_FWPEngineHandle = null;

        Logger* m_pLogger = null;

        public FilterManager(
            Logger* pLogger, 
            string serverName )
        {
            m_FWPEngineHandle = null;
            m_pLogger = pLogger;
            m_FWPEngineHandle = null;

            AddedFiltersSync = new object();
            AddedFilters = new Dictionary<Guid, List<ulong>>();
        }

        /// <summary>
        /// ClearFilters runs while the engine handle is still open, and only afterwards is the
        /// session closed.
        /// </summary>
        private void ReleaseResources()
        {
            ClearFilters();

            if ( m_FWPEngineHandle != null )
            {
                NativeMethods.FwpmEngineClose0( m_FWPEngineHandle );
                m_FWPEngineHandle = null;
            }
        }

        public List<ulong> GetFiltersIDs(Guid vmId)
        {
            List<ulong> listIndices = new List<ulong>();
            // Reads AddedFilters under AddedFiltersSync. An unknown VM id yields an empty
            // list, never null.
            Monitor.Enter(AddedFiltersSync);
            if (AddedFilters.ContainsKey(vmId))
            {
                // A copy is returned so later additions for the VM do not show up in the caller's
                // list.
                listIndices = new List<ulong>(AddedFilters[vmId]);
            }
            Monitor.Exit(AddedFiltersSync);
            return listIndices;
        }

        public Dictionary<Guid, List<ulong>> GetAllVMFilters()
        {
            Monitor.Enter(AddedFiltersSync);

            // The dictionary and each per-VM list are copied, so callers do not share the live
            // lists.
            Dictionary<Guid, List<ulong>> returnValue = new Dictionary<Guid, List<ulong>>();
            foreach (KeyValuePair<Guid, List<ulong>> entry in AddedFilters)
            {
                returnValue[entry.Key] = new List<ulong>(entry.Value);
            }

            Monitor.Exit(AddedFiltersSync);

            return returnValue;
        }

        public bool InitFilterManager()
        {
            // A false result here is what makes StartFirewall skip the policy reload.
            if (!InitWPFEngine(true))
            {
                return false;
            }

            return true;
        }

        /////////////////////////////////////////////////////////////////////////////
        /// Internal functions
        ///

        //Close open WFP Engine session
        void CloseWFPEngine()
        {
            if ( m_FWPEngineHandle != null )
            {
                NativeMethods.FwpmEngineClose0( m_FWPEngineHandle );
                m_FWPEngineHandle = null;
            }
        }


        /// <summary>
        /// The list is created on the first filter for a VM, and IDs are appended without duplicate
        /// checks: adding 5, then 7, then 5 for one VM leaves [5, 7, 5].
        /// </summary>
        private void AddFilterToList(Guid vmId, ulong filterId)
        {
            Monitor.Enter(AddedFiltersSync);

            if (!AddedFilters.ContainsKey(vmId))
            {
                AddedFilters[vmId] = new List<ulong>();
            }
            AddedFilters[vmId].Add(filterId);

            Monitor.Exit(AddedFiltersSync);
        }

        private void RemoveFiltersFromList(Guid vmId)
        {
            Monitor.Enter(AddedFiltersSync);

            // Removing a VM id that has no entry does nothing.
            AddedFilters.Remove(vmId);

            Monitor.Exit(AddedFiltersSync);
        }

        // Show Last Error
        private void TraceError( ushort* pszErrorMessage )
        {
            if( m_pLogger != null )
            {
                NativeMethods.CloseFirewallLogger( m_pLogger, pszErrorMessage );
            }
        }

        // Destructor

        protected virtual void Dispose(bool h)
        {
            // With h false nothing is released, so the filters and the handle are freed only
            // through Dispose().
            if (h)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
