using System;
using System.IO;
using System.Linq;
using System.Net;

namespace LorreTro.VirtualFirewall
{
    /// <summary>
    /// The file behind a path of the Hyper-V host (a VM's disk, a host drive). On Windows the
    /// service runs on the host and the path is its own. Elsewhere the host is the WMI stand-in's:
    /// X:\dir\file on host H is &lt;hosts folder&gt;/&lt;H&gt;.files/X/dir/file, the hosts folder being
    /// LORRETRO_WMI_HOSTS, else wmi-hosts beside System.Management.dll, and this machine being
    /// localhost.
    /// </summary>
    internal static class HostFiles
    {
        internal static string LocalPath(string hostName, string hostPath)
        {
            if (Path.DirectorySeparatorChar == '\\') return hostPath;
            string folder = Environment.GetEnvironmentVariable("LORRETRO_WMI_HOSTS");
            if (string.IsNullOrEmpty(folder))
            {
                var asm = typeof(System.Management.ManagementScope).Assembly;
                string dll = asm.Location;
                if (Uri.TryCreate(asm.CodeBase, UriKind.Absolute, out var uri) && uri.IsFile) dll = uri.LocalPath;
                folder = Path.Combine(Path.GetDirectoryName(dll) ?? ".", "wmi-hosts");
            }
            bool local = string.IsNullOrEmpty(hostName) || hostName == "." ||
                hostName.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
                hostName.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase);
            var parts = new[] { Path.GetFullPath(folder), (local ? "localhost" : hostName) + ".files" }
                .Concat(hostPath.Replace(":", "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries));
            return Path.Combine(parts.ToArray());
        }
    }
}
