using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.WMI.Exceptions;

namespace LorreTro.WMI
{
    /// <summary>
    /// Scopes, connection options, objects, queries and namespaces. The helpers that take a scope
    /// first are also ManagementScope extensions, except those that Extensions already wraps
    /// (GetScope, GetScopeAsync, Reconnect, Disconnect, GetConnectionType, the namespace checks and
    /// GetManagementObjectByInstanceId).
    /// </summary>
    public static class WmiHelper
    {
        private const string CimV2Namespace = @"root\cimv2";
        private const string VirtualizationNamespace = @"root\virtualization";
        private const string VirtualizationV2Namespace = @"root\virtualization\v2";
        private const string ClusterNamespace = @"root\MSCluster";
        private const string ServerManagerNamespace = @"root\Microsoft\Windows\ServerManager";
        private const string CylenoNamespace = @"root\CylenoBS";

        /// <summary>
        /// A new object on every read, so a caller that changes it (Rewindable, Timeout) changes
        /// only its own copy.
        /// </summary>
        public static EnumerationOptions DefaultEnumerationOptions =>
            new EnumerationOptions { ReturnImmediately = true, Rewindable = false };

        #region Namespaces

        public static string GetNamespaceName(this WmiConnectionType connectionType)
        {
            switch (connectionType)
            {
                case WmiConnectionType.RootVirtual:
                case WmiConnectionType.RootVirtualDefault:
                    return VirtualizationNamespace;
                case WmiConnectionType.RootVirtualV2:
                    return VirtualizationV2Namespace;
                case WmiConnectionType.Cluster:
                    return ClusterNamespace;
                case WmiConnectionType.ServerManager:
                    return ServerManagerNamespace;
                case WmiConnectionType.CylenoBs:
                    return CylenoNamespace;
                default:
                    // root\cimv2 is also the namespace WMI itself takes when none is named.
                    return CimV2Namespace;
            }
        }

        /// <summary>
        /// The connection type of the scope's namespace; Unknown for a namespace not listed.
        /// </summary>
        public static WmiConnectionType GetConnectionType(ManagementScope scope)
        {
            if (null == scope)
                throw new ArgumentNullException(nameof(scope));

            var ns = scope.Path.NamespacePath;
            if (string.IsNullOrEmpty(ns))
                return WmiConnectionType.CimV2;

            foreach (var type in new[]
                     {
                         WmiConnectionType.CimV2, WmiConnectionType.RootVirtual, WmiConnectionType.RootVirtualV2,
                         WmiConnectionType.Cluster, WmiConnectionType.ServerManager, WmiConnectionType.CylenoBs
                     })
            {
                if (string.Equals(ns, type.GetNamespaceName(), StringComparison.OrdinalIgnoreCase))
                    return type;
            }

            return WmiConnectionType.Unknown;
        }

        public static bool IsVirtualizationV2NamespaceScope(ManagementScope scope)
        {
            return GetConnectionType(scope) == WmiConnectionType.RootVirtualV2;
        }

        /// <summary>
        /// The v2 namespace of Windows Server 2012 R2 or later.
        /// </summary>
        public static bool IsVirtualizationV2R2NamespaceScope(ManagementScope scope)
        {
            return IsVirtualizationV2NamespaceScope(scope) && scope.GetScope(WmiConnectionType.CimV2).GetVersion().IsAtLeastWin2012R2();
        }

        /// <summary>
        /// The v2 namespace of Windows Server 2016 or later.
        /// </summary>
        public static bool IsVirtualizationV2Server2016NamespaceScope(ManagementScope scope)
        {
            return IsVirtualizationV2NamespaceScope(scope) && scope.GetScope(WmiConnectionType.CimV2).GetVersion().IsAtLeastWin2016();
        }

        public static void ThrowNotSupportedExceptionIfNotV2(this ManagementScope scope)
        {
            if (!IsVirtualizationV2NamespaceScope(scope))
                throw new NotSupportedException($"The operation is not supported in the WMI namespace {scope.GetScopeInfo()}");
        }

        public static void ThrowNotSupportedExceptionIfNotV2(this ManagementObject mo)
        {
            mo.Scope.ThrowNotSupportedExceptionIfNotV2();
        }

        public static void ThrowNotSupportedExceptionIfV2(this ManagementScope scope)
        {
            if (IsVirtualizationV2NamespaceScope(scope))
                throw new NotSupportedException($"The operation is not supported in the WMI namespace {scope.GetScopeInfo()}");
        }

        public static void ThrowNotSupportedExceptionIfV2(this ManagementObject mo)
        {
            mo.Scope.ThrowNotSupportedExceptionIfV2();
        }

        #endregion

