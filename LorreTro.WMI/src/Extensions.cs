using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using log4net;

namespace LorreTro.WMI
{
	// ReSharper disable once InconsistentNaming
	public static class Extensions
	{
		/// <summary>
		/// Uses the logger of the declaring type, so log entries name this class.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static readonly TimeSpan DefaultInvokeMethodTimeout = new TimeSpan(0, 1, 0);

		/// <summary>
		/// The number of extra attempts after the first try fails, so a call runs twice at most.
		/// </summary>
		private const int DefaultRetryAttempts = 1;

		/// <summary>
		/// Placeholder used in error messages when no object or searcher is available.
		/// </summary>
		private const string Unknown = "<<Unknown>>";

		#region HealthState Extensions

		/// <overloads>The type of service status value</overloads>
		/// <summary>
		/// Determines whether the HealthState given is a warning.
		/// </summary>
		/// <param name="healthState">The health state.</param>
		/// <returns>
		///   <c>true</c> if the specified health state is warning; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsWarning(this HealthState healthState)
		{
			// Relies on the HealthState enum order: values above Ok and below NonCriticalFailure
			// count as warnings.
			return healthState > HealthState.Ok && healthState < HealthState.NonCriticalFailure;
		}

		/// <summary>
		/// Determines whether the HealthState given is a failure.
		/// </summary>
		/// <param name="healthState">State of the health.</param>
		/// <returns>
		///   <c>true</c> if the specified health state is failure; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsFailure(this HealthState healthState)
		{
			// Any value from NonCriticalFailure upward, critical ones included, counts as a
			// failure.
			return healthState >= HealthState.NonCriticalFailure;
		}

		/// <summary>
		/// Determines whether the HealthState given is a non critical failure.
		/// </summary>
		/// <param name="healthState">State of the health.</param>
		/// <returns>
		///   <c>true</c> if the specified health state is non critical failure; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNonCriticalFailure(this HealthState healthState)
		{
			// Covers the range from NonCriticalFailure up to, but not including, CriticalFailure.
			return healthState >= HealthState.NonCriticalFailure && healthState < HealthState.CriticalFailure;
		}

		/// <summary>
		/// Determines whether the HealthState given is a critical failure.
		/// </summary>
		/// <param name="healthState">State of the health.</param>
		/// <returns>
		///   <c>true</c> if the specified health state is critical failure; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsCriticalFailure(this HealthState healthState)
		{
			return healthState >= HealthState.CriticalFailure;
		}

		#endregion HealthState Extensions

		#region ManagementScope Extensions

		/// <overloads>Gets a credential from the given ManagementScope</overloads>
		/// <summary>
		/// Gets the domain name and user name from the given ManagementScope.
		/// </summary>
		/// <param name="scope">The management scope.</param>
		/// <returns>The <see cref="Credential"/> parsed from the given management scope.</returns>
		public static Credential GetCredential(this ManagementScope scope)
		{
			return new Credential(scope.GetServer(), scope.Options.Username, scope.GetPassword(), CredentialType.WMI);
		}

		/// <summary>
		/// Gets the network credential from the management scope.
		/// </summary>
		/// <param name="scope">The management scope.</param>
		/// <returns>A <see cref="NetworkCredential"/> instance if the provided management scope options
		/// <see cref="ManagementNamedValueCollection.Username"/> is non-null; otherwise, <c>null</c>.
		/// The domain name is identical to <see cref="Credential.Domain"/> from <see cref="GetCredential"/></returns>
		public static NetworkCredential GetNetworkCredential(this ManagementScope scope)
		{
			// With no user name, the connection runs as the current identity, so there is no
			// explicit credential to return.
			if (string.IsNullOrEmpty(scope.Options.Username))
				return null;

			// Splits the user name into a domain (Item1) and a user (Item2). NetworkCredential
			// takes the user first, then the password, then the domain.
			var fqun = LogonHelper.GetDomainAndUserName(scope.Options.Username, null);

			return new NetworkCredential(fqun.Item2, scope.GetPassword(), fqun.Item1);
		}

		/// <summary>
		/// Determines whether [is same host by uu id] [the specified scope].
		/// The method is designed to not faulty in cases when connections are made to different namespaces
		/// but actually one of them is an alias for another.
		/// </summary>
		/// <param name="scope">The scope.</param>
		/// <param name="anotherScope">Another scope.</param>
		/// <returns>
		///   <c>true</c> if [is same host by uu id] [the specified scope]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsSameHostByUuid(this ManagementScope scope, ManagementScope anotherScope)
		{
			// Both scopes are moved to the CIMV2 namespace before the UUIDs are compared, so
			// scopes on different namespaces of one host still match.
			return WmiHelper.GetHostUuid(scope.GetScope(WmiConnectionType.CimV2)) ==
			       WmiHelper.GetHostUuid(anotherScope.GetScope(WmiConnectionType.CimV2));
		}

		/// <summary>
		/// Gets the management scope account.
		/// </summary>
		/// <param name="scope">The scope.</param>
		/// <returns>If the given management scope is non-null returns the account
		/// (the value of <see cref="ManagementScope.Credentials"/>); otherwise <code>&lt;Unknown&gt;</code>.</returns>
		public static string GetAccount(this ManagementScope scope)
		{
			if (null == scope)
				return "<Unknown>";

			// An empty user name means the connection uses the calling process's identity, so that
			// account is the one reported.
			return string.IsNullOrEmpty(scope.Options.Username) ? Utils.GetCurrentUserAccount() : scope.Options.Username;
		}

		/// <summary>
		/// Retrieves the host name from the given management path.
		/// </summary>
		/// <param name="scope">The management scope.</param>
		/// <returns>The host name from the given management scope. If missing, return an empty string.</returns>
		/// <exception cref="NullReferenceException"><c>scope</c> is <c>null</c>
		/// or the <see cref="ManagementScope.Path"/> property of <c>scope</c> is <c>null</c>.</exception>
		public static string GetServer(this ManagementScope scope)
		{
			if (null == scope)
				throw new NullReferenceException("scope is invalid");

			if (null == scope.Path)
				throw new NullReferenceException("scope path is invalid");

			// A missing server, or one made only of dots such as ".", gives "localhost". Trailing
			// dots are removed, so "host." becomes "host".
			return null == scope.Path.Server || scope.Path.Server.TrimEnd('.') == string.Empty
					   ? "localhost"
					   : scope.Path.Server.TrimEnd('.');
		}

		/// <summary>
		/// Gets the scope information.
		/// </summary>
		/// <param name="scope">The management scope.</param>
		/// <returns>Information about the given management scope (namespace and host).
		/// If <c>scope</c> is <c>null</c>, returns "scope is null".</returns>
		public static string GetScopeInfo(this ManagementScope scope)
		{
			// Throws if the path is null, because GetServer throws in that case.
			return (null == scope)
					   ? "scope is null"
					   : string.Format("'{0}' on '{1}'", scope.Path.NamespacePath, scope.GetServer());
		}

		/// <summary>
		/// Reconnects a <see cref="ManagementScope"/> instance.
		/// </summary>
		/// <remarks>The reconnect operation is performed
		/// via a call to the <see cref="WmiHelper.Reconnect(ManagementScope)"/> method.
		/// </remarks>
		/// <param name="scope">The instance to reconnect.</param>
		public static void Reconnect(this ManagementScope scope)
		{
			WmiHelper.Reconnect(scope);
		}

		/// <summary>
		/// Disconnects a <see cref="ManagementScope"/> instance.
		/// </summary>
		/// <param name="scope">The instance to disconnect.</param>
		/// <exception cref="ArgumentNullException"><paramref name="scope"/> is <c>null</c>.</exception>
		/// <remarks>The disconnect operation is performed
		/// via a call to the <see cref="WmiHelper.Disconnect(ManagementScope)"/> method.
		/// </remarks>
		public static void Disconnect(this ManagementScope scope)
		{
			WmiHelper.Disconnect(scope);
		}

		/// <summary>
		/// Gets the connection type from the namespace path.
		/// </summary>
		/// <param name="scope">The management scope.</param>
		/// <returns>A <see cref="WmiConnectionType"/> inferred from the management path of the given scope.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="scope"/> is <c>null</c>.</exception>
		public static WmiConnectionType GetConnectionType(this ManagementScope scope)
		{
			return WmiHelper.GetConnectionType(scope);
		}

		/// <summary>
		/// Returns a new <see cref="ManagementScope"/> object based on the management scope
		/// and the type of namespace passed as parameters to the method.
		/// </summary>
		/// <param name="scope">The management scope.</param>
		/// <param name="connectionType">Type of the WMI connection; root\cimv2 when not given.</param>
		/// <returns>A new <see cref="ManagementScope"/> instance with required <paramref name="connectionType"/>.</returns>
		/// <remarks>
		/// Depending on the management path of the given
		/// <paramref name="scope"/> either the management scope object itself or a newly created
		/// object based on the required connection type is returned.
		/// </remarks>
		public static ManagementScope GetScope(this ManagementScope scope, WmiConnectionType connectionType = WmiConnectionType.CimV2)
		{
			return WmiHelper.GetScope(scope, connectionType);
		}

