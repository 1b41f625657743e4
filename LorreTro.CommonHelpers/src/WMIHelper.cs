extern alias LorreTroLogger;

using System;
using System.Security;
using System.Management;
using System.Globalization;
using Logger = LorreTroLogger::LorreTro.Logger;
using WMIOperation = LorreTro.CommonHelpers.CommonHelper.WMIOperation;

namespace LorreTro.CommonHelpers
{
    public static class WMIHelper
    {
        public static ConnectionOptions CreateConnectionOptions(string Login, SecureString Password)
        {
            // Privacy-level packet authentication and impersonation are applied to every
            // connection, local or remote, with the English (US) locale.
            ConnectionOptions options = new ConnectionOptions();
            options.EnablePrivileges = true;
            options.Authentication = AuthenticationLevel.PacketPrivacy;
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.Locale = "MS_409";
            // Credentials are set only when a login is given; otherwise the caller's own identity
            // is used. Only the login is tested, so a login with a null password is still applied.
            if (!string.IsNullOrEmpty(Login) && !string.IsNullOrEmpty(Login))
            {
                options.Username = Login;
                options.SecurePassword = Password;
            }
            return options;
        }

        /// <summary>
        /// Same options as the two-argument overload, plus a timeout for WMI operations.
        /// </summary>
        public static ConnectionOptions CreateConnectionOptions(string Login, SecureString Password, TimeSpan Timeout)
        {
            ConnectionOptions options = CreateConnectionOptions(Login, Password);
            options.Timeout = Timeout;
            
            return options;
        }

        public static ManagementScope GetScope(string ComputerName, string namespaceName, ConnectionOptions connectionOptions)
        {
            // An empty computer name gives a local namespace path; otherwise the path becomes
            // \\computer\namespace.
            string path = string.IsNullOrEmpty(ComputerName) ? namespaceName : @"\\" + ComputerName + @"\" + namespaceName;
            ManagementScope scope = new ManagementScope(path, connectionOptions);
            try
            {
                //      https://social.msdn.microsoft.com/Forums/en-US/bb593d59-dceb-45d3-945a-f31fd6c752c1/setwin32servicestartmode-thows-access-denied-exception?forum=Win32
                //Exception isn't an auth issue, but a case where WMI decides that even though you specified login, you might have just meant your supplied credentials to elevate. In this case, local credentials are actually better than the user credentials.

                scope.Connect();
            }
            catch (ManagementException me)
            {
                // When WMI rejects user credentials on a local connection, reconnect without
                // options so the current identity is used.
                if (me.ErrorCode == ManagementStatus.LocalCredentials)
                {
                    scope = new ManagementScope(path);
                    scope.Connect();
                }
                else
                    throw;
            }
            return scope;
        }

        /// <summary>
        /// Connects only when not already connected. Failures are logged and swallowed, except
        /// thread aborts, so callers must check IsConnected themselves.
        /// </summary>
        public static void CheckConnect(ManagementScope scope)
        {
            try
            {
                if (!scope.IsConnected)
                {
                    try
                    {
                        scope.Connect();
                    }
                    catch (ManagementException me)
                    {
                        if (me.ErrorCode == ManagementStatus.LocalCredentials)
                        {
                            // The caller's scope is connected again without the login, so the
                            // current identity is used.
                            scope.Options = new ConnectionOptions();
                            scope.Connect();
                        }
                        else
                            throw;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is System.Threading.ThreadAbortException)
                    throw;

                // Known connection failures are logged as warnings; anything else is logged with
                // the full exception.
                if (!HandleGetScopeExceptionAsWarning(ex, string.Format(CultureInfo.InvariantCulture, "CheckConnect can't connect to scope: {0}", scope.Path)))
                {
                    Logger.LogException(ex);
                }
            }
        }

        public static bool HandleGetScopeException(Exception ex, string startErrorMessage)
        { 
           return HandleGetScopeException(ex,startErrorMessage, System.Diagnostics.TraceEventType.Error);
        }
        public static bool HandleGetScopeExceptionAsWarning(Exception ex, string startErrorMessage)
        {
            return HandleGetScopeException(ex, startErrorMessage, System.Diagnostics.TraceEventType.Warning);
        }
        public static bool HandleGetScopeExceptionAsVerbose(Exception ex, string startErrorMessage)
        {
            return HandleGetScopeException(ex, startErrorMessage, System.Diagnostics.TraceEventType.Verbose);
        }
        /// <summary>
        /// Returns true when the exception is a known connection failure (COM, bad image, access
        /// denied or invalid namespace) that has been logged, and false when the caller must handle
        /// it.
        /// </summary>
        static bool HandleGetScopeException(Exception ex, string startErrorMessage, System.Diagnostics.TraceEventType traceEventType)
        {
            ManagementException managementEx = ex as ManagementException;
            UnauthorizedAccessException unauthorizedEx = ex as UnauthorizedAccessException;

            if (ex is System.Runtime.InteropServices.COMException
                || ex is BadImageFormatException
                || unauthorizedEx != null
                || (managementEx != null && managementEx.ErrorCode == ManagementStatus.InvalidNamespace))
            {
                // At Error level, management and access-denied failures go to the error log; COM
                // and bad-image failures at Error level are not logged at all.
                if (traceEventType != System.Diagnostics.TraceEventType.Error
                    || (managementEx == null && unauthorizedEx == null))
                {
                    switch (traceEventType)
                    {
                        case System.Diagnostics.TraceEventType.Warning:
                            Logger.WriteWarning(string.Format(CultureInfo.InvariantCulture, "{0}. Error Message: {1}", startErrorMessage, ex.Message));
                            break;
                        case System.Diagnostics.TraceEventType.Verbose:
                            Logger.WriteInfo(string.Format(CultureInfo.InvariantCulture, "{0}. Error Message: {1}", startErrorMessage, ex.Message));
                            break;
                        default:
                            break;
                    }
                }
                else
                    Logger.WriteError(string.Format(CultureInfo.InvariantCulture, "{0}. Error Message: {1}", startErrorMessage, ex.Message));

                return true;
            }

            return false;
        }       

        /// <summary>
        /// Throws InvalidOperationException when no VM matches, including when the query itself
        /// failed, so a null is never returned.
        /// </summary>
        public static ManagementObject GetVM(ManagementScope scope, Guid vmId)
        {
            ManagementObject result = null;
            try
            {
                CheckConnect(scope);

                //http://msdn.microsoft.com/ru-ru/library/cc136850%28v=vs.85%29.aspx  
                ObjectQuery queryFilterPhysicalElement = new ObjectQuery("SELECT * FROM Msvm_ComputerSystem WHERE " +
                    "OnTimeInMilliseconds != NULL");

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, queryFilterPhysicalElement))
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (ManagementObject vm in collection)
                    {
                        //http://msdn.microsoft.com/en-us/library/hh850258%28v=vs.85%29.aspx
                        if (vmId.Equals(new Guid(vm["Name"] as string)))
                        {
                            result = vm;
                            break;
                        }
                    }
                }
            }
            catch (ManagementException ex)
            {
                Logger.WriteWarning(string.Format(CultureInfo.InvariantCulture, "GetVM failed. Error Message: {0}", ex.Message));
            }

