/*
 * Answers whether server roles and features are installed on a Windows server reached through a
 * WMI scope. The constructor rejects non-server systems. On Windows Server 2012 or later it
 * fetches the installed state of every server component once, through the Server Manager WMI
 * methods, and later lookups read that cached map. On older versions each IsInstalled call runs
 * its own Win32_ServerFeature query. The Hyper-V client tools check instead goes through a native
 * DISM call and works only for a local scope.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using LorreTro.Helpers;
using log4net;

namespace LorreTro.WMI.ServerManager
{
    /// <summary>
    /// Class in compliance with MS interop document
    /// http://download.microsoft.com/download/9/5/E/95EF66AF-9026-4BB0-A41D-A4F81802D92C/[MS-ISM].pdf
    /// </summary>
    public sealed class WindowsFeature
    {
        #region Constants

        /// <summary>
        /// These are the Server Manager method, parameter and result property names used by
        /// GetFeatures and GetComponents.
        /// </summary>
        private const string GetComponentsMethod = "GetServerComponentsAsync";
        private const string GetEnumerationRequestStateMethod = "GetEnumerationRequestState";
        private const string RequestedGuidParam = "RequestGuid";
        private const string RequestStateProperty = "RequestState";
        private const string ServerComponentsProperty = "ServerComponents";
        private const string ErrorProperty = "Error";
        private const string ReturnValueProperty = "ReturnValue";
        private const string EnumerationStateProperty = "EnumerationState";
        private const string NumericIdProperty = "NumericId";
        private const string InstalledProperty = "Installed";
        private const string MessageProperty = "Message";

        /// <summary>
        /// {0} is the numeric feature id, formatted with the invariant culture. An installed
        /// feature yields one matching row.
        /// </summary>
        private const string ServerFeatureQueryFormat = "SELECT ID FROM Win32_ServerFeature WHERE ID={0}";

        /// <summary>
        /// This is a DISM feature name, not a numeric id, so it cannot go through IsInstalled.
        /// </summary>
        private const string HyperVManagementClientTools = @"Microsoft-Hyper-V-Management-Clients";
        #endregion

        #region Private Fields

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This is the polling limit in GetComponents, measured from when polling of an in-progress
        /// request starts.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(45);

        private readonly ManagementScope _cimScope;
        /// <summary>
        /// This scope is set only on Windows Server 2012 or later, the only case in which
        /// GetFeatures and GetComponents run.
        /// </summary>
        private readonly ManagementScope _serverManagerScope;
        /// <summary>
        /// The map starts empty and is filled once in the constructor, and never refreshed. Answers
        /// therefore reflect the state at construction.
        /// </summary>
        private readonly IDictionary<int, bool> _features;
        private readonly System.Version _version;

        #endregion

        #region Properties

        /// <summary>
        /// ServerName comes from the scope and appears in the GetFeatures error log.
        /// </summary>
        public string ServerName { get; private set; }

        #endregion

        #region Constructors

        public WindowsFeature(ManagementScope scope)
        {
            _cimScope = scope.GetScope(WmiConnectionType.CimV2);
            // The server check runs before anything else, so a client OS throws without any
            // feature query being made.
            if (!_cimScope.IsServer())
                throw new NotImplementedException(
                    "Windows Features impelemented only for server operating system");

            ServerName = scope.GetServer();

            _features = new Dictionary<int, bool>();
            _version = _cimScope.GetVersion();

            if (_version.IsAtLeastWin2012())
            {
                _serverManagerScope = scope.GetScope(WmiConnectionType.ServerManager);
                // The full Server Manager enumeration runs here synchronously, so construction can
                // block for up to the 45-second polling limit plus call time. A
                // ManagementException leaves an empty map instead of failing the constructor.
                _features = GetFeatures();
            }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Determine whether a server role is installed.
        /// </summary>
        /// <param name="roleId"></param>
        public bool IsInstalled(ServerRoleId roleId)
        {
            // The enum value is cast to the numeric id that IsInstalled(int) looks up.
            return IsInstalled((int)roleId);
        }

        /// <summary>
        /// Determine whether the Distributed File System Namespace role service is 
        /// installed.
        /// </summary>
        public bool IsDfsRoleInstalled()
        {
            return IsInstalled(ServerRoleId.DFSNamespace);
        }

        /// <summary>
        /// Determine whether the Dynamic Host Configuration Protocol role is installed.
        /// </summary>
        public bool IsDhcpRoleInstalled()
        {
            return IsInstalled(ServerRoleId.DHCPServer);
        }

        /// <summary>
        /// Determine whether the Failover Clustering role service is
        /// installed.
        /// </summary>
        public bool IsClusteringRoleInstalled()
        {
            return IsInstalled(ServerRoleId.FailoverClustering);
        }

        /// <summary>
        /// Determine whether the File and Storage Services role is installed, not
        /// including the Distributed File System Namespace role service.
        /// </summary>
        public bool IsFileServerRoleInstalled()
        {
            return IsInstalled(ServerRoleId.FileServer);
        }

        /// <summary>
        /// Determine whether the Internet Storage Name Server role service is
        /// installed.
        /// </summary>
        public bool IsIsnsRoleInstalled()
        {
            return IsInstalled(ServerRoleId.InternetStorageNameServer);
        }

        /// <summary>
        /// Determine whether the Message Queuing role service is installed.
        /// </summary>
        public bool IsMsmqRoleInstalled()
        {
            return IsInstalled(ServerRoleId.MSMQ);
        }

        /// <summary>
        /// Determine whether the Message Queuing Triggers service is
        /// installed.
        /// </summary>
        public bool IsMsmqTriggersRoleInstalled()
        {
            return IsInstalled(ServerRoleId.MsmqTriggers);
        }

        /// <summary>
        /// Determine whether the Network File System role service is installed.
        /// </summary>
        public bool IsNetworkFileSystemInstalled()
        {
            return IsInstalled(ServerRoleId.NFSServices);
        }

        /// <summary>
        /// Determine whether the Print server role is installed.
        /// </summary>
        public bool IsPrintServerRoleInstalled()
        {
            return IsInstalled(ServerRoleId.PrintServer);
        }

        /// <summary>
        /// Determine whether the Remote Desktop Services role Remote Desktop
        /// Connection Broker (RD Connection Broker) role service is installed.
        /// </summary>
        public bool IsTerminalServicesSessionBrokerRoleInstalled()
        {
            return IsInstalled(ServerRoleId.RemoteDesktopConnectionBroker);
        }

        /// <summary>
        /// Determine whether the Hyper-V role is installed.
        /// </summary>
        public bool IsVirtualMachineRoleInstalled()
        {
            return IsInstalled(ServerRoleId.HyperV);
        }

        /// <summary>
        /// Determine whether the Remote Desktop Services role Remote Desktop
        /// Virtualization Host role service is installed.
        /// </summary>
        public bool IsRdvhRoleInstalled()
        {
            return IsInstalled(ServerRoleId.RemoteDesktopVirtualizationHost);
        }

        /// <summary>
        /// Determine whether the Hyper-V client tools are installed.
        /// </summary>
        public bool IsVirtualMachineClientToolsInstalled()
        {
            // This goes through DISM rather than a numeric id, so it throws for any non-local
            // scope.
            return IsDismFeatureInstalled(HyperVManagementClientTools);
        }

        #endregion

        #region Private Methods

        private bool IsDismFeatureInstalled(string featureName)
        {
            // DismFeature takes no scope, so remote scopes are refused outright.
            if (!_cimScope.IsLocalScope())
                throw new InvalidOperationException("Dism Feature checks can only be run locally.");

            return DismFeature.IsFeatureInstalled(featureName);
        }

        /// <summary>
        /// On 2012 or later the cached map answers, and an id absent from it gives false. On older
        /// versions one WMI query runs per call, and a ManagementException is logged as a warning
        /// and gives false.
        /// </summary>
        public bool IsInstalled(int featureId)
        {
            if (_version.IsAtLeastWin2012())
            {
                bool retVal;
                if (_features.TryGetValue(featureId, out retVal))
                    return retVal;
            }
            else
            {
                try
                {
                    var enumerationOptions = WmiHelper.DefaultEnumerationOptions;
                    enumerationOptions.Rewindable = true;
                    // Only ID is selected, because only the number of matching rows is used.
                    var query = string.Format(CultureInfo.InvariantCulture, ServerFeatureQueryFormat, featureId);
                    using (var managementObjectCollection = _cimScope.GetWmiObjectsQuery(query, enumerationOptions))
                    {
                        // Exactly one row means installed. Zero or several rows give false.
                        return 1 == managementObjectCollection.Count;
                    }
                }
                catch (ManagementException ex)
                {
                    Log.Warn(string.Format("Can't check that component with id: {0} is installed. Error: {1}", featureId, ex.Message));
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the installed state of each server component, keyed by its numeric id.
        /// </summary>
        private IDictionary<int, bool> GetFeatures()
        {
            // The map is keyed by each component's NumericId, with the installed flag as the
            // value.
            IDictionary<int, bool> retVal = new Dictionary<int, bool>();

            try
            {
                Stopwatch elapsedTime = new Stopwatch();
                elapsedTime.Start();

                // A fresh GUID identifies this enumeration request. The same object is passed to
                // GetComponents, which sends it again with each status call.
                using (var transactionId = ServerManagerDeploymentTasks.SetGuid(_serverManagerScope, Guid.NewGuid()))
                using (var classPath = _serverManagerScope.CreateManagementClass(ServerManagerClassName.ServerManagerDeploymentTasks))
                using (var parameters = classPath.GetMethodParameters(GetComponentsMethod))
                {

                    parameters[RequestedGuidParam] = transactionId;

                    using (var result = classPath.InvokeMethod(GetComponentsMethod, parameters, null))
                    {

                        // A ReturnValue of 0 counts as success. A null result or a nonzero value
                        // leaves the map empty.
                        if (result != null && result[ReturnValueProperty] != null && (uint)result[ReturnValueProperty] == 0)
                        {
                            var serverComponents = GetComponents(result, transactionId, elapsedTime);

                            if (serverComponents != null)
                            {
                                foreach (var component in serverComponents)
                                {
                                    // Each component object is disposed once its two properties
                                    // are read.
                                    using (component)
                                    {
                                        var numericId = (int)component[NumericIdProperty];
                                        // If an id appears twice, the first occurrence wins.
                                        if (!retVal.ContainsKey(numericId))
                                        {
                                            // Installed arrives as a byte, and any nonzero value
                                            // means installed.
                                            var installed = ((byte)component[InstalledProperty] != 0);
                                            retVal.Add(numericId, installed);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (ManagementException ex)
            {
                // An exception partway through the loop still returns the entries added so far.
                Log.Error(String.Format("Trying to determine which roles and features are installed on node {0}.", ServerName), ex);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the component array when the request completes. Returns null if it fails, times
        /// out, or has no enumeration state.
        /// </summary>
        private IEnumerable<ManagementBaseObject> GetComponents(ManagementBaseObject result, ManagementBaseObject transactionId, Stopwatch elapsedTime)
        {
            ManagementBaseObject[] serverComponents = null;
            using (var enumerationState = (ManagementBaseObject)result[EnumerationStateProperty])
            {
                if (enumerationState != null)
                {
                    ServerManagerRequestState state = (ServerManagerRequestState)enumerationState[RequestStateProperty];
                    switch (state)
                    {
                        case ServerManagerRequestState.InProgress:
                            Stopwatch waited = new Stopwatch();
                            waited.Start();
                            // The condition rereads the first result's state, which the loop does
                            // not update. The loop therefore ends through a Completed or Failed
                            // return, or the timeout break.
                            while ((ServerManagerRequestState)enumerationState[RequestStateProperty] == ServerManagerRequestState.InProgress)
                            {
                                ManagementBaseObject secondResult;
                                // A new class object and parameter set are created for each poll
                                // and disposed before the result is read.
                                using (var classPath = _serverManagerScope.CreateManagementClass(ServerManagerClassName.ServerManagerDeploymentTasks))
                                using (var parameters = classPath.GetMethodParameters(GetEnumerationRequestStateMethod))
                                {

                                    parameters[RequestedGuidParam] = transactionId;
                                    secondResult = classPath.InvokeMethod(GetEnumerationRequestStateMethod, parameters, null);
                                }

                                using (secondResult)
                                {
                                    // A null result or nonzero ReturnValue skips the state check,
                                    // and polling continues until the timeout.
                                    if (secondResult != null && secondResult[ReturnValueProperty] != null && (uint)secondResult[ReturnValueProperty] == 0)
                                    {
                                        using (var secondEnumerationState = (ManagementBaseObject)secondResult[EnumerationStateProperty])
                                        {
                                            if ((ServerManagerRequestState)secondEnumerationState[RequestStateProperty] == ServerManagerRequestState.Completed)
                                                return (ManagementBaseObject[])secondResult[ServerComponentsProperty];
                                            if ((ServerManagerRequestState)secondEnumerationState[RequestStateProperty] == ServerManagerRequestState.Failed)
                                            {
                                                // The first result's Error object is only disposed.
                                                // Its content is not logged, and null is returned.
                                                using ((ManagementBaseObject)result[ErrorProperty])
                                                {
                                                }

                                                elapsedTime.Stop();
                                                return null;
                                            }
                                        }

                                    }
                                }

                                // The check comes after each poll. With the 200 ms sleep, about
                                // 225 polls fit in 45 seconds, ignoring call time. Breaking leaves
                                // serverComponents null.
                                if (waited.Elapsed > Timeout)
                                    break;
                                Thread.Sleep(200);
                            }
                            break;
                        // The request finished on the first call, so the components come straight
                        // from that result.
                        case ServerManagerRequestState.Completed:
                            serverComponents = (ManagementBaseObject[])result[ServerComponentsProperty];
                            break;
                        // On failure the Error object is disposed unread, and null is returned.
                        case ServerManagerRequestState.Failed:
                            using ((ManagementBaseObject)result[ErrorProperty])
                            {
                            }
                            break;
                    }
                }
            }

            elapsedTime.Stop();
            return serverComponents;
        }

        #endregion

        /// <summary>
        /// This wraps a native DISM call that reports whether a named feature is installed. The
        /// text buffer grows once if the first call asks for more room.
        /// </summary>
        private static class DismFeature
        {
            /// <summary>
            /// StringBuilder capacity is half of bufSize, 512 for the initial 1024.
            /// </summary>
            private const int DismErrorTextAllocSize = 1024;
            private const int MoreDataErrorCode = unchecked((int)0x800700EA);

            public static bool IsFeatureInstalled(string featureName)
            {
                bool isInstalled = false;

                int bufSize = DismErrorTextAllocSize;
                var stringReturnVal = new StringBuilder(bufSize / 2);
                // bufSize is passed by ref so the call can report the size it needs for the retry
                // below.
                int hrVal = NativeMethods.IsDismFeatureInstalled(featureName, ref isInstalled, stringReturnVal, ref bufSize);

                // On this code the buffer is rebuilt from the updated bufSize and the call is
                // retried once.
                if (hrVal == MoreDataErrorCode)
                {
                    stringReturnVal = new StringBuilder(bufSize / 2);
                    hrVal = NativeMethods.IsDismFeatureInstalled(featureName, ref isInstalled, stringReturnVal, ref bufSize);
                }

                // hrVal is not checked after the retry. The result is false unless a native call
                // set isInstalled.
                return isInstalled;
            }
        }
    }
}