		/// <summary>
		/// Gets the scope asynchronous.
		/// </summary>
		/// <param name="scope">The scope.</param>
		/// <param name="connectionType">Type of the WMI connection.</param>
		/// <returns>Task&lt;ManagementScope&gt;.</returns>
		public static Task<ManagementScope> GetScopeAsync(this ManagementScope scope, WmiConnectionType connectionType)
		{
			return WmiHelper.GetScopeAsync(scope, connectionType);
		}

		/// <summary>
		/// Clones the scope.
		/// </summary>
		/// <param name="scope">The scope.</param>
		/// <param name="connectionType">Type of the connection.</param>
		/// <param name="require64BitProvider">if set to <c>true</c> [require64 bit provider].</param>
		/// <returns></returns>
		public static ManagementScope CloneScope(this ManagementScope scope, WmiConnectionType connectionType = WmiConnectionType.Unknown,
												 bool require64BitProvider = false)
		{
			// Blocks until the asynchronous clone finishes.
			return CloneScopeAsync(scope, connectionType, require64BitProvider).GetResult();
		}

		/// <summary>
		/// Clones the scope asynchronous.
		/// </summary>
		/// <param name="scope">The scope.</param>
		/// <param name="connectionType">Type of the connection.</param>
		/// <param name="require64BitProvider">if set to <c>true</c> [require64 bit provider].</param>
		/// <returns>Task&lt;ManagementScope&gt;.</returns>
		public static Task<ManagementScope> CloneScopeAsync(this ManagementScope scope, WmiConnectionType connectionType = WmiConnectionType.Unknown,
												 bool require64BitProvider = false)
		{
			return WmiHelper.GetCloneScopeAsync(scope, connectionType, require64BitProvider);
		}

		/// <summary>
		/// Determines whether this instance is virtualization V2 namespace scope.
		/// </summary>
		/// <param name="scope">The scope.</param>
		/// <returns>
		///   <c>true</c> if this instance is virtualization V2 namespace scope; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsVirtualizationV2NamespaceScope(this ManagementScope scope)
		{
			return WmiHelper.IsVirtualizationV2NamespaceScope(scope);
		}

		/// <summary>
		/// Determines whether this instance is virtualization V2R2 namespace scope.
		/// </summary>
		/// <param name="scope">The scope.</param>
		/// <returns>
		///   <c>true</c> if this instance is virtualization V2R2 namespace scope; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsVirtualizationV2R2NamespaceScope(this ManagementScope scope)
		{
			return WmiHelper.IsVirtualizationV2R2NamespaceScope(scope);
		}

		/// <summary>
		/// Determines whether this instance is virtualization V2 Server 2016 namespace scope.
		/// </summary>
		/// <param name="scope">The scope.</param>
		/// <returns>
		///   <c>true</c> if [is virtualization V2 server2016 namespace scope] [the specified scope]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsVirtualizationV2Server2016NamespaceScope(this ManagementScope scope)
		{
			return WmiHelper.IsVirtualizationV2Server2016NamespaceScope(scope);
		}

		/// <summary>
		/// Impersonates the specified scope.
		/// </summary>
		/// <param name="scope">The scope.</param>
		/// <param name="logonType">Type of the logon.</param>
		/// <returns>Impersonator.</returns>
		public static Impersonator Impersonate(this ManagementScope scope, LogonHelper.LogonType logonType = LogonHelper.LogonType.Network)
		{
			return new Impersonator(scope.Options.Username, scope.GetPassword(), logonType, false);
		}

		/// <summary>
		/// Gets the password of the management scope.
		/// </summary>
		/// <param name="scope">The management scope.</param>
		/// <returns>The private <see cref="ManagementNamedValueCollection.SecurePassword"/>
		/// under type <see cref="ConnectionOptions"/> from the management scope.
		/// If the field is not populated (<c>null</c>), a new <see cref="SecureString"/> will be created
		/// and associated to the private <c>SecurePassword</c>.</returns>
		public static SecureString GetPassword(this ManagementScope scope)
		{
			// The password is read from a private field, since ConnectionOptions exposes it only
			// as write-only.
			return Utils.GetNonPublicField<SecureString>("securePassword", scope.Options);
		}

		/// <summary>
		/// Gets a ManagementObject given its unique key and the scope from where it was retrieved from.
		/// </summary>
		/// <remarks>
		/// The unique instance id from an element of a collection is the __RELPATH property but without the class name.
		/// </remarks>
		/// <param name="scope">The scope.</param>
		/// <param name="wmiClassName">Name of the WMI class.</param>
		/// <param name="instanceId">The instance id.</param>
		/// <returns>Management object by given its unique key and the scope from where it was retrieved from.</returns>
		public static ManagementObject GetManagementObjectByInstanceId(this ManagementScope scope, string wmiClassName, string instanceId)
		{
			return WmiHelper.GetManagementObjectByInstanceId(scope, wmiClassName, instanceId);
		}

		#region Model associated extensions

		/// <overloads>Retrieves the host name from the given management path</overloads>
		/// <summary>
		/// Gets the WMI server (host) name from the management path.
		/// </summary>
		/// <param name="path">The management path.</param>
		/// <returns>The host name from the given management path.</returns>
		/// <exception cref="NullReferenceException"><c>path</c> is <c>null</c>.</exception>
		internal static string GetServerPath(this ManagementPath path)
		{
			if (null == path)
				throw new NullReferenceException("management path is invalid");

			// Unlike GetServer, "." and null are returned as they are rather than turned into
			// "localhost".
			return null == path.Server || path.Server == "." ? path.Server : path.Server.TrimEnd('.');
		}

		#endregion

		#endregion

		#region ManagementObject Extensions

        /// <summary>
        /// Determines whether this instance is virtualization V2 namespace object.
        /// </summary>
        /// <param name="mo">The mo.</param>
        /// <returns>
        ///   <c>true</c> if this instance is virtualization V2 namespace object; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsVirtualizationV2NamespaceObject(this ManagementObject mo)
		{
			return mo.Scope.IsVirtualizationV2NamespaceScope();
		}

		/// <summary>
		/// Determines whether this instance is virtualization V2 R2 namespace object.
		/// </summary>
		/// <param name="mo">The mo.</param>
		/// <returns>
		///   <c>true</c> if this instance is virtualization V2 R2 namespace object; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsVirtualizationV2R2NamespaceObject(this ManagementObject mo)
		{
			return mo.Scope.IsVirtualizationV2R2NamespaceScope();
		}

        /// <summary>
        /// Determines whether this instance is virtualization V2 Server 2016 namespace object.
        /// </summary>
        /// <param name="mo">The mo.</param>
        /// <returns>
        ///   <c>true</c> if this instance is virtualization V2 Server 2016 namespace object; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsVirtualizationV2Server2016NamespaceObject(this ManagementObject mo)
        {
            return mo.Scope.IsVirtualizationV2Server2016NamespaceScope();
        }

		/// <summary>
		/// Gets the server name from the management object's path.
		/// </summary>
		/// <param name="mo">The management object.</param>
		/// <returns>The server name from the management object's path.</returns>
		/// <exception cref="NullReferenceException"><c>management object</c> is <c>null</c>
		/// or the path is <c>null</c>.</exception>
		public static string GetServer(this ManagementObject mo)
		{
			if (null == mo)
				throw new NullReferenceException("management object is invalid");

			if (null == mo.Path)
				throw new NullReferenceException("management object path is invalid");

			// Follows the same localhost rule as the scope overload, but also treats an empty
			// server string as missing.
			return string.IsNullOrEmpty(mo.Path.Server) || string.IsNullOrEmpty(mo.Path.Server.TrimEnd('.'))
					   ? "localhost"
					   : mo.Path.Server.TrimEnd('.');
		}

        /// <summary>
        /// Clones the object.
        /// </summary>
        /// <param name="mo">The mo.</param>
        /// <returns>A copy of this ManagementObject with the same path and options as the original object but none of the cached data.</returns>
        public static ManagementObject CloneObject(this ManagementObject mo)
        {
            // Clone is retried like any other call, so a transient failure reconnects the scope
            // first.
            return (ManagementObject)RetryMethod(mo, mo.Clone, "Clone");
        }

		/// <summary>
        /// Gets the property value of a ManagementObject with retries.
        /// </summary>
		/// <param name="mo">The management object.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>The object property value of a ManagementObject.</returns>
		public static object RetryGetPropertyValue(this ManagementObject mo, string propertyName)
		{
			return RetryMethod(mo, () => mo.GetPropertyValue(propertyName), string.Format("GetPropertyValue '{0}'", propertyName));
		}