            if (result == null)
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "VM with Id: {0} on management scope path: {1} not found, scope connected: {2}",
                    vmId, scope.Path.Path, scope.IsConnected));

            return result;
        }

        /// <summary>
        /// Get reference of the service object of the given WMI class, used to make method calls.
        /// </summary>
        public static ManagementObject GetServiceObject(ManagementScope scope, string serviceName)
        {
            // Returns the first instance of the class and throws when the class has none.
            using (ManagementClass serviceClass = new ManagementClass(scope, new ManagementPath(serviceName), null))
            using (ManagementObjectCollection classInstances = serviceClass.GetInstances())
            {
                foreach (ManagementObject result in classInstances)
                {
                    return result;
                }
            }

            throw new InvalidOperationException("Can't get service object");
        }

        /// <summary>
        /// Blocks the calling thread while the job is starting (3) or running (4); only state 7
        /// counts as success.
        /// </summary>
        public static bool JobCompleted(ManagementBaseObject outParams, ManagementScope scope)
        // Make sure the Job is finished
        // Input: ManagementBaseObject of the method result Scope for WMI.
        // Returns: True is job completed.  Return false if Job fails.
        {
            bool bRetValue = true;

            // The method output must carry a Job path. Callers should only pass results whose
            // return code reports a started job.
            string JobPath = (string)outParams["Job"];

            // note: updated is not availabe in XP so we are using a workaround to get the updated object. 
            ManagementObject Job = new ManagementObject(scope, new ManagementPath(JobPath), null);
            Job.Get();
            // now wait for the job to complete
            while ((((ushort)Job["JobState"]) == 3 ||  //starting
                    ((ushort)Job["JobState"]) == 4))      //running
            {
                Console.WriteLine("In progress... {0}% completed.", Job["PercentComplete"]);
                // sleep 500 to prevent reading too fast and lock WMI up.
                System.Threading.Thread.Sleep(500);
                Job.Get();
            }

            // Any final state other than 7 writes the error code and description to the console
            // and returns false.
            ushort iJobState = (ushort)Job["JobState"];

            if (iJobState != 7) //completed
            {

                ushort errCode = (ushort)Job["ErrorCode"];
                Console.WriteLine("Error Code:{0}", errCode);
                Console.WriteLine("ErrorDescription: {0}", (string)Job["ErrorDescription"]);
                bRetValue = false;
            }

            return bRetValue;
        }

        public static WMIOperation GetWMIOperation(ManagementBaseObject eventObj)
        {
            WMIOperation result = WMIOperation.Unknown;
            // Maps an intrinsic event class to an operation. Any other class is logged and returns
            // Unknown.
            switch (eventObj.ClassPath.RelativePath)
            {
                case "__InstanceCreationEvent":
                    result = WMIOperation.Creation;
                    break;
                case "__InstanceDeletionEvent":
                    result = WMIOperation.Deletion;
                    break;
                case "__InstanceModificationEvent":
                    result = WMIOperation.Modification;
                    break;
                default:
                    Logger.WriteWarning(string.Format(CultureInfo.InvariantCulture, "Unknown WMI operation {0}", eventObj.ClassPath.RelativePath));
                    break;
            }
            return result;
        }
    }
}
