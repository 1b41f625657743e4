namespace LorreTro.WMI
{
    using System;
    using System.IO;
    using System.Management;

    using LorreTro.Helpers;

    using Microsoft.Win32;

    /// <summary>
    /// Helper class for single host.
    /// </summary>
    public static class SystemHelpers
    {
        #region Constants

        /// <summary>
        /// The key on the host, read under HKLM. Spelled out with backslashes, since Path.Combine
        /// joins with '/' when this process runs outside Windows.
        /// </summary>
        private static readonly string RegistryKeyServerLevels = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Server\ServerLevels";

        #endregion

        #region Enums

        /// <summary>
        /// Each value is sent as the Id filter of a Win32_ServerFeature query (for example
        /// "Id=99"), so the numbers must stay exactly as listed.
        /// </summary>
        private enum FeatureId
        {
            // ReSharper disable InconsistentNaming
            // ReSharper disable UnusedMember.Local
            /// <summary>
            /// The user_ interface_ and_ infrastructure.
            /// </summary>
            User_Interface_and_Infrastructure = 477, 

            /// <summary>
            /// The server_ graphical_ shell.
            /// </summary>
            Server_Graphical_Shell = 99, 

            /// <summary>
            /// The graphicall_ management_ tools_ and_ infrastructure.
            /// </summary>
            Graphicall_Management_Tools_and_Infrastructure = 478,

            // ReSharper restore UnusedMember.Local
            // ReSharper restore InconsistentNaming
        }

        /// <summary>
        /// Win32Shutdown method flags.
        /// </summary>
        public enum ShutdownFlags
        {
            /// <summary>
            /// The logoff.
            /// </summary>
            LogOff = 0, 

            /// <summary>
            /// Forced log off.
            /// </summary>
            ForcedLogOff = 4, 

            /// <summary>
            /// The shutdown.
            /// </summary>
            Shutdown = 1,

            /// <summary>
            /// Shutdown forced.
            /// </summary>
            ForcedShutdown = 5, 

            /// <summary>
            /// The reboot.
            /// </summary>
            Reboot = 2,

            /// <summary>
            /// Reboot forced.
            /// </summary>
            ForcedReboot = 6, 

            /// <summary>
            /// Power off. Applies to Windows 7 and later.
            /// </summary>
            PowerOff = 8, 

            /// <summary>
            /// Forced power off. Applies to Windows 7 and later.
            /// </summary>
            ForcedPowerOff = 12, 
        }

        #endregion

        #region Public Methods And Operators

        /// <summary>
        /// Retrieves host name.
        /// </summary>
        /// <param name="scope">
        /// The scope.
        /// </param>
        /// <returns>
        /// The host name part of the system's FQDN.
        /// </returns>
        public static string GetDnsHostName(ManagementScope scope = null)
        {
            CheckManagementScope(ref scope);

            var cimScope = scope.GetScope(WmiConnectionType.CimV2);

            using (var computerSystem = cimScope.GetFirstWmiObject("Win32_ComputerSystem"))
            {
                // Only the host part is returned, without the domain, and the computer object is
                // disposed once the value has been read.
                return computerSystem.TryGetPropertyValue<string>("DnsHostName");
            }
        }

        /// <summary>
        /// Checks whether the operating system is Server Core.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope"/> to query.
        /// </param>
        /// <returns>
        /// <c>true</c> if the operating system is Server Core; <c>false</c> if the operating system is other or feature GUI mode.
        /// </returns>
        public static bool IsServerCore(ManagementScope scope = null)
        {
            CheckManagementScope(ref scope);

            // A workstation or client OS returns false here, before any version, feature or SKU
            // query runs.
            if (!IsServer(scope))
            {
                return false;
            }

            var version = GetVersion(scope);

            // On 2012 and later, Server Core means the GUI management tools are absent, so
            // MinShell, which keeps them, is not counted as core. Older hosts are judged by SKU
            // alone.
            return version.IsAtLeastWin2012() ? HasNoGuiMgmtFeature(scope, version) : HasNoGuiFeature(GetOperatingSystemSku(scope));
        }

        /// <summary>
        /// Checks whether the operating system is Nano Server.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope"/> to query.
        /// </param>
        /// <returns>
        /// <c>true</c> if the operating system is Nano Server; <c>false</c> if the operating system is other.
        /// </returns>
        public static bool IsNanoServer(ManagementScope scope = null)
        {
            CheckManagementScope(ref scope);

            if (!IsServer(scope))
            {
                return false;
            }

            // Both conditions are needed. The version test comes first, so the registry is only
            // read on 2016 and later.
            return GetVersion(scope).IsAtLeastWin2016() && CheckServerLevels(scope, "NanoServer");
        }

        /// <summary>
        /// Retrieves the operating system SKU.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope"/> to query.
        /// </param>
        /// <returns>
        /// The <see cref="OperatingSystemSKU"/>.
        /// </returns>
        private static OperatingSystemSKU GetOperatingSystemSku(ManagementScope scope)
        {
            var sku = GetOperatingSystemField(scope, "OperatingSystemSKU");

            // The boxed WMI value is unboxed as uint, so a property of any other boxed type throws
            // InvalidCastException.
            return (OperatingSystemSKU)((uint)sku);
        }

        /// <summary>
        /// Checks whether the operating system is server with graphical user interface (GUI) or desktop OS (Workstation or Client).
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope"/> to query.
        /// </param>
        /// <returns>
        /// <c>true</c> if the operating system is server with GUI, Workstation or Client OS; <c>false</c> if the operating system is Server Core.
        /// </returns>
        public static bool IsFullGui(ManagementScope scope = null)
        {
            CheckManagementScope(ref scope);

            // A non-server OS counts as full GUI without further queries.
            return !IsServer(scope) || IsServerFull(scope);
        }

        /// <summary>
        /// Checks whether the operating system is server with the GUI.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope"/> to query.
        /// </param>
        /// <returns>
        /// <c>true</c> if the operating system is server with the full GUI; <c>false</c> otherwise.
        /// </returns>
        public static bool IsServerFull(ManagementScope scope = null)
        {
            CheckManagementScope(ref scope);

            if (!IsServer(scope))
            {
                return false;
            }

            var version = GetVersion(scope);
            // The checks run from newest to oldest because IsAtLeastWin2012 is also true on 2016.
            // Swapping them would send 2016 hosts to the feature query.
            if (version.IsAtLeastWin2016())
            {
                return CheckServerLevels(scope, "Server-Gui-Shell") && CheckServerLevels(scope, "Server-Gui-Mgmt");
            }

            if (version.IsAtLeastWin2012())
            {
                // Both the shell and the management tools are required. A host with only the
                // management tools is MinShell.
                return HasFeature(scope, FeatureId.Server_Graphical_Shell) && HasFeature(scope, FeatureId.Graphicall_Management_Tools_and_Infrastructure);
            }

            var sku = GetOperatingSystemSku(scope);
            // Before 2012, a server is full GUI when its SKU is outside the no-GUI set.
            return !HasNoGuiFeature(sku);
        }

        /// <summary>
        /// Checks whether the operating system is server with minimal GUI.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope"/> to query.
        /// </param>
        /// <returns>
        /// <c>true</c> if the operating system is MinShell; <c>false</c> if the operating system is other or feature GUI mode.
        /// </returns>
        public static bool IsServerMinShell(ManagementScope scope = null)
        {
            CheckManagementScope(ref scope);

            if (!IsServer(scope))
            {
                return false;
            }

            var version = GetVersion(scope);
            // The newest-first order matters for the same reason as in IsServerFull.
            if (version.IsAtLeastWin2016())
            {
                // On 2016 and later, MinShell means the ServerCore level plus Server-Gui-Mgmt,
                // both read from the ServerLevels registry key.
                return CheckServerLevels(scope, "ServerCore") && CheckServerLevels(scope, "Server-Gui-Mgmt");
            }

            if (version.IsAtLeastWin2012())
            {
                // The negated shell test is what separates MinShell from full GUI when the
                // management tools are present.
                return !HasFeature(scope, FeatureId.Server_Graphical_Shell) && HasFeature(scope, FeatureId.Graphicall_Management_Tools_and_Infrastructure);
            }

            // Minimal shell does not exist before 2012.
            return false;
        }

        /// <summary>
        /// Checks whether management scope was supplied, and creates 'root\cimv2' management scope if not.
        /// </summary>
        private static void CheckManagementScope(ref ManagementScope scope)
        {
            // A null scope means the local root\cimv2 namespace, so every public method accepts
            // null.
            if (scope == null)
            {
                scope = WmiHelper.GetLocalScope(WmiConnectionType.CimV2);
            }
        }

        /// <summary>
        /// Checks whether the host has the specific feature.
        /// </summary>
        /// <param name="scope">
        /// The <see cref="ManagementScope"/> to query.
        /// </param>
        /// <param name="featureId">
        /// The <see cref="FeatureId"/>.
        /// </param>
        /// <returns>
        /// <c>true</c> if the has such feature; <c>false</c> otherwise.
        /// </returns>
        private static bool HasFeature(ManagementScope scope, FeatureId featureId)
        {
            try
            {
                // Only the existence of a matching instance matters. It is disposed immediately,
                // and 99 builds the filter "Id=99".
                using (scope.GetFirstWmiObject("Win32_ServerFeature", "Id=" + (uint)featureId))
                {
                    return true;
                }
            }
            catch (ArgumentException)
            {
                // ArgumentException is taken to mean no such feature. Any other exception
                // propagates to the caller.
                return false;
            }
        }

        /// <summary>
        /// Checks whether the specific Windows Server feature parameter enabled.
        /// </summary>
        /// <param name="scope">
        /// The <see cref="ManagementScope"/> to query.
        /// </param>
        /// <param name="feature">
        /// The name of the server level value.
        /// </param>
        /// <returns>
        /// <c>true</c> if the value is set and non-zero; <c>false</c> otherwise.
        /// </returns>
        private static bool CheckServerLevels(ManagementScope scope, string feature)
        {
            // Any failure, including a missing key, a missing value, or an access or connection
            // error, yields false, so an absent feature and an unreadable one look the same.
            try
            {
                var cimScope = scope.CloneScope(WmiConnectionType.CimV2, Utils.IsWow64());
                var regProv = new StdRegProv(cimScope, RegistryHive.LocalMachine);

                var rv = regProv.GetDwordValue(RegistryKeyServerLevels, feature);

                // Any non-zero DWORD counts as set, not only 1.
                return rv != 0;
            }
            catch { }

            return false;
        }

        internal static bool HasNoGuiMgmtFeature(ManagementScope scope, Version version)
        {
            // Returns true when the management tools are absent. On 2016 and later this is read
            // from the registry, otherwise from Win32_ServerFeature.
            return version.IsAtLeastWin2016() ? !CheckServerLevels(scope, "Server-Gui-Mgmt") : !HasFeature(scope, FeatureId.Graphicall_Management_Tools_and_Infrastructure);
        }

        internal static bool HasNoGuiFeature(OperatingSystemSKU sku)
        {
            // The range 12 to 14 is inclusive. The two named SKUs are added to it.
            return
                ((uint)sku >= 12 && (uint)sku <= 14)
                || sku == OperatingSystemSKU.MicrosoftHyperVServer
                || sku == OperatingSystemSKU.ServerHyperCoreV;
        }

        /// <summary>
        /// Checks whether the operating system is Server.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope"/> to query.
        /// </param>
        /// <returns>
        /// <c>true</c> if the operating system is Server; <c>false</c> if the operating system is Workstation or Client.
        /// </returns>
        public static bool IsServer(this ManagementScope scope)
        {
            // There is no null check here because GetOperatingSystemField substitutes the local
            // scope. ProductType must unbox as uint.
            var productType = GetOperatingSystemField(scope, "ProductType");
            return Utils.IsServer((uint)productType);
        }

        /// <summary>
        /// Retrieves operating system version value.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope"/> to query.
        /// </param>
        /// <returns>
        /// The operating system version value.
        /// </returns>
        public static Version GetVersion(this ManagementScope scope)
        {
            // A value such as "6.3.9600" parses to Major 6, Minor 3, Build 9600. A malformed
            // string throws FormatException.
            return Version.Parse((string)GetOperatingSystemField(scope, "Version"));
        }

        /// <summary>
        /// Retrieves operating system caption value.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope"/> to query.
        /// </param>
        /// <returns>
        /// The operating system caption value.
        /// </returns>
        public static string GetCaption(ManagementScope scope = null)
        {
            CheckManagementScope(ref scope);

            return (string)GetOperatingSystemField(scope, "Caption");
        }

        /// <summary>
        /// Retrieves the major version number of the latest service pack installed on the computer.
        /// If no service pack has been installed, the value is 0.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope"/> to query.
        /// </param>
        public static int GetServicePackMajorVersion(this ManagementScope scope)
        {
            CheckManagementScope(ref scope);

            // The property is unboxed as ushort, then widened to int. A host with no service pack
            // returns 0.
            return (ushort)GetOperatingSystemField(scope, "ServicePackMajorVersion");
        }

        /// <summary>
        /// Retrieves system directory value.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope" /> to query.
        /// </param>
        /// <returns>
        /// The system directory value.
        /// </returns>
        public static string GetSystemDirectory(ManagementScope scope = null)
        {
            CheckManagementScope(ref scope);

            return (string)GetOperatingSystemField(scope, "SystemDirectory");
        }

        /// <summary>
        /// Retrieves windows directory value.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope" /> to query.
        /// </param>
        /// <returns>
        /// The windows directory value.
        /// </returns>
        public static string GetWindowsDirectory(ManagementScope scope = null)
        {
            CheckManagementScope(ref scope);

            return (string)GetOperatingSystemField(scope, "WindowsDirectory");
        }

        /// <summary>
        /// Retrieves value of specified <see cref="ManagementObject"/> field.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope" /> to query.
        /// </param>
        /// <param name="fieldName">
        /// The field name.
        /// </param>
        /// <returns>
        /// The field value.
        /// </returns>
        private static object GetOperatingSystemField(ManagementScope scope, string fieldName)
        {
            CheckManagementScope(ref scope);
            
            // Only the requested field is selected, from the first Win32_OperatingSystem instance.
            // The object is disposed after the value is read.
            using (
                var operatingSystem = scope.GetFirstWmiObjectQuery(
                        $"SELECT {fieldName} FROM Win32_OperatingSystem"))
            {
                return operatingSystem.GetPropertyValue(fieldName);
            }
        }
        #endregion


        #region Methods Invocation

        /// <summary>
        /// Shuts down the host operating system.
        /// </summary>
        /// <param name="scope">
        /// The <see cref="ManagementScope" />.
        /// </param>
        /// <returns>
        /// The return value of the method.
        /// </returns>
        public static uint Shutdown(ManagementScope scope = null)
        {
            CheckManagementScope(ref scope);

            // Shutdown takes no input parameters, so the method is invoked without any.
            using (var operatingSystem = scope.GetFirstWmiObject("Win32_OperatingSystem"))
            using (var outParams = operatingSystem.RetryInvokeMethod("Shutdown"))
            {
                return outParams.GetReturnValue();
            }
        }

        /// <summary>
        /// Restarts the host operating system.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope" /> to query.
        /// </param>
        /// <returns>
        /// The return value of the method.
        /// </returns>
        public static uint Reboot(ManagementScope scope = null)
        {
            CheckManagementScope(ref scope);

            using (var operatingSystem = scope.GetFirstWmiObject("Win32_OperatingSystem"))
            using (var outParams = operatingSystem.RetryInvokeMethod("Reboot"))
            {
                return outParams.GetReturnValue();
            }
        }

        /// <summary>
        /// Shuts down the operating system with additional options.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope" /> to query.
        /// </param>
        /// <param name="flags">
        /// Shutdown method flags.
        /// </param>
        /// <returns>
        /// The return value of the method.
        /// </returns>
        public static uint Win32Shutdown(ManagementScope scope, ShutdownFlags flags)
        {
            // No local default is substituted here, so scope must be non-null.
            using (var operatingSystem = scope.GetFirstWmiObject("Win32_OperatingSystem"))
            using (var inParams = operatingSystem.RetryGetMethodParameters("Win32Shutdown"))
            {
                // Flags is passed as int. Forced variants add 4 to the base value, for example
                // ForcedReboot 6 = Reboot 2 + 4, and ForcedPowerOff 12 = PowerOff 8 + 4.
                inParams["Flags"] = (int)flags;

                using (var outParams = operatingSystem.RetryInvokeMethod("Win32Shutdown", inParams))
                {
                    return outParams.GetReturnValue();
                }
            }
        }

        /// <summary>
        /// Shuts down the operating system specifying the index code that identifies the reason for shutdown.
        /// </summary>
        /// <param name="scope">
        /// Specifies the <see cref="ManagementScope" /> to query.
        /// </param>
        /// <param name="timeout">
        /// Number of seconds before shutdown. Applies to Windows Server 2008 and later.
        /// </param>
        /// <param name="comment">
        /// Comment for the reason code. Applies to Windows Server 2008 and later.
        /// </param>
        /// <param name="reasonCode">
        /// Index code that identifies the reason for shutdown. Windows Server 2008 or later.
        /// </param>
        /// <param name="flags">
        /// Shutdown method flags.
        /// </param>
        /// <returns>
        /// The return value of the method.
        /// </returns>
        public static uint Win32ShutdownTracker(ManagementScope scope, uint timeout, string comment, uint reasonCode, ShutdownFlags flags)
        {
            using (var operatingSystem = scope.GetFirstWmiObject("Win32_OperatingSystem"))
            using (var inParams = operatingSystem.RetryGetMethodParameters("Win32ShutdownTracker"))
            {
                // Timeout is the number of seconds to wait before shutting down.
                inParams["Timeout"] = timeout;
                inParams["Comment"] = comment;
                inParams["ReasonCode"] = reasonCode;
                inParams["Flags"] = (int)flags;

                using (var outParams = operatingSystem.RetryInvokeMethod("Win32ShutdownTracker", inParams))
                {
                    return outParams.GetReturnValue();
                }
            }
        }
        #endregion
    }
}