        /// <summary>
        /// Sets the property value of a ManagementObject with retries.
        /// </summary>
        /// <param name="mo">The management object.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyValue">The property value.</param>
        public static void RetrySetPropertyValue(this ManagementObject mo, string propertyName, object propertyValue)
        {
            // The setter returns null, so no scope is attached to a result.
            RetryMethod(mo, () =>
                    { mo.SetPropertyValue(propertyName, propertyValue); return null; }, string.Format("SetPropertyValue '{0}'", propertyName));
        }

        /// <summary>
        /// Retries to get a property value. If getting the value throws a <see cref="System.Management.ManagementException"/> exeption 
        /// with the error code <see cref="System.Management.ManagementStatus.NotFound"/> and <paramref name="ignoreManagementNotFoundException"/> is set to <c>true</c> method will return null. 
        /// If error code is not <see cref="System.Management.ManagementStatus.NotFound"/> or <paramref name="ignoreManagementNotFoundException"/> is set to <c>false</c> method will log
        /// a warning and rethrow the <see cref="System.Management.ManagementException"/> exception.
        /// </summary>
        /// <param name="mo">The instance of ManagementObject</param>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="ignoreManagementNotFoundException">False to log a warning and rethrow the <see cref="System.Management.ManagementException"/> exception</param>
        /// <returns>The requesed object property value</returns>
        public static object RetryTryGetPropertyValue(this ManagementObject mo, string propertyName, bool ignoreManagementNotFoundException = false)
        {
            // After RetryMethod has used up its retries, what is left is filtered: swallowed
            // failures return null and the rest are rethrown with context. RetryMethod has already
            // wrapped the failure, so a COM failure is checked by the code of the exception it wraps.
            object result;

