/*
 * Connects to the local Hyper-V WMI namespace, choosing the v2 namespace on Windows versions 6.2
 * and later, and builds WMI connection options.
 */
using System;
using System.Management;
using System.Security;

namespace LorreTro.License.Tools
{
  internal static class WmiHelper
  {
    public const string LocalHostAddress = "localhost";
    private const string VirtualizationNamespace = @"root\virtualization";
    private const string VirtualizationV2Namespace = VirtualizationNamespace + @"\v2";

    /// <summary>
    /// Matches only a scope whose namespace path is exactly root\virtualization\v2, compared
    /// ordinally.
    /// </summary>
    public static bool IsVirtualizationV2NamespaceObject(ManagementObject mo)
    {
      try
      {
        string path = mo.Scope.Path.NamespacePath;
        return string.CompareOrdinal(path, VirtualizationV2Namespace) == 0;
      }
      catch (NullReferenceException ex)
      {
        throw new NullReferenceException("Namespace is unknown", ex);
      }
    }

    private static ManagementScope GetLocalScope(string namespaceName)
    {
      ManagementScope scope = new ManagementScope(namespaceName);
      // Connects right away, so a missing namespace or denied access fails here rather than at the
      // first query.
      scope.Connect();

      return scope;
    }

    public static ManagementScope GetLocalVirtualizationScope()
    {
      return GetLocalScope(IsLocalHostAtLeastWin2012() ? VirtualizationV2Namespace : VirtualizationNamespace);
    }

    public static ConnectionOptions CreateConnectionOptions(String user, SecureString password)
    {
      // Without a user name, the connection uses the current identity; the password is applied
      // only when a user is given.
      ConnectionOptions options = new ConnectionOptions
      {
        EnablePrivileges = true,
        Authentication = AuthenticationLevel.PacketPrivacy,
        Impersonation = ImpersonationLevel.Impersonate,
        Locale = "MS_409"
      };

      if (!String.IsNullOrEmpty(user))
      {
        options.Username = user;
        options.SecurePassword = password;
      }

      return options;
    }

    public static ConnectionOptions CreateConnectionOptions(String user, SecureString password, TimeSpan timeout)
    {
      ConnectionOptions options = CreateConnectionOptions(user, password);
      options.Timeout = timeout;

      return options;
    }

    private static bool IsLocalHostAtLeastWin2012()
    {
      Version osVersion = Environment.OSVersion.Version;
      // Version 6.2 is the Windows 8 and Server 2012 kernel: 6.1 selects the old namespace, while
      // 6.3 or 10.0 select v2.
      return osVersion.Major > 6 || (osVersion.Major == 6 && osVersion.Minor >= 2);
    }
  }
}
