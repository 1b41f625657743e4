/*
 * Builds WMI connection settings and opens connected management scopes on the local machine or a
 * named host. The longer CreateConnectionOptions overload builds on the two-argument one. The
 * options-taking GetScope connects with those options and retries once without them when WMI
 * refuses credentials for a local connection; the two-argument GetScope connects with default
 * options.
 */
using System;
using System.Management;
using System.Security;

namespace LorreTro.License.Tools
{
    internal static class WMIHelper
    {
        public const string CIMV2_Namespace = @"root\cimv2";
        public const string Virtualization_Namespace = @"root\virtualization";

        public static ConnectionOptions CreateConnectionOptions(string user, SecureString password)
        {
            ConnectionOptions options = new ConnectionOptions
            {
                EnablePrivileges = true,
                Authentication = AuthenticationLevel.PacketPrivacy,
                Impersonation = ImpersonationLevel.Impersonate,
                Locale = "MS_409"
            };

            // A null or empty user leaves the credentials unset, so the connection runs as the
            // current process identity.
            if (!string.IsNullOrEmpty(user))
            {
                options.Username = user;
                options.SecurePassword = password;
            }

            return options;
        }

        public static ConnectionOptions CreateConnectionOptions(string user, SecureString password, TimeSpan timeout)
        {
            ConnectionOptions options = CreateConnectionOptions(user, password);

            options.Timeout = timeout;

            return options;
        }

        public static ManagementScope GetScope(string hostName, string namespaceName, ConnectionOptions connectionOptions)
        {
            // Used only by the fallback below; for example, host "srv1" with root\cimv2 gives
            // \\srv1\root\cimv2, and an empty host gives root\cimv2.
            string scopeName = (string.IsNullOrEmpty(hostName)) ? namespaceName : (@"\\" + hostName + @"\" + namespaceName);

            ManagementScope scope = new ManagementScope(new ManagementPath
            {
                Server = hostName,
                NamespacePath = namespaceName
            }, connectionOptions);

            try
            {
                scope.Connect();
            }
            catch (ManagementException e)
            {
                // WMI reports LocalCredentials when a user name is supplied for a local
                // connection, so the retry drops every option, the timeout included.
                if (e.ErrorCode == ManagementStatus.LocalCredentials)
                {
                    scope = new ManagementScope(scopeName);
                    scope.Connect();
                }
                else
                {
                    // Any other WMI failure reaches the caller unchanged.
                    throw;
                }
            }

            return scope;
        }

        public static ManagementScope GetScope(string hostName, string namespaceName)
        {
            string scopeName = (string.IsNullOrEmpty(hostName)) ? namespaceName : (@"\\" + hostName + @"\" + namespaceName);

            // Connect to the computer's WMI installation.
            ManagementScope scope = new ManagementScope(scopeName);
            scope.Connect();

            return scope;
        }
    }
}