            try
            {
                // Get the property value
                result = RetryMethod(mo, () =>
                {
                    // When NotFound is ignored, a missing property gives null without any WMI
                    // error being raised or logged.
                    if (ignoreManagementNotFoundException && !mo.ContainProperty(propertyName))
                        return null;

                    return mo.GetPropertyValue(propertyName);

                }, string.Format("GetPropertyValue '{0}'", propertyName));
            }
            catch (System.Management.ManagementException ex)
            {
                ProcessManagementException(ex, mo, propertyName, ignoreManagementNotFoundException);
                // return null
                result = null;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                ProcessCOMException(ex.InnerException as COMException ?? ex, mo, propertyName);
                // return null
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Retries to get a property value and cast it to a type. If getting the value throws a <see cref="System.Management.ManagementException"/> exeption 
        /// with the error code <see cref="System.Management.ManagementStatus.NotFound"/> and <paramref name="ignoreManagementNotFoundException"/> is set to <c>true</c> method will return null. 
        /// If error code is not <see cref="System.Management.ManagementStatus.NotFound"/> or <paramref name="ignoreManagementNotFoundException"/> is set to <c>false</c> method will log
        /// a warning and rethrow the <see cref="System.Management.ManagementException"/> exception.
        /// </summary>
        /// <typeparam name="T">The type of the return value</typeparam>
        /// <param name="mo">The instance of ManagementObject</param>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="ignoreManagementNotFoundException">False to log a warning and rethrow the <see cref="System.Management.ManagementException"/> exception</param>
        /// <returns>The requesed object property value</returns>
        public static T RetryTryGetPropertyValue<T>(this ManagementObject mo, string propertyName, bool ignoreManagementNotFoundException = false)
        {
            object result = mo.RetryTryGetPropertyValue(propertyName, ignoreManagementNotFoundException);

            // Both a missing value and a swallowed error come out as default(T). For a uint that
            // is 0, which cannot be told apart from a real 0.
            if (null == result)
                return default(T);

            // IConvertible values pass through Convert.ChangeType, so numeric widening works, for
            // example a boxed ushort 5 read as int gives 5. Other values are cast directly and
            // throw InvalidCastException if the types differ.
            return CanChangeType(result, typeof(T)) ? (T)Convert.ChangeType(result, typeof(T)) : (T)result;
        }

        /// <summary>
        /// A NotFound error is swallowed only when the caller asked to ignore it. A NotFound for a
        /// known object is logged and also swallowed, so the caller gets null. Any other error is
        /// rethrown as a new ManagementException carrying the property name and the object's CIM
        /// text.
        /// </summary>
        private static void ProcessManagementException(ManagementException ex, ManagementBaseObject managementBaseObject, string propertyName, bool ignoreManagementNotFoundException)
        {
            if ((ex.ErrorCode != ManagementStatus.NotFound) || (!ignoreManagementNotFoundException))
            {
                if ((ex.ErrorCode == ManagementStatus.NotFound) && (managementBaseObject != null))
                {
                    Log.WarnFormat("Property with name: '{0}' not found in object '{1}'", propertyName, managementBaseObject.GetCimText());
                }
                else
                {
                    // WARN: - for unknown reason thrown COMException are re-thrown as ManagementException; to avoid examining all such cases, convert this ManagementException to a new ManagementException
                    string errMsg = string.Format("Can't get property with name: '{0}' from object '{1}'. Error: {2}", propertyName, (managementBaseObject != null) ? managementBaseObject.GetCimText() : "<<null object>>", ex.Message);
                    Log.WarnFormat(errMsg);
                    throw new ManagementException(errMsg);
                }
            }
        }

        /// <summary>
        /// Only the RPC-unavailable and shutting-down COM errors are rethrown, with context. Every
        /// other COMException is swallowed here, so the caller receives null.
        /// </summary>
        private static void ProcessCOMException(COMException ex, ManagementBaseObject managementBaseObject, string propertyName)
        {
            if ((ex.ErrorCode == Win32Errors.GetHRFromWin32Error(1722)) ||
                (ex.ErrorCode == -2147417848))// The source object is shutting down.
            {
                // WARN: - for unknown reason thrown COMException are re-thrown as COMException; to avoid examining all such cases, convert this COMException to a new COMException
                string errMsg = string.Format("Can't get property with name: '{0}' from object '{1}'. Error: {2}", propertyName, (managementBaseObject != null) ? managementBaseObject.GetCimText() : "<<null object>>", ex.Message);
                Log.WarnFormat(errMsg);
                throw new COMException(errMsg, ex);
            }
        }

        /// <summary>
        /// Decides whether a failure is worth a retry. COM and management error codes are checked
        /// against CheckCanContinueWithErrorCode. The InvalidCastException case covers an adapter
        /// that is still initializing. Inner exceptions are walked recursively, so a wrapped
        /// transient error is retried too.
        /// </summary>
        private static bool ProcessException(Exception ex)
        {
            var cex = ex as COMException;
            if (null != cex)
            {
                if (CheckCanContinueWithErrorCode(cex.ErrorCode))
                    return true;
            }

            var mex = ex as ManagementException;
            if (null != mex)
            {
                // ManagementStatus values are compared as ints against the same HRESULT list used
                // for COM errors.
                if (CheckCanContinueWithErrorCode((int)mex.ErrorCode))
                    return true;
            }

            // HResult -2147467262 happens after Enable-NetAdapter (while adapter is initializing)
            var cast = ex as InvalidCastException;
            if ((null != cast) && (cast.HResult == -2147467262))
                return true;

            var innerEx = ex.InnerException;

            return null != innerEx && ProcessException(innerEx);
        }

        /// <summary>
        /// Lists the error codes taken as transient: RPC failures 1722, 1726 and 1728 after
        /// conversion to HRESULTs, the call on an interface marshalled for a different thread, and
        /// the server object shutting down. Every other code counts as a real failure and is not
        /// retried.
        /// </summary>
        private static bool CheckCanContinueWithErrorCode(int errorCode)
        {
            return (errorCode == Win32Errors.GetHRFromWin32Error(1722) ||
                // The server is unavailable. This problem is most likely related to network connectivenss and is usually transient
                errorCode == Win32Errors.GetHRFromWin32Error(1726) ||
                errorCode == Win32Errors.GetHRFromWin32Error(1728) ||
                errorCode == -2147417842) //0x8001010E - The application called an interface that was marshalled for a different thread.
                || (errorCode == -2147417848); // The source object is shutting down.
        }

		/// <summary>
		/// Returns the WMI path of the ManagementObject.
		/// </summary>
		/// <param name="managementObject">The management object.</param>
		/// <returns>The WMI path of the ManagementObject.</returns>
		public static string ReturnPath(this ManagementObject managementObject)
		{
			// The object passed in is disposed. Callers must not use it after this call.
			using (managementObject)
			{
				// A null object gives null without throwing, since disposing a null in a using
				// block is allowed.
				return (null != managementObject) ? managementObject.Path.Path : null;
			}
		}

		/// <summary>
		/// Executes a method represented by this management object.
		/// </summary>
		/// <param name="managementObject">The management object.</param>
		/// <param name="methodName">The name of the method to execute.</param>
		/// <param name="inParams">Set to null (or Nothing in VB) when invoking static methods. 
		/// An object that represents the input parameters to the method. Retrieve this parameter object by calling the ManagementBaseObject.GetMethodParameters method. 
		/// You can then initialize the properties of the parameter object and pass the parameter object as inParams.</param>
		/// <param name="ct"><see cref="T:System.Threading.CancellationToken" /> for cancelling pending object retrieve</param>
		/// <param name="invokeTimeout">the timeout for the operation (the default value is 1 minute)</param>
		/// <returns>An object containing the output parameters to the method. 
		/// If the method is not executed successfully, the object does not contain output parameters.</returns>
		/// <exception cref="System.Runtime.InteropServices.COMException">ManagementObject.Get failed with hresult -2147217411 Reconnect operation adapts shared ManagementScope to the new connect credentials.</exception>
		/// <exception cref="System.UnauthorizedAccessException" />, <exception cref="System.Management.ManagementException" />
		/// Will also throw an exception if the method was not executed successfully on the server.
		public static async Task<ManagementBaseObject> InvokeMethodAsync(this ManagementObject managementObject, string methodName, ManagementBaseObject inParams, CancellationToken ct = default(CancellationToken), TimeSpan invokeTimeout = default(TimeSpan))
		{
			// The blocking WMI call runs on the thread pool. WithCancellation lets the awaiter
			// stop waiting when ct fires, but the WMI call itself may keep running until its own
			// timeout.
			return await Task.Run(() =>
			{
				InvokeMethodOptions ops = new InvokeMethodOptions
				{
					Timeout = invokeTimeout == TimeSpan.Zero ? DefaultInvokeMethodTimeout : invokeTimeout
				};

				return managementObject.RetryInvokeMethod(methodName, inParams, ops);
			}, ct).WithCancellation(ct).ConfigureAwait(false);
		}

		public static async Task<InvokeResult> InvokeMethodResultAsync(this ManagementObject managementObject, string methodName, ManagementBaseObject inParams, CancellationToken ct = default(CancellationToken), TimeSpan invokeTimeout = default(TimeSpan))
		{
		    // Awaits the invocation, then wraps the returned output parameters in an InvokeResult
		    // for the object and method named.
		    var returnObject = await managementObject.InvokeMethodAsync(methodName, inParams, ct, invokeTimeout).ConfigureAwait(false);

            var result = new InvokeResult();
            result.RefreshResult(returnObject, null, managementObject, methodName);
            return result;
		}

        /// <summary>
        /// Returns a description of the WMI error code for a local management management object.
        /// For a management object located on a different machine - returns "Error: {Status}"
        /// </summary>
        /// <param name="invoker">The management invoker.</param>
        /// <param name="returnValue">The return value.</param>
        /// <param name="methodName">The method causing the error.</param>
        /// <returns>
        /// The error message associated to the  <paramref name="returnValue" /> of the management object.
        /// </returns>
        public static string GetWmiErrorMessage(this ManagementObject invoker, int returnValue, string methodName)
		{
			// The error message is read from the class definition. Amended qualifiers are needed
			// to get the localized Values texts.
			using (var timvm = WmiHelper.CreateManagementClass(
				invoker.Scope,
				invoker.ClassPath.ClassName))
			{
				timvm.Options.UseAmendedQualifiers = true;

				// Throws if the class has no method with this name.
				var qualifiers = timvm.Methods[methodName].Qualifiers;

				string errMsg = String.Format("Error: {0}",
					(WmiReturnCode) ((uint) returnValue));

				// When there is no Values qualifier, or no matching ValueMap entry, the message
				// falls back to the WmiReturnCode enum name of the code.
				if (qualifiers.Cast<QualifierData>().Any(q => q.Name == "Values"))
				{
					// ValueMap and Values are parallel arrays. The return code is found as a
					// string in ValueMap, and the text at the same index in Values is used. For
					// example, ValueMap {"0","4096"} with return value 4096 gives idx 1 and
					// Values[1].
					int idx = Array.IndexOf((string[]) qualifiers["ValueMap"].Value,
					                        returnValue.ToString());
					if (idx != -1)
					{
						var values = (string[]) qualifiers["Values"].Value;
						if (idx < values.Length)
							errMsg = String.Format("Error: {0}", values[idx]);
					}
				}

				return errMsg + string.Format(" - when calling {0}", methodName);
			}
		}

		#endregion

		#region ManagementObjectCollection Extensions

		/// <summary>
		/// Gets the first management object in the collection. In case of emty collection throws an Exception
		/// </summary>
		/// <param name="managementObjectCollection">The management object collection.</param>
		/// <returns></returns>
		internal static ManagementObject GetFirst(this ManagementObjectCollection managementObjectCollection)
		{
			// The collection is disposed whether or not an element is found.
			using (managementObjectCollection)
			{
				try
				{
					return managementObjectCollection.Cast<ManagementObject>().First();
				}
				catch (InvalidOperationException ex)
				{
					// An empty collection raises ArgumentException rather than the
					// InvalidOperationException thrown by First().
					throw new ArgumentException("The collection contains no objects",
					                            "managementObjectCollection", ex);
				}
			}
		}

        /// <summary>
        /// Gets the first management object in the collection. In case of emty collection returns null
        /// </summary>
        /// <param name="managementObjectCollection">The management object collection.</param>
        /// <returns></returns>
        public static ManagementObject GetFirstOrDefault(this ManagementObjectCollection managementObjectCollection)
        {
            // Unlike GetFirst, this does not dispose the collection.
            return managementObjectCollection.Cast<ManagementObject>().FirstOrDefault();
        }

		#endregion

		#region ManagementBaseObject Extensions

		/// <overloads>Retrieves the WMI path from the given management base object</overloads>
		/// <summary>
		/// Gets the WMI class name from the given management base object.
		/// </summary>
		/// <param name="managementBaseObject">The management base object.</param>
		/// <returns>The WMI class name</returns>
		public static string GetWmiClassName(this ManagementBaseObject managementBaseObject)
		{
			return (string) managementBaseObject.SystemProperties["__CLASS"].Value;
		}

		/// <summary>
		/// Retrieves the relative path string of the given object.
		/// </summary>
		/// <param name="managementBaseObject">The management object.</param>
		/// <returns>The relative path string of the given object (the WMI property __RELPATH)</returns>
		public static string GetRelativePath(this ManagementBaseObject managementBaseObject)
		{
			return (string) managementBaseObject.SystemProperties["__RELPATH"].Value;
		}

		/// <summary>
		/// Only the value's IConvertible support is checked, not whether the target type can be
		/// converted to. Convert.ChangeType can therefore still throw, for instance when converting
		/// a string to a type it cannot parse.
		/// </summary>
		private static bool CanChangeType(object value, Type conversionType)
		{
			if (null == conversionType)
				return false;

			return value is IConvertible;
		}

		/// <summary>
		/// Gets a property value of a given management base object.
		/// </summary>
		/// <param name="managementBaseObject">The management base object.</param>
		/// <param name="propertyName">The property name.</param>
		/// <param name="ignoreManagementNotFoundException">if set to <c>true</c> no exception is logged
		/// for the property not found condition.</param>
		/// <returns>The property value for the given <paramref name="propertyName"/> parameter.</returns>
		private static object TryGetPropertyValue(this ManagementBaseObject managementBaseObject, string propertyName, bool ignoreManagementNotFoundException = false)
		{
			// This overload never throws for a missing property when NotFound is ignored, and it
			// returns null for every failure that the Process helpers do not rethrow.
			try
			{
                if (ignoreManagementNotFoundException && !managementBaseObject.ContainProperty(propertyName))
                    return null;

				return managementBaseObject[propertyName];
			}
			catch (Exception ex)
			{
				var mex = ex as ManagementException;
				var cex = ex as COMException;

				if (null != mex)
					ProcessManagementException(mex, managementBaseObject, propertyName, ignoreManagementNotFoundException);

				// A ManagementException is also not a COMException, so it reaches the else branch
				// and is logged as an error with a stack trace even after
				// ProcessManagementException has handled it.
				if (null != cex)
					ProcessCOMException(cex, managementBaseObject, propertyName);
				else
					Log.ErrorFormat("Can't get property with name: '{0}'. Error: {1}{2}{3}",
					                             propertyName, ex.Message, Environment.NewLine, new StackTrace(true));
				return null;
			}
		}

		/// <summary>
		/// Gets the value of a ManagementBaseObject property and covert it to type <typeparamref name="T"/>.
		/// </summary>
		/// <typeparam name="T">The type of the property to return.</typeparam>
		/// <param name="managementBaseObject"></param>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="ignoreManagementNotFoundException">if set to <c>true</c> no exception is logged
		/// for the property not found condition.</param>
		/// <returns>The value of a ManagementBaseObject property converted to type <typeparamref name="T"/>.</returns>
		public static T TryGetPropertyValue<T>(this ManagementBaseObject managementBaseObject, string propertyName, bool ignoreManagementNotFoundException = false)
		{
			object result = managementBaseObject.TryGetPropertyValue(propertyName, ignoreManagementNotFoundException);

			if (null == result)
				return default(T);

			return CanChangeType(result, typeof(T)) ? (T)Convert.ChangeType(result, typeof(T)) : (T)result;
		}

		/// <summary>
		/// Determines whether the given object contains the specified property.
		/// </summary>
		/// <param name="managementBaseObject">The management base object.</param>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns><c>true</c> if the ManagementBaseObject contains a property with the specified name.</returns>
		public static bool ContainProperty(this ManagementBaseObject managementBaseObject, string propertyName)
		{
			// The match is ordinal and case-sensitive, unlike GetPropertyOrDefault and
			// GetPropertyValueOrDefault, which ignore case.
			return managementBaseObject.Properties.Cast<PropertyData>().Any(prop => string.CompareOrdinal(prop.Name, propertyName) == 0);
		}

		/// <summary>
		/// Gets an instance of the <see cref="PropertyData"/> object
		/// with specific name from the <see cref="System.Management.ManagementBaseObject.Properties"/> of a given object.
		/// Unlike <see cref="M:System.ManagementBaseObject.GetPropertyValue"/> method returns a default value (<c>null</c>)
		/// when such property is not found instead of throwing an exception.
		/// </summary>
		/// <param name="managementBaseObject">The object containing properties.</param>
		/// <param name="propertyName">Case insensitive name of the property to look for. Cannot be <c>null</c>.</param>
		/// <returns><see cref="T:System.Management.PropertyData"/> or <c>null</c>.</returns>
		public static PropertyData GetPropertyOrDefault(this ManagementBaseObject managementBaseObject, string propertyName)
		{
			// A null object gives null. A null propertyName throws inside the lambda only if the
			// object has properties.
			return managementBaseObject?.Properties.Cast<PropertyData>()
				.FirstOrDefault(p => p.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Gets an instance of the <see cref="PropertyData.Value"/> object
		/// with specific name from the <see cref="System.Management.ManagementBaseObject.Properties"/> of a given object.
		/// Unlike <see cref="M:System.ManagementBaseObject.GetPropertyValue"/> method returns a default value (<c>null</c>)
		/// when such property is not found either doesn't have a value instead of throwing an exception.
		/// </summary>
		/// <param name="managementBaseObject">The object containing properties.</param>
		/// <param name="propertyName">Case insensitive name of the property to look for. Cannot be <c>null</c>.</param>
		/// <returns>Property value or <c>null</c>.</returns>
		public static object GetPropertyValueOrDefault(this ManagementBaseObject managementBaseObject, string propertyName)
		{
			// A property that is found but has a null value looks the same as one that is missing.
			return managementBaseObject?.Properties.Cast<PropertyData>().Where(p => p.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase)).Select(p => p.Value).FirstOrDefault();
		}

		/// <summary>
		/// Returns an XML-like Cim Dtd 2.0 representation of the object as described in 
		/// http://www.dmtf.org/sites/default/files/standards/documents/DSP0004.pdf.
		/// </summary>
		/// <param name="managementBaseObject">The object containing properties.</param>
        /// <returns>An XML formatted text document for the WMI object.</returns>
        public static string GetCimText(this ManagementBaseObject managementBaseObject)
		{
			return managementBaseObject.GetText(TextFormat.CimDtd20);
		}

		/// <summary>
		/// Returns an XML-like WMI Dtd 2.0 representation of the object.
		/// </summary>
		/// <param name="managementBaseObject">The object containing properties.</param>
        /// <returns>An XML formatted text document for the WMI object.</returns>
        public static string GetWmiText(this ManagementBaseObject managementBaseObject)
		{
			return managementBaseObject.GetText(TextFormat.WmiDtd20);
		}

		/// <summary>
		/// Gets the return value of an invoked command. The method will not throw an exception if the property is not found.
		/// </summary>
		/// <param name="managementBaseObject">The object containing properties.</param>
		/// <returns><code>ReturnValue</code> the property value or 0 if not found.</returns>
		public static uint GetReturnValue(this ManagementBaseObject managementBaseObject)
		{
			// A missing ReturnValue, or one that cannot be read, gives 0, which callers cannot
			// tell apart from success.
			return managementBaseObject.TryGetPropertyValue<uint>("ReturnValue");
		}

		/// <summary>
		/// Gets the return code of an invoked command. The method will not throw an exception if the property is not found.
		/// </summary>
		/// <param name="managementBaseObject">The object containing properties.</param>
		/// <returns><c>ReturnValue</c> property value or 0 if not found cast to <see cref="WmiReturnCode"/>.</returns>
		public static WmiReturnCode GetWmiReturnCode(this ManagementBaseObject managementBaseObject)
		{
			return (WmiReturnCode) managementBaseObject.GetReturnValue();
		}

		#endregion

		#region ManagementObjectSearcher extensions

		/// <summary>
		/// Retries to get a ManagementObjectSearcher.
		/// </summary>
		/// <param name="managementObjectSearcher">The management object searcher.</param>
		/// <returns></returns>
		public static ManagementObjectCollection RetryGet(this ManagementObjectSearcher managementObjectSearcher)
		{
			return (ManagementObjectCollection) RetryMethod(managementObjectSearcher, managementObjectSearcher.Get, "Get");
		}

		#endregion

		#region ManagementException Extensions

        /// <summary>
        /// Determines whether this instance is shutting down exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>
        ///   <c>true</c> if [is shutting down exception] [the specified exception]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsShuttingDown(this ManagementException exception)
		{
			return exception.ErrorCode == ManagementStatus.ShuttingDown;
		}

		/// <summary>
		/// Determines whether this instance is pending operation exception.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns>
		///   <c>true</c> if [is pending operation exception] [the specified exception]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsPendingOperation(this ManagementException exception)
		{
			// Treated as pending only when the WMI error object has a StatusCode of 997, which is
			// ERROR_IO_PENDING.
			if (null == exception.ErrorInformation)
				return false;

			var eInfo = exception.ErrorInformation;
			uint? statusCode = null;

			// The presence check is done first so that a missing StatusCode does not raise a
			// NotFound error.
			if (eInfo.ContainProperty("StatusCode"))
				statusCode = eInfo.TryGetPropertyValue<uint>("StatusCode");
            //ERROR_IO_PENDING
            if ((statusCode.HasValue) && (statusCode.Value == 997))
                return true;
            return false;
		}

		/// <summary>
		/// Builds a ManagementException whose message joins the caller's context with the text for
		/// the status code. ManagementException exposes no public constructor that takes a status,
		/// so the code and the error object are written into its private fields.
		/// </summary>
		private static ManagementException CreateManagementException(string message, ManagementStatus status, ManagementBaseObject statusObject, ManagementException exception = null)
		{
			// we don't want to generate huge unnecessary strings, so we cache the part of the message that can easily 
			// be reused with thousands of errors
			string strError = null;

			// retrieve the message that complements the status code
			// in case the status code is provider related, we don't need to add its description
			if ((status == ManagementStatus.ProviderFailure) || (status == ManagementStatus.ProviderLoadFailure) ||
				(status == ManagementStatus.ProviderNotCapable))
				strError = "WMI provider failure";
			else
			{
				// retrieve the message based on the status code
				var mi = typeof(ManagementException).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).FirstOrDefault(m => m.Name == "GetMessage" &&
					m.GetParameters().Any(p => p.ParameterType == typeof(ManagementStatus)));

				if (null != mi)
					strError = (string)mi.Invoke(null, new object[] { status });
			}

            var detailedException = new ManagementException(string.Format("{0}. Error: {1}", message, strError ?? "Unknown error"), exception);			
			Utils.SetNonPublicField("errorCode", detailedException, status);
			// The original exception's ErrorInformation is preferred over the status object passed
			// in.
			Utils.SetNonPublicField("errorObject", detailedException, exception?.ErrorInformation ?? statusObject);

			return detailedException;
		}

		/// <summary>
		/// Enrich the given management exception with additional context information on the
		/// failing operation such as the failing host (optional) or management path of the WMI
		/// object (optional), or both.
		/// </summary>
		/// <param name="exception">the non-public exception from <paramref name="exception"/> will be retrieved and logged</param>
		/// <param name="message">The message: for example "failed to get property X", possibly more
		/// information that is of interest 
		/// (like the target host name or the WMI management path)</param>
		/// <param name="statusObject">the additional custom status information passed back with
		/// the exception</param>
		/// <returns>
		/// A new <see cref="ManagementException" /> with
		/// detailed information about the error scenario
		/// </returns>
		public static ManagementException CreateDetailedException(this ManagementException exception, string message, ManagementBaseObject statusObject = null)
		{
			return CreateManagementException(message, exception.ErrorCode, statusObject, exception);
		}

		#endregion

		#region UnauthorizedAccessException extensions

		/// <summary>
		/// Creates the detailed exception for a given <paramref name="scope" /> and the message "Access denied".
		/// </summary>
		/// <param name="exception">Launch target invokeParams</param>
		/// <param name="scope">The scope causing <see cref="UnauthorizedAccessException"/>.</param>
		/// <returns>A new <see cref="ManagementException"/> with
		/// detailed information about the error scenario.</returns>
		public static UnauthorizedAccessException CreateDetailedException(this UnauthorizedAccessException exception, ManagementScope scope)
		{
			// GetServer never returns null, because it throws or falls back to "localhost", so the
			// ?? fallback never applies.
			return exception.CreateDetailedException(string.Format("to host: '{0}'", scope.GetServer() ?? "localhost"), scope.GetAccount());
		}

		/// <summary>
		/// Creates the detailed exception for the given <paramref name="connectionName"/> and the message “Access denied”.
		/// </summary>
		/// <exception cref="UnauthorizedAccessException">Launch target invokeParams</exception>
		/// <param name="exception">Launch target invokeParams</param>
		/// <param name="connectionName">Scope connectivity information</param>
		/// <param name="account">WMI connection account information</param>
		/// <returns>Detailed connection info <see cref="UnauthorizedAccessException"/></returns>
		public static UnauthorizedAccessException CreateDetailedException(this UnauthorizedAccessException exception, string connectionName, string account)
		{
			string msg = string.Format("Wrong credentials specified for connection {0} (account: '{1}')", connectionName, account);
			
			return new UnauthorizedAccessException(msg, exception);
		}

		#endregion

		#region COMException Extensions

		/// <summary>
		/// Determines whether this instance is shutting down exception.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns>
		///   <c>true</c> if [is shutting down exception] [the specified exception]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsShuttingDown(this COMException exception)
		{
			// Compares against Win32 error 1115 turned into an HRESULT, not against the WMI
			// ShuttingDown status.
			return exception.HResult == Win32Errors.GetHRFromWin32Error(1115);
		}

		/// <summary>
		/// Creates the detailed exception for a given scope and the message as the original <paramref name="exception" />parameter's message prepended.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="scope">The scope that caused the <paramref name="exception" />.</param>
		/// <returns>A new <see cref="COMException"/> with
		/// detailed information about the error scenario.</returns>
		public static COMException CreateDetailedException(this COMException exception, ManagementScope scope)
		{
			return exception.CreateDetailedException(string.Format( "host: '{0}' (WMI namespace: '{1}')" , scope.GetServer() , scope.Path.NamespacePath ) , scope.GetAccount());
		}

		/// <summary>
		/// Creates the COM exception.
		/// </summary>
		/// <param name="exception">Thrown <see cref="COMException"/></param>
		/// <param name="connectionName">Name of the connection.</param>
		/// <param name="account">WMI connection account information</param>
		/// <returns>A <see cref="COMException"/> starting with the actual message of the
		/// thrown exception and the specified connection description.</returns>
		public static COMException CreateDetailedException(this COMException exception, string connectionName, string account)
		{
            // RPC-unavailable (1722) gets a host-unreachable message. Every other COM error gets a
            // generic message. The original exception is always kept as the inner exception.
            var conn = $"{connectionName} using account: '{account}'" ;
			// COM error 0x800706BA: The RPC server is unavailable. Examples of this error
			// are: the target host is unreachable or a firewall is blocking RPC requests.
            if (exception.ErrorCode == Win32Errors.GetHRFromWin32Error(1722))
                return new COMException($"Host is not reachable. Failed to connect to {conn}. Error: {exception.Message}", exception);

			return new COMException($"COM/RPC error occured during access to {conn}. Error: {exception.Message}", exception);
		}

		#endregion		
		
		#region Exception extensions

		/// <summary>
		/// Determines whether the specified exception is shutting down exception.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns>True if it is known that the <see cref="ManagementScope"/> source of the operation is shutting down.</returns>
		public static bool IsShuttingDown(this Exception exception)
		{
			var mngEx = exception as ManagementException;
			var cEx = exception as COMException;

			return (null != mngEx && IsShuttingDown(mngEx)) || (null != cEx && IsShuttingDown(cEx));
		}

		/// <summary>
		/// Determines whether this instance is special error code.
		/// </summary>
		/// <param name="comEx">The communication ex.</param>
		/// <returns>
		///   <c>true</c> if [is special error code] [the specified com ex]; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsSpecialErrorCode(this COMException comEx)
		{
			// Only the RPC codes 1753 and 70 count as special, and a null exception gives false.
			return null != comEx && (comEx.HResult == Win32Errors.GetHRFromWin32Error( 1753 ) || 
				comEx.HResult == Win32Errors.GetHRFromWin32Error(70));
		}

		#endregion

		#region Private methods

	    internal delegate object ObjectDelegate();

	    internal delegate Task<object> TaskObjectDelegate();

		/// <summary>
		/// Scope-level retry. A non-null result gets the scope assigned to its Scope property
		/// through dynamic binding, so the result type must have a settable Scope property, or a
		/// runtime binder error is raised. That error is not among the transient failures, so it is
		/// thrown without a retry.
		/// </summary>
		internal static object RetryMethod(ManagementScope scope, ObjectDelegate method, int retryAttempts = DefaultRetryAttempts)
		{
			while (true)
			{
				try
				{
					if (!scope.IsConnected)
						scope.Reconnect();

					// The result is typed dynamic so that one helper can attach the scope to
					// whatever object type the delegate returns.
					dynamic result = method();

					if (null != result)
						result.Scope = scope;

					return result;
				}
				catch (Exception ex)
				{
					if (!ProcessException(ex))
						throw;

					if ((--retryAttempts) < 0)
						throw;

					scope.Reconnect();
				}
			}
		}

		/// <summary>
		/// Wraps a call on a management object with reconnect and retry. Only failures that
		/// ProcessException treats as transient are retried, and each retry reconnects the object's
		/// scope first. With DefaultRetryAttempts = 1 the call runs at most twice. Whatever still
		/// fails is caught by the outer handler and rethrown with the method name, object path and
		/// scope in the message.
		/// </summary>
		private static object RetryMethod(ManagementObject managementObject, ObjectDelegate method,
		                                  string methodName, int retryAttempts = DefaultRetryAttempts)
		{
			while (true)
			{
				try
				{
					try
					{
                        if (!managementObject.Scope.IsConnected)
							managementObject.Scope.Reconnect();

						return method();
					}
					catch (Exception ex)
					{
                        // Non-transient failures are rethrown at once and go straight to the outer
                        // handler without a retry.
                        if (!ProcessException(ex))
							throw;

						// The counter is decremented before the test, so retryAttempts = 1 allows
						// one retry: the first failure brings it to 0 and the second to -1, which
						// rethrows. A value of 0 means no retry at all.
						if ((--retryAttempts) < 0)
							throw;

                        // The scope is reconnected even when it still reports IsConnected, because
                        // a transient RPC failure can leave a connection that looks open but no
                        // longer works.
                        managementObject.Scope.Reconnect();
					}
				}
				catch (Exception outerEx)
				{
					// A ManagementException whose error information has StatusCode 997 is reported
					// as an operation still in progress rather than as a plain failure.
					var mex = outerEx as ManagementException;
					string status = (null != mex && mex.IsPendingOperation()) ? "overlapped I/O operation is in progress" : "failed";
					string errMsg = string.Format("{0} {1} for object: '{2}' on scope: {3}. {4}", methodName, status,
						null != managementObject ? managementObject.Path.Path : Unknown,
						null != managementObject ? managementObject.Scope.GetScopeInfo() : Unknown,
						null != mex ? string.Format("Error code: {0}", mex.ErrorCode) : string.Format("Error: {0}", outerEx.Message));

					// The format string already holds the values it needs, so the extra arguments
					// are not used in the text. Fed an unescaped brace from a path or message, the
					// formatter may throw.
					Log.DebugFormat(errMsg, methodName, ErrorHelper.GetDetailedErrorMessage(outerEx, null));

					// The ManagementException is rebuilt with the same ErrorCode so callers that
					// test the status code still see it, and the management object is kept as the
					// status object.
					if (null != mex)
						throw mex.CreateDetailedException(errMsg, managementObject);

					if (outerEx is UnauthorizedAccessException)
						throw new UnauthorizedAccessException(errMsg, outerEx);

					if (outerEx is COMException)
						throw new COMException(errMsg, outerEx);

					// Any other exception type is rethrown with its original stack, without
					// context being added.
					throw;
				}
			}
		}

		/// <summary>
		/// The same retry scheme as for management objects, applied to a searcher. Messages name
		/// the WQL query string instead of an object path.
		/// </summary>
		private static object RetryMethod(ManagementObjectSearcher managementObjectSearcher, ObjectDelegate method,
		                                  string methodName, int retryAttempts = DefaultRetryAttempts)
		{
			while (true)
			{
				try
				{
					try
					{
						if (!managementObjectSearcher.Scope.IsConnected)
							managementObjectSearcher.Scope.Reconnect();

						return method();
					}
					catch (Exception ex)
					{
                        if (!ProcessException(ex))
							throw;

						if ((--retryAttempts) < 0)
							throw;

                        managementObjectSearcher.Scope.Reconnect();
					}
				}
				catch (ManagementException mex)
				{
					// ManagementExceptions are caught before the general handler, so they always
					// come back with their status code kept and the query and scope added to the
					// message.
					throw mex.CreateDetailedException(string.Format("{0} failed for object: '{1}' on scope: {2}. Error code: {3}",
						methodName, managementObjectSearcher.Query.QueryString, managementObjectSearcher.Scope.GetScopeInfo(), mex.ErrorCode));
				}
				catch (Exception outerEx)
				{
					var cex = outerEx as COMException;
					string errMsg = string.Format("{0} failed for query: '{1}' ", methodName, managementObjectSearcher?.Query.QueryString ?? Unknown) +
						string.Format("on scope: {0}", null != managementObjectSearcher ? managementObjectSearcher.Scope.GetScopeInfo() : Unknown);

					// RPC errors 1753 and 70 are left out of the debug log, though they are still
					// wrapped and thrown below.
					if (null != cex && !cex.IsSpecialErrorCode())
						Log.DebugFormat(errMsg + ". Error: {0}", ErrorHelper.GetDetailedErrorMessage(outerEx, null));

					if (outerEx is UnauthorizedAccessException)
						throw new UnauthorizedAccessException(errMsg, outerEx);

					if (null != cex)
						throw new COMException(errMsg, outerEx);

					throw;
				}
			}
		}

		#endregion

		#region ManagementObject methods

		/// <summary>
		/// Retrieves the set of associated objects between a management object and another management object
		/// with retries. The method is wrapping the <see cref="ManagementObject.GetRelationships(string, string, string, bool, EnumerationOptions)"/>
		/// method of <paramref name="managementObject"/>.
		/// </summary>
		/// <param name="managementObject">The management object.</param>
		/// <param name="relationshipClass">The relationship class.</param>
		/// <param name="relationshipQualifier">The name of the property on the relationship that 
		/// should be its reference to the other object. This parameter can be null.</param>
		/// <param name="thisRole">The name of the role played by the other object in the relationship. This parameter can be null.</param>
		/// <param name="classDefinitionsOnly">true to return only the class definitions of the related objects; false to return instances.</param>
		/// <param name="options">The retrieval options.</param>
		/// <returns>
		/// An instance of ManagementObjectCollection that represents the collection of related objects
		/// </returns>
		public static ManagementObjectCollection RetryGetRelationships(this ManagementObject managementObject, string relationshipClass, string relationshipQualifier = null, string thisRole = null, bool classDefinitionsOnly = false, EnumerationOptions options = null)
		{
            // Workaround for UAC issue that returns zero results on disabling UAC:
            // http://blogs.technet.com/b/heyscriptingguy/archive/2013/08/27/re-enabling-wmi-access-when-the-uac-is-enabled.aspx

            var query = new RelationshipQuery(managementObject.Path.Path, relationshipClass, relationshipQualifier, thisRole, classDefinitionsOnly);

            // The options argument is ignored and null is passed in its place. This call is not
            // run through RetryMethod.
            return WmiHelper.GetWmiObjectsQuery(managementObject.Scope, (WqlObjectQuery)query, (EnumerationOptions)null);
        }

		/// <summary>
		/// Retries to invoke a ManagementObject method with arguments.
		/// </summary>
		/// <param name="managementObject">The management object.</param>
		/// <param name="methodName">Name of the method.</param>
		/// <param name="args">The arguments array.</param>
		/// <returns></returns>
		public static object RetryInvokeMethod(this ManagementObject managementObject, string methodName, object[] args)
		{
			return RetryMethod(managementObject, () => managementObject.InvokeMethod(methodName, args), string.Format("Invoke method '{0}'", methodName));
		}

		/// <summary>
		/// Retries to invoke a ManagementObject method with parameter and options.
		/// </summary>
		/// <param name="managementObject">The management object.</param>
		/// <param name="methodName">Name of the method.</param>
		/// <param name="inParameters">The in parameters.</param>
		/// <param name="options">The invoke method options.</param>
		/// <returns></returns>
		public static ManagementBaseObject RetryInvokeMethod(this ManagementObject managementObject, string methodName,
		                                                     ManagementBaseObject inParameters = null, InvokeMethodOptions options = null)
		{
			return (ManagementBaseObject) RetryMethod(managementObject, () => managementObject.InvokeMethod(methodName, inParameters, options),
			                                        string.Format("Invoke method '{0}'", methodName));
		}

        /// <summary>
		/// Retries to get method parameters to a ManagementObject.
		/// </summary>
		/// <param name="managementObject">The management object.</param>
		/// <param name="methodName">Name of the method.</param>
		/// <returns></returns>
        public static ManagementBaseObject RetryGetMethodParameters(this ManagementObject managementObject,
                                                             string methodName)
        {
            return (ManagementBaseObject)RetryMethod(managementObject, () => managementObject.GetMethodParameters(methodName), string.Format("Get parameters of method '{0}'", methodName));        
        }

        /// <summary>
        /// Retries to get properties to a ManagementObject.
        /// </summary>
        /// <param name="managementObject">The management object.</param>
        /// <returns></returns>
        public static void RetryGet(this ManagementObject managementObject)
        {
            RetryMethod(managementObject, () => { managementObject.Get(); return null; }, "Get");
        }

        /// <summary>
        /// Retries to save the ManagementObject's properties.
        /// </summary>
        /// <param name="managementObject">The management object.</param>
        /// <param name="putOptions">The options.</param>
        /// <returns></returns>
        public static ManagementPath RetryPut(this ManagementObject managementObject, PutOptions putOptions = null)
        {
            return (ManagementPath) RetryMethod(managementObject, () => managementObject.Put(putOptions), "Put");
        }

		/// <summary>
		/// Retrieves a collection of ManagementObjects that represent the related objects.
		/// </summary>
		/// <param name="managementObject">Class or instance path from which the relationship is followed.</param>
		/// <param name="relatedClass">Filter for the objects in the resulting collection to which the source is related. Must be a valid CIM class name, or null to ignore.</param>
		/// <param name="relationshipClass">Filter for the type of relationships to be followed. Must be a valid CIM class name, or null to ignore.</param>
		/// <param name="relationshipQualifier">Property name on the relationship that should be its reference to the source instance. This parameter can be null to ignore.</param>
		/// <param name="relatedQualifier">Property name on the objects to which the source is related that is the reference to the other end of the relationship. This parameter can be null to ignore.</param>
		/// <param name="relatedRole">Role property that the objects to which the source is related should have. This parameter can be null to ignore</param>
		/// <param name="thisRole">Role property that the objects to which the source is related should have. This parameter can be null to ignore.</param>
		/// <param name="classDefinitionsOnly">Indicates whether to return only the paths to the instances(if true) or instances (if false) of the associated management objects.</param>
		/// <param name="options">Specifies additional options for the query</param>
		/// <returns>
		/// An instance of ManagementObjectCollection that represents the collection of related objects.
		/// </returns>
		/// <exception cref="ManagementException"><paramref name="managementObject"/> is not found</exception>
		/// <exception cref="UnauthorizedAccessException">The user does not have administrative access to the server</exception>
		public static ManagementObjectCollection RetryGetRelated(this ManagementObject managementObject, string relatedClass = null,
			string relationshipClass = null, string relationshipQualifier = null, string relatedQualifier = null, string relatedRole = null,
			string thisRole = null, bool classDefinitionsOnly = false, EnumerationOptions options = null)
		{
			return (ManagementObjectCollection)RetryMethod(managementObject, () =>
				{
					// Workaround for UAC issue that returns zero results on disabling UAC:
		            // http://blogs.technet.com/b/heyscriptingguy/archive/2013/08/27/re-enabling-wmi-access-when-the-uac-is-enabled.aspx
		            var query = new RelatedObjectQuery(managementObject.Path.Path, relatedClass, relationshipClass,
		                                               relatedQualifier, relationshipQualifier, relatedRole, thisRole,
		                                               classDefinitionsOnly);

		            // The enumeration options argument is ignored here as well. Only the query
		            // itself goes through the retry wrapper.
		            return WmiHelper.GetWmiObjectsQuery(managementObject.Scope, (WqlObjectQuery)query, (EnumerationOptions)null);
				}, 
				"GetRelated");
		}


		/// <summary>Retrieves the first management object from a management object and another management object.</summary>
		/// <returns>Returns a ManagementObject that represents the first related object.</returns>
		/// <param name="managementObject">Class or instance path from which the relationship is followed. </param>
		/// <param name="relatedClass">Filter for the objects in the resulting collection to which the source is related. Must be a valid CIM class name, or null to ignore. </param>
		/// <param name="relationshipClass">Filter for the type of relationships to be followed. Must be a valid CIM class name, or null to ignore. </param>
		/// <param name="relationshipQualifier">Property name on the relationship that should be its reference to the source instance. This parameter can be null to ignore. </param>
		/// <param name="relatedQualifier">Property name on the objects to which the source is related that is the reference to the other end of the relationship. This parameter can be null to ignore. </param>
		/// <param name="relatedRole">Role property that the objects to which the source is related should have. This parameter can be null to ignore. </param>
		/// <param name="thisRole">Role property that the objects to which the source is related should have. This parameter can be null to ignore. </param>
		/// <param name="classDefinitionsOnly">Indicates whether to return only the paths to the instances (if true) or instance (if false) of the associated management objects. </param>
		/// <param name="options">Specifies additional options for the query. </param>
		/// <exception cref="T:System.Management.ManagementException"><paramref name="managementObject"/> is not found.</exception>
		/// <exception cref="UnauthorizedAccessException">The user does not have administrative access to the server.</exception>
		public static ManagementObject RetryGetFirstRelated(this ManagementObject managementObject, string relatedClass = null,
			string relationshipClass = null, string relationshipQualifier = null, string relatedQualifier = null, string relatedRole = null,
			string thisRole = null, bool classDefinitionsOnly = false, EnumerationOptions options = null)
		{
			return (ManagementObject)RetryMethod(managementObject, 
				() => {
               
					// Workaround for UAC issue that returns zero results on disabling UAC:
                    // http://blogs.technet.com/b/heyscriptingguy/archive/2013/08/27/re-enabling-wmi-access-when-the-uac-is-enabled.aspx
                    var queryString = new RelatedObjectQuery(managementObject.Path.Path, 
                                                             relatedClass, 
                                                             relationshipClass,
                                                             relatedQualifier, 
                                                             relationshipQualifier, 
                                                             relatedRole, 
                                                             thisRole,
                                                             classDefinitionsOnly).QueryString;

                    // Returns only the first object of the query result.
                    return WmiHelper.GetFirstWmiObjectQuery(managementObject.Scope, queryString, (EnumerationOptions)null);
				}, 
				"GetFirstRelated");
		}

		/// <summary>Retrieves the first management object from a management object and another management object.</summary>
		/// <returns>Returns a ManagementObject that represents the first related object.</returns>
		/// <param name="managementObject">Class or instance path from which the relationship is followed. </param>
		/// <param name="relatedClass">Filter for the objects in the resulting collection to which the source is related. Must be a valid CIM class name, or null to ignore. </param>
		/// <param name="relationshipClass">Filter for the type of relationships to be followed. Must be a valid CIM class name, or null to ignore. </param>
		/// <param name="relationshipQualifier">Property name on the relationship that should be its reference to the source instance. This parameter can be null to ignore. </param>
		/// <param name="relatedQualifier">Property name on the objects to which the source is related that is the reference to the other end of the relationship. This parameter can be null to ignore. </param>
		/// <param name="relatedRole">Role property that the objects to which the source is related should have. This parameter can be null to ignore. </param>
		/// <param name="thisRole">Role property that the objects to which the source is related should have. This parameter can be null to ignore. </param>
		/// <param name="classDefinitionsOnly">Indicates whether to return only the paths to the instances (if true) or instance (if false) of the associated management objects. </param>
		/// <param name="options">Specifies additional options for the query. </param>
		/// <exception cref="T:System.Management.ManagementException"><paramref name="managementObject"/> is not found.</exception>
		/// <exception cref="UnauthorizedAccessException">The user does not have administrative access to the server.</exception>
		/// <returns><c>null</c> or an instance of <see cref="System.Management.ManagementObject"/> if found</returns>
		public static ManagementObject RetryGetFirstOrDefaultRelated(this ManagementObject managementObject, string relatedClass = null,
			string relationshipClass = null, string relationshipQualifier = null, string relatedQualifier = null, string relatedRole = null,
			string thisRole = null, bool classDefinitionsOnly = false, EnumerationOptions options = null)
		{
			// Blocks on the asynchronous version, so calling this from a context that owns a
			// single thread can deadlock.
			return RetryGetFirstOrDefaultRelatedAsync(managementObject, relatedClass, relationshipClass, relationshipQualifier,
				relatedQualifier, relatedRole, thisRole, classDefinitionsOnly, options).GetResult();
		}

		/// <summary>
		/// Retrieves the first management object from a management object and another management object.
		/// </summary>
		/// <param name="managementObject">Class or instance path from which the relationship is followed. </param>
		/// <param name="relatedClass">Filter for the objects in the resulting collection to which the source is related. Must be a valid CIM class name, or null to ignore. </param>
		/// <param name="ct">The <see cref="System.Threading.CancellationToken"/> for cancelling pending related objects retrieve.</param>
		/// <returns></returns>
		/// <exception cref="System.Management.ManagementException"><paramref name="managementObject"/> is not found.</exception>
		/// <exception cref="UnauthorizedAccessException">The user does not have administrative access to the server.</exception>
		/// <exception cref="System.Threading.Tasks.TaskCanceledException">Task has been canceled</exception>
		/// <example>The following example <b>JUST AN EXAMPLE : uptime of the computer</b>
		/// <code lang="cs">
		/// <para>var lastBootUpTimeRelationship = scope.Data.GetFirstOrDefault("Win32_OperatingSystem").RetryGetFirstOrDefaultRelatedAsync(Win32LastBootUpTimeRelationship.ClassName, ct);</para>
		/// <para>DateTime time = ManagementDateTimeConverter.ToDateTime(lastBootUpTime.GetPropertyValue("BootUpTime"));</para>
		/// <para>return System.Environment.TickCount - DateTime.Now.Subtract(time).TotalMilliseconds;</para>
		/// </code>
		/// </example>
		public static Task<ManagementObject> RetryGetFirstOrDefaultRelatedAsync(this ManagementObject managementObject,
													string relatedClass, CancellationToken ct)
		{
			return RetryGetFirstOrDefaultRelatedAsync(managementObject, relatedClass, null, null, null, null, null, false, null, ct);
		} // RetryGetFirstOrDefaultRelatedAsync

		/// <summary>
		/// Retrieves the first management object from a management object and another management object.
		/// </summary>
		/// <param name="managementObject">Class or instance path from which the relationship is followed.</param>
		/// <param name="relatedClass">Filter for the objects in the resulting collection to which the source is related. Must be a valid CIM class name, or null to ignore.</param>
		/// <param name="relationshipClass">Filter for the type of relationships to be followed. Must be a valid CIM class name, or null to ignore.</param>
		/// <param name="relationshipQualifier">Property name on the relationship that should be its reference to the source instance. This parameter can be null to ignore.</param>
		/// <param name="relatedQualifier">Property name on the objects to which the source is related that is the reference to the other end of the relationship. This parameter can be null to ignore.</param>
		/// <param name="relatedRole">Role property that the objects to which the source is related should have. This parameter can be null to ignore.</param>
		/// <param name="thisRole">Role property that the objects to which the source is related should have. This parameter can be null to ignore.</param>
		/// <param name="classDefinitionsOnly">Indicates whether to return only the paths to the instances (if true) or instance (if false) of the associated management objects.</param>
		/// <param name="options">Specifies additional options for the query.</param>
		/// <param name="ct">The <see cref="System.Threading.CancellationToken"/> for cancelling pending query result.</param>
		/// <returns></returns>
		/// <exception cref="System.Threading.Tasks.TaskCanceledException">Task has been canceled</exception>
		/// <example>The following example 
		/// <code lang="cs">
		/// <para>var mOSSettingData = top.GetFirstRelatedAsync(null, Win32VirtualizationOperatingSystemSettingDataMOSSettingDataForOS.ClassName, null, null, "managedElement", "settingData");</para>
		/// <para>mOSSettingData.Result.SetConfigurationLocation(targetPath);</para>
		/// </code>
		/// </example>
		public static async Task<ManagementObject> RetryGetFirstOrDefaultRelatedAsync(this ManagementObject managementObject, string relatedClass = null,
			string relationshipClass = null, string relationshipQualifier = null, string relatedQualifier = null, string relatedRole = null,
			string thisRole = null, bool classDefinitionsOnly = false, EnumerationOptions options = null, 
			CancellationToken ct = default(CancellationToken))
		{
			if (null == options)
				options = new EnumerationOptions { BlockSize = 1, Rewindable = false, DirectRead = true, EnsureLocatable = true };

			var query = new RelatedObjectQuery(managementObject.Path.Path, relatedClass, relationshipClass, relatedQualifier, relationshipQualifier, relatedRole, thisRole, classDefinitionsOnly);
			var res = await WmiHelper.GetWmiObjectsQueryAsync(managementObject.Scope, query, options, ct).ConfigureAwait(false);

            // An empty result gives null rather than throwing.
            return res.FirstOrDefault();
        }
		#endregion

	}
}