        #region Scopes

        public static ConnectionOptions CreateConnectionOptions(string user, SecureString password)
        {
            // Privacy-level packet authentication and impersonation are applied to every
            // connection; credentials only when a user is given, else the caller's identity is used.
            var options = new ConnectionOptions
            {
                EnablePrivileges = true,
                Authentication = AuthenticationLevel.PacketPrivacy,
                Impersonation = ImpersonationLevel.Impersonate
            };

            if (!string.IsNullOrEmpty(user))
            {
                options.Username = user;
                options.SecurePassword = password;
            }

            return options;
        }

        public static ConnectionOptions CreateConnectionOptions(string user, SecureString password, TimeSpan timeout)
        {
            var options = CreateConnectionOptions(user, password);
            if (timeout != TimeSpan.Zero)
                options.Timeout = timeout;

            return options;
        }

        /// <summary>
        /// A connected scope for the namespace of <paramref name="connectionType"/> on the host
        /// (null or empty: this machine). Windows refuses credentials on a local connection, so
        /// they are left out there.
        /// </summary>
        /// <exception cref="WmiManagementException">The namespace can't be connected.</exception>
        /// <exception cref="COMException">The host does not answer.</exception>
        /// <exception cref="UnauthorizedAccessException">The credentials are refused.</exception>
        public static ManagementScope GetScope(string host, WmiConnectionType connectionType, ConnectionOptions connectionOptions = null)
        {
            if (connectionType == WmiConnectionType.RootVirtualDefault)
            {
                try
                {
                    return GetScope(host, WmiConnectionType.RootVirtualV2, connectionOptions);
                }
                catch (WmiManagementException)
                {
                    return GetScope(host, WmiConnectionType.RootVirtual, connectionOptions);
                }
            }

            var scope = CreateScope(host, connectionType.GetNamespaceName(), connectionOptions);
            Connect(scope);
            return scope;
        }

        public static Task<ManagementScope> GetScopeAsync(string host, WmiConnectionType connectionType, ConnectionOptions connectionOptions = null)
        {
            return Task.Run(() => GetScope(host, connectionType, connectionOptions));
        }

        /// <summary>
        /// The scope itself when it already is in the namespace asked for (connected if it was
        /// not), else a new connected scope for that namespace on the same host with the same
        /// options. A null scope means this machine.
        /// </summary>
        public static ManagementScope GetScope(ManagementScope scope, WmiConnectionType connectionType)
        {
            if (null == scope)
                return GetScope((string)null, connectionType);

            var current = GetConnectionType(scope);
            if (connectionType == WmiConnectionType.Unknown || connectionType == current ||
                (connectionType == WmiConnectionType.RootVirtualDefault &&
                 (current == WmiConnectionType.RootVirtualV2 || current == WmiConnectionType.RootVirtual)))
            {
                if (!scope.IsConnected)
                    Connect(scope);
                return scope;
            }

            return GetScope(scope.Path.Server, connectionType, scope.Options);
        }

        public static Task<ManagementScope> GetScopeAsync(ManagementScope scope, WmiConnectionType connectionType)
        {
            return Task.Run(() => GetScope(scope, connectionType));
        }

        /// <summary>
        /// A new connected scope on the same host with a copy of the options, for the namespace of
        /// <paramref name="connectionType"/> (Unknown: the scope's own namespace). With
        /// <paramref name="require64BitProvider"/> the 64-bit provider is asked for, as a 32-bit
        /// process needs for the registry.
        /// </summary>
        public static Task<ManagementScope> GetCloneScopeAsync(ManagementScope scope, WmiConnectionType connectionType, bool require64BitProvider)
        {
            if (null == scope)
                throw new ArgumentNullException(nameof(scope));

            return Task.Run(() =>
            {
                var options = (ConnectionOptions)scope.Options.Clone();
                if (require64BitProvider)
                {
                    options.Context.Add("__ProviderArchitecture", 64);
                    options.Context.Add("__RequiredArchitecture", true);
                }

                if (connectionType == WmiConnectionType.Unknown)
                {
                    var clone = CreateScope(scope.Path.Server, scope.Path.NamespacePath, options);
                    Connect(clone);
                    return clone;
                }

                return GetScope(scope.Path.Server, connectionType, options);
            });
        }

        public static ManagementScope GetLocalScope(WmiConnectionType connectionType = WmiConnectionType.CimV2)
        {
            return GetScope((string)null, connectionType);
        }

        /// <summary>
        /// The Hyper-V namespace of this machine: v2 where it exists, else v1.
        /// </summary>
        public static ManagementScope GetLocalVirtualizationScope()
        {
            return GetLocalScope(WmiConnectionType.RootVirtualDefault);
        }

