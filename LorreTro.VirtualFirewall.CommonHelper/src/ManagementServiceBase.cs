/*
 * Runs methods on a WMI service object and can wait for any job the method starts. The base class
 * keeps the service's ManagementObject and its path. The public InvokeMethod calls the private
 * wrapper, which returns an InvokeResult holding the return code, the out parameters and an
 * optional Job. When asked to wait, it watches that job and either returns a completed result or
 * throws HyperVException. Dispose releases the held instance once.
 */
using System;
using System.Linq;
using System.Management;
using System.Threading;

namespace LorreTro.VirtualFirewall.CommonHelper
{
    [Serializable]
    public class HyperVException : ApplicationException
    {
        public HyperVException(string message) : base(message)
        { }

        public HyperVException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// The message is the job's ErrorDescription property, read from its raw WMI object.
        /// </summary>
        public HyperVException(Job sourceJob)
            : base((string)sourceJob.RawJob.Properties["ErrorDescription"].Value)
        { }
    }

    /// <summary>
    ///  Base class for managed WMI Service.
    /// </summary>
    public abstract class ManagementServiceBase : IDisposable
    {
        // disposed flag - used in Dispose() and Finalize()
        private bool _disposed;
        /// <summary>
        /// In seconds for the invoke options, so 300 gives a five-minute limit on the WMI call; the
        /// same number is also passed to Job.WaitOn as its default timeout.
        /// </summary>
        protected const int DefaultTimeout = 300;

        /// <summary>
        /// Gets/Sets service instance path.
        /// </summary>
        protected ManagementObject ManagementServiceInstance { get; private set; }

        /// <summary>
        /// Captured once at construction so Server can read the host name without touching the
        /// instance again.
        /// </summary>
        private readonly ManagementPath _wmiPath;

        #region ctors

        protected ManagementServiceBase(ManagementObject managementServiceInstance)
        {
            ManagementServiceInstance = managementServiceInstance;
            // A null instance fails here, so a constructed object always has a path.
            _wmiPath = ManagementServiceInstance.Path;
        }

        public string Server
        {
            get
            {
                return _wmiPath.Server;
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes ManagementObject and ManagedObject of the service.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue so that it is not called twice 
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes ManagementObject and ManagedObject of the service.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls, or a finalizer run after Dispose, do nothing.
            if (_disposed) return;

            // The finalizer passes false, so the instance is released only on an explicit Dispose
            // and not from the finalizer thread.
            if (disposing)
            {
                // dispose service instance
                if (ManagementServiceInstance != null) ManagementServiceInstance.Dispose();
            }
            _disposed = true;
        }

        /// <summary>
        /// Destructor for the virtualization service manager.
        /// </summary>
        ~ManagementServiceBase()
        {
            Dispose(false);
        }

        #endregion

        #region Invoke methods

        private static InvokeMethodOptions InvokeMethodOptions
        {
            get
            {
                // A new options object is built on each access.
                return new InvokeMethodOptions { Timeout = TimeSpan.FromSeconds(DefaultTimeout) };
            }
        }

        /// <summary>
        /// Simple wrapper for invoke WMI method
        /// </summary>
        internal InvokeResult InvokeMethod(String methodName, ManagementBaseObject inParams, bool waitForCompleted, int timeOut = DefaultTimeout)
        {
            return InvokeMethod(ManagementServiceInstance, methodName, inParams, waitForCompleted, timeOut);
        }

        /// <summary>
        /// Simple wrapper for invoke WMI method
        /// </summary>
        internal static InvokeResult InvokeMethod(ManagementObject managedObject, String methodName, ManagementBaseObject inParams, bool waitForCompleted, int timeOut = DefaultTimeout)
        {
            //http://support.microsoft.com/kb/886253
            InvokeResult invokeResult = InvokeMethod(managedObject, methodName, inParams);
            // Checks run in order: no wait, an immediate Completed code, no job, then waiting on
            // the job's state.
            if (!waitForCompleted)
            {
                return invokeResult;
            }
            if (invokeResult.WmiReturnCode == WmiReturnCode.Completed)
            {
                return invokeResult;
            }

            // A code other than Completed with no job, such as an error code, is returned
            // unchanged for the caller to inspect.
            if (invokeResult.Job == null)
            {
                return invokeResult;
            }

            // Only a Started code waits on the job; other codes that came with a job go straight
            // to the state checks.
            if (invokeResult.WmiReturnCode == WmiReturnCode.Started)
            {
                var stateTransition = invokeResult.Job.WaitOn(timeOut, JobState.Starting, JobState.Running);
                if (!stateTransition)
                {
                    throw new HyperVException("Can't retrieve job state by timeout. Possibly connection to host is lost.");
                }
            }

            // check that the job passes transition after waiting of Starting or Running state
            if (invokeResult.Job.State == JobState.Completed)
            {
                // For example, a Started code whose job has since finished is rewritten to
                // Completed, so callers need to check only one code.
                if (invokeResult.WmiReturnCode == WmiReturnCode.Started)
                {
                    invokeResult.WmiReturnCode = WmiReturnCode.Completed;
                }
                return invokeResult;
            }

            if (invokeResult.Job.State == JobState.Exception)
            {
                throw new HyperVException(invokeResult.Job);
            }
            // Any other final state, such as Running after the wait, ends up here; the inner
            // exception carries the job's ErrorDescription.
            throw new HyperVException("Job State did not transition to 'Completed' from 'Starting' or 'Running'. Encountered state: " + invokeResult.Job.State, new HyperVException(invokeResult.Job));
        }

        /// <summary>
        /// Wrapper around ManagementObject.InvokeMethod
        /// </summary>
        private static InvokeResult InvokeMethod(ManagementObject managedObject, String methodName, ManagementBaseObject inParams)
        {
            using (var result = new InvokeResult())
            {
                ManagementBaseObject outParams = managedObject.InvokeMethod(methodName, inParams, InvokeMethodOptions);  // waits until method returns

                var keys = from PropertyData pd in outParams.Properties
                           select pd.Name;
                // A Job property may be absent or null. When it is set, its value is a path
                // string, which is opened on the same scope as the called object.
                if (keys.Contains("Job") && outParams.Properties["Job"].Value != null)
                {
                    using (var newJob = new ManagementObject(managedObject.Scope, new ManagementPath(outParams.Properties["Job"].Value.ToString()), null))
                    {
                        result.Job = new Job(newJob);
                    }
                }
                
                // Goes through uint because the boxed value must be unboxed to its exact type
                // before it can be cast to the enum.
                result.WmiReturnCode = (WmiReturnCode)(uint)outParams.Properties["ReturnValue"].Value;
                // OutParameters stays unset when the call returned no properties.
                if (outParams.Properties.Count > 0)
                {
                    result.OutParameters = outParams.Properties;
                }
                return result;
            }
        }

        #endregion
    }
}
