using System;
using System.Management;
using System.Threading.Tasks;


namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// Wraps the result of opening a WMI connection so a failure surfaces on first use of Scope
    /// rather than when the connection is awaited.
    /// </summary>
    public class WmiScope
    {
        private readonly ManagementScope _scope;
        private readonly Exception _error;
        public ManagementScope Scope
        {
            get
            {
                // A stored connection failure takes priority and is rethrown on every access.
                if (_error != null)
                {
                    throw _error;
                }
                if (_scope == null)
                {
                    throw new System.InvalidOperationException("Scope should be initialized before use");
                }
                return _scope;
            }
        }

        /// <summary>
        /// Never throws, so callers can check for a usable connection without triggering the stored
        /// error.
        /// </summary>
        public bool Exist
        {
            get
            {
                return (null != _scope);
            }
        }

        private WmiScope(ManagementScope scope, Exception error)
        {
            this._scope = scope;
            this._error = error;
        }

        /// <summary>
        /// Awaiting the scope task could throw exception if scope could not be opened. 
        /// This method handles exception and inits scope as null with exception. In Scope method exception will be thrown
        /// Also scope could be null if connection was not created
        /// </summary>
        public static async Task<WmiScope> InitAsync(Task<ManagementScope> getScopeTask)
        {
            ManagementScope scope;
            Exception error;
            try
            {
                scope = await getScopeTask;
                error = null;
            }
            catch (Exception e)
            {
                scope = null;
                error = e;
            }
            return new WmiScope(scope, error);
        }
    }
}