        /// <summary>
        /// Connects the scope again, so a connection broken by the host is opened anew.
        /// </summary>
        public static void Reconnect(ManagementScope scope)
        {
            if (null == scope)
                throw new ArgumentNullException(nameof(scope));

            // Setting the path drops the connection the scope holds.
            scope.Path = scope.Path;
            Connect(scope);
        }

        /// <exception cref="ArgumentNullException"><paramref name="scope"/> is <c>null</c>.</exception>
        public static void Disconnect(ManagementScope scope)
        {
            if (null == scope)
                throw new ArgumentNullException(nameof(scope));

            // Setting the path drops the connection the scope holds; the next use connects again.
            scope.Path = scope.Path;
        }

        public static bool IsLocalScope(this ManagementScope scope)
        {
            return IsLocalHost(scope?.Path?.Server);
        }

        /// <summary>
        /// Whether the host is a node of a failover cluster.
        /// </summary>
        public static bool IsClusterNode(this ManagementScope scope)
        {
            return !string.IsNullOrEmpty(HostInfo.GetClusterName(scope));
        }

        private static bool IsLocalHost(string host)
        {
            if (string.IsNullOrEmpty(host) || host.TrimEnd('.').Length == 0)
                return true;

            var name = host.TrimEnd('.');
            if (string.Equals(name, "localhost", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                return true;

            if (IPAddress.TryParse(name, out var address))
                return IPAddress.IsLoopback(address);

            try
            {
                // The machine's own name, short or fully qualified.
                return string.Equals(name.Split('.')[0], Dns.GetHostName().Split('.')[0], StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static ManagementScope CreateScope(string host, string namespaceName, ConnectionOptions connectionOptions)
        {
            var server = string.IsNullOrEmpty(host) ? "." : host;
            var options = (ConnectionOptions)connectionOptions?.Clone() ?? CreateConnectionOptions(null, null);
            if (IsLocalHost(server))
            {
                options.Username = null;
                options.SecurePassword = null;
            }

            return new ManagementScope($@"\\{server}\{namespaceName}", options);
        }

        /// <summary>
        /// A namespace that can't be connected comes back as WmiManagementException; access and
        /// RPC failures keep their types and gain the host, namespace and account in the message.
        /// </summary>
        private static void Connect(ManagementScope scope)
        {
            try
            {
                scope.Connect();
            }
            catch (ManagementException ex)
            {
                throw new WmiManagementException($"Can't connect to WMI namespace {scope.GetScopeInfo()}. Error: {ex.Message}", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw ex.CreateDetailedException(scope);
            }
            catch (COMException ex)
            {
                throw ex.CreateDetailedException(scope);
            }
        }

        #endregion

        #region Objects and classes

        /// <summary>
        /// An object bound to the path, read from the host when first used. With
        /// <paramref name="server"/> the path names that server.
        /// </summary>
        public static ManagementObject CreateManagementObject(this ManagementScope scope, string path, ObjectGetOptions options = null, string server = null)
        {
            var mo = new ManagementObject(scope, new ManagementPath(path), options);
            if (!string.IsNullOrEmpty(server))
                mo.Path.Server = server;
            return mo;
        }

        public static ManagementObject CreateManagementObject(this ManagementScope scope, ManagementPath path, ObjectGetOptions options = null)
        {
            return new ManagementObject(scope, path, options);
        }

        public static ManagementClass CreateManagementClass(this ManagementScope scope, string className)
        {
            return new ManagementClass(scope, new ManagementPath(className), null);
        }

        public static ManagementClass CreateManagementClass(this ManagementScope scope, ManagementPath classPath)
        {
            return new ManagementClass(scope, classPath, null);
        }

        /// <summary>
        /// A new, unsaved instance of the class.
        /// </summary>
        public static ManagementObject CreateClassInstance(this ManagementScope scope, string className)
        {
            using (var managementClass = CreateManagementClass(scope, className))
            {
                return managementClass.CreateInstance();
            }
        }

        public static bool ClassExists(this ManagementScope scope, string className)
        {
            try
            {
                using (var managementClass = CreateManagementClass(scope, className))
                {
                    managementClass.Get();
                    return true;
                }
            }
            catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.NotFound || ex.ErrorCode == ManagementStatus.InvalidClass)
            {
                return false;
            }
        }

        /// <summary>
        /// The instance of the class whose InstanceID key is <paramref name="instanceId"/>.
        /// </summary>
        public static ManagementObject GetManagementObjectByInstanceId(ManagementScope scope, string wmiClassName, string instanceId)
        {
            var key = instanceId.Replace("\\", "\\\\").Replace("\"", "\\\"");
            return CreateManagementObject(scope, $"{wmiClassName}.InstanceID=\"{key}\"");
        }

        #endregion

        #region Queries

        public static ManagementObjectCollection GetWmiObjects(this ManagementScope scope, string className, string where = null)
        {
            return GetWmiObjectsQuery(scope, new SelectQuery(className, where), null);
        }

        public static Task<IEnumerable<ManagementObject>> GetWmiObjectsAsync(this ManagementScope scope, string className, string where = null)
        {
            return Task.Run(() =>
            {
                using (var collection = GetWmiObjects(scope, className, where))
                {
                    return (IEnumerable<ManagementObject>)collection.Cast<ManagementObject>().ToList();
                }
            });
        }

        /// <summary>
        /// The first instance of the class.
        /// </summary>
        /// <exception cref="ArgumentException">There is none.</exception>
        public static ManagementObject GetFirstWmiObject(this ManagementScope scope, string className, string where = null, EnumerationOptions options = null)
        {
            return GetWmiObjectsQuery(scope, new SelectQuery(className, where), options ?? DefaultEnumerationOptions).GetFirst();
        }

        /// <summary>
        /// The first instance of the class, or null when there is none.
        /// </summary>
        public static ManagementObject GetFirstOrDefaultWmiObject(this ManagementScope scope, string className, string where = null, EnumerationOptions options = null)
        {
            using (var collection = GetWmiObjectsQuery(scope, new SelectQuery(className, where), options ?? DefaultEnumerationOptions))
            {
                return collection.GetFirstOrDefault();
            }
        }

        public static ManagementObjectCollection GetWmiObjectsQuery(this ManagementScope scope, string query, EnumerationOptions options = null)
        {
            return GetWmiObjectsQuery(scope, new ObjectQuery(query), options);
        }

        /// <summary>
        /// Runs the query through the retrying searcher.
        /// </summary>
        public static ManagementObjectCollection GetWmiObjectsQuery(this ManagementScope scope, ObjectQuery query, EnumerationOptions options)
        {
            var searcher = options == null
                ? new ManagementObjectSearcher(scope, query)
                : new ManagementObjectSearcher(scope, query, options);
            return searcher.RetryGet();
        }

        public static Task<IEnumerable<ManagementObject>> GetWmiObjectsQueryAsync(ManagementScope scope, ObjectQuery query, EnumerationOptions options, CancellationToken ct)
        {
            return Task.Run(() =>
            {
                using (var collection = GetWmiObjectsQuery(scope, query, options))
                {
                    return (IEnumerable<ManagementObject>)collection.Cast<ManagementObject>().ToList();
                }
            }, ct).WithCancellation(ct);
        }

        /// <exception cref="ArgumentException">The query finds nothing.</exception>
        public static ManagementObject GetFirstWmiObjectQuery(this ManagementScope scope, string query, EnumerationOptions options = null)
        {
            return GetWmiObjectsQuery(scope, query, options ?? DefaultEnumerationOptions).GetFirst();
        }

        #endregion

        #region Host facts

        /// <summary>
        /// The SMBIOS UUID of the host (Win32_ComputerSystemProduct.UUID).
        /// </summary>
        public static string GetHostUuid(ManagementScope scope)
        {
            using (var product = scope.GetScope(WmiConnectionType.CimV2).GetFirstWmiObject("Win32_ComputerSystemProduct"))
            {
                return product.TryGetPropertyValue<string>("UUID");
            }
        }

        /// <summary>
        /// The DNS host name, with the domain for a host that is part of one.
        /// </summary>
        public static string GetFqdnName(ManagementScope scope)
        {
            using (var computerSystem = scope.GetScope(WmiConnectionType.CimV2).GetFirstWmiObject("Win32_ComputerSystem"))
            {
                var name = computerSystem.TryGetPropertyValue<string>("DNSHostName");
                var domain = computerSystem.TryGetPropertyValue<string>("Domain");
                return computerSystem.TryGetPropertyValue<bool>("PartOfDomain") && !string.IsNullOrEmpty(domain)
                    ? $"{name}.{domain}"
                    : name;
            }
        }

        /// <summary>
        /// A DMTF datetime as local time; DateTime.MinValue for no value or one that is no date.
        /// </summary>
        public static DateTime GetManagementDateTime(string dmtfDateTime)
        {
            if (string.IsNullOrEmpty(dmtfDateTime))
                return DateTime.MinValue;

            try
            {
                return ManagementDateTimeConverter.ToDateTime(dmtfDateTime);
            }
            catch (ArgumentException)
            {
                return DateTime.MinValue;
            }
        }

        #endregion
    }
}
