/*
 * Runs the firewall on top of a filter manager and a native logger, both owned by the engine. The
 * constructor builds the logger in native memory, and each filter manager is handed that same
 * logger pointer. InstallEngine and UnInstallEngine only register or unregister the provider,
 * creating a manager on demand. StartFirewall swaps in a fresh manager, opens its engine session
 * and then pushes policy to every VM reported by the Hyper-V information. Disposal, whether
 * through Dispose or the finalizer, tears down the manager before freeing the logger.
 */
using System;
using System.Collections.Generic;
using LorreTro.CommonHelpers;
using System.Runtime.CompilerServices;

namespace LorreTro.VirtualFirewall
{
    public partial class Engine : IDisposable
    {
        /// <summary>
        /// Set by StartFirewall or lazily by the provider methods, and null after StopFirewall or
        /// disposal; GetFiltersIDs and GetAllVMsFilters dereference it directly, so they need a
        /// manager in place.
        /// </summary>
        private FilterManager m_pFilterManager;
        /// <summary>
        /// Native object allocated in the constructor and released only in DisposeInstance; filter
        /// managers hold copies of this pointer but do not free it.
        /// </summary>
        private unsafe Logger* m_pLogger;
        private HyperVInformation HVInfo;

        public unsafe Engine(HyperVInformation hvInfo)
        {
            m_pFilterManager = null;
            // If the allocation returns null, ConstructLogger is skipped and m_pLogger stays null,
            // which DisposeInstance checks before closing the log file.
            Logger* pMemory = (Logger*)NativeMethods.@new(16ul);
            Logger* pLogger = pMemory != null ? NativeMethods.ConstructLogger(pMemory) : null;
            m_pLogger = pLogger;
            HVInfo = hvInfo;
        }

        ~Engine()
        {
            DisposeInstance( false );
        }


        //---------------- External methods -----------------//

        static int CheckConnectTimeout = 10 * 1000;

        public bool InstallEngine()
        {
            // WFP
            if (RegisterProvider() == false)
            {
                return false;
            }

            return true;
        }

        public bool UnInstallEngine()
        {
            // WFP
            if (UnregisterProvider() == false)
            {
                return false;
            }
            return true;
        }

        

        /// <summary>
        /// Any existing manager, including one left by InstallEngine, is disposed first so that a
        /// restart opens a brand-new engine session with empty filter bookkeeping.
        /// </summary>
        public unsafe bool StartFirewall()
        {
            // WFP FILTER
            if (m_pFilterManager != null)
            {
                m_pFilterManager.Dispose();
                m_pFilterManager = null;
            }

            FilterManager pFilterManager = new FilterManager( m_pLogger, HVInfo.Name );
            m_pFilterManager = pFilterManager;
            // If the engine session does not open, the policy is not reloaded and false is returned.
            if (!pFilterManager.InitFilterManager())
            {
                return false;
            }

            // WFP POLICY
            ReloadPolicy();

            return true;
        }

        public bool StopFirewall()
        {
            if (m_pFilterManager != null)
            {
                m_pFilterManager.Dispose();
                m_pFilterManager = null;
            }

            return true;
        }

        public virtual bool ReloadPolicy()
        {
            // CheckConnectTimeout is 10 * 1000 = 10000 and is passed unchanged to GetVMList on
            // every reload.
            List<VMInformation> vmList = HVInfo.GetVMList(CheckConnectTimeout);
            foreach (VMInformation vmInfo in vmList)
            {
                Guid id = vmInfo.Id;
                // Results of UpdateVMPolicy are not checked, so ReloadPolicy returns true once
                // each listed VM has been passed through; an empty list also returns true.
                UpdateVMPolicy( id );
            }
            return true;
        }

        public virtual List<ulong> GetFiltersIDs( Guid vmId )
        {
            return m_pFilterManager.GetFiltersIDs( vmId );
        }
        public Dictionary<Guid, List<ulong>> GetAllVMsFilters() 
        {
            return m_pFilterManager.GetAllVMFilters();
        }




        //------------- END External methods -----------------//


        // Destructor
        protected virtual void Dispose(bool h)
        {
            if( h )
            {
                DisposeInstance(true);
            }
            else
            {
                DisposeInstance(false);
            }
        }

        /// <summary>
        /// The manager is disposed before the logger is deleted because the manager still holds the
        /// logger pointer; nulling both fields makes a second call a no-op.
        /// </summary>
        private unsafe void DisposeInstance( bool disposing )
        {
            if( m_pFilterManager != null)
            {
                m_pFilterManager.Dispose();
                m_pFilterManager = null;
            }

            if( m_pLogger != null )
            {
                Logger* pOldLogger = m_pLogger;
                pOldLogger->CloseLogFile();
                NativeMethods.delete((void*)pOldLogger);
                m_pLogger = null;
            }

        }

        /*---------------Internal methods -----------------*/
        private unsafe bool RegisterProvider()
        {
            if (m_pFilterManager == null)
            {
                // A missing HVInfo falls back to an empty server name, so provider registration
                // can run without Hyper-V information.
                m_pFilterManager = new FilterManager( m_pLogger, HVInfo == null ? string.Empty : HVInfo.Name );
            }

            return m_pFilterManager.RegisterProvider();
        }

        private unsafe bool UnregisterProvider()
        {
            if (m_pFilterManager == null)
            {
                m_pFilterManager = new FilterManager( m_pLogger, HVInfo == null ? string.Empty : HVInfo.Name );
            }

            return m_pFilterManager.UnregisterProvider();
        }

        /// <summary>
        /// Suppressing finalization after DisposeInstance keeps the finalizer from running the same
        /// teardown again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
