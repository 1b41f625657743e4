using System;
using System.Globalization;
using System.Management;
using System.Threading;
using LorreTro.Helpers;

namespace LorreTro.WMI
{
    /// <summary>
    /// Windows paths on a host, and its files and folders reached through WMI (CIM_DataFile,
    /// Win32_Directory). Paths are the host's, so they are built with backslashes whatever system
    /// this process runs on. The file helpers take any scope of the host and use its root\cimv2.
    /// </summary>
    public static class PathHelpers
    {
        private const char Separator = '\\';
        private static readonly TimeSpan CreateFolderTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// <paramref name="name"/> under <paramref name="root"/>. With
        /// <paramref name="keepRootedName"/> a name that already is a full path is taken as it is;
        /// a null or empty root gives the name.
        /// </summary>
        public static string PathRootCombine(this string name, string root, bool keepRootedName)
        {
            if (string.IsNullOrEmpty(root) || (keepRootedName && IsRootedPath(name)))
                return name;

            return root.TrimEnd(Separator) + Separator + (name ?? string.Empty).TrimStart(Separator);
        }

        /// <summary>
        /// A \\server\share path.
        /// </summary>
        public static bool IsUncPath(this string path)
        {
            return !string.IsNullOrEmpty(path) && path.StartsWith(@"\\", StringComparison.Ordinal) && !path.StartsWith(@"\\?\", StringComparison.Ordinal);
        }

        /// <summary>
        /// A path on a drive of the machine: X:\...
        /// </summary>
        public static bool IsLocalPath(string path)
        {
            return !string.IsNullOrEmpty(path) && path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && path[2] == Separator;
        }

        /// <summary>
        /// The root of a path of the host as Windows gives it, whatever system this process runs
        /// on: "X:\" of X:\..., "\\server\share" of a UNC path, else empty.
        /// </summary>
        public static string GetPathRoot(this string path)
        {
            if (IsLocalPath(path))
                return path.Substring(0, 3);

            var parts = IsUncPath(path) ? path.Substring(2).Split(Separator) : new string[0];
            return parts.Length >= 2 ? @"\\" + parts[0] + Separator + parts[1] : string.Empty;
        }

        private static bool IsRootedPath(string path)
        {
            return IsUncPath(path) || IsLocalPath(path);
        }

        public static bool CheckFilePath(this ManagementScope scope, string path)
        {
            return Exists(scope, "CIM_DataFile", path);
        }

        public static bool CheckDirectoryPath(this ManagementScope scope, string path)
        {
            return Exists(scope, "Win32_Directory", path);
        }

        /// <summary>
        /// Creates the folder (with its parents) on the host and tells whether it is there then.
        /// WMI has no method that makes a folder, so the host runs mkdir.
        /// </summary>
        public static bool CreateFolder(this ManagementScope scope, string path)
        {
            var cimScope = scope.GetScope(WmiConnectionType.CimV2);
            using (var process = cimScope.CreateManagementClass("Win32_Process"))
            using (var inParams = process.GetMethodParameters("Create"))
            {
                inParams["CommandLine"] = $"cmd.exe /c mkdir \"{path}\"";
                using (var outParams = process.RetryInvokeMethod("Create", inParams))
                {
                    if (outParams.GetReturnValue() != 0)
                        return false;
                }
            }

            // The command runs on its own; the folder is looked for until it shows or time is up.
            var waited = TimeSpan.Zero;
            while (!cimScope.CheckDirectoryPath(path))
            {
                if (waited > CreateFolderTimeout)
                    return false;
                Thread.Sleep(200);
                waited += TimeSpan.FromMilliseconds(200);
            }

            return true;
        }

        /// <summary>
        /// Copies a file of the host to another path of the host.
        /// </summary>
        /// <exception cref="InvalidOperationException">The host reports a failure.</exception>
        public static void CopyFile(this ManagementScope scope, string sourcePath, string destinationPath)
        {
            using (var file = GetDataFile(scope, sourcePath))
            using (var inParams = file.RetryGetMethodParameters("Copy"))
            {
                inParams["FileName"] = destinationPath;
                using (var outParams = file.RetryInvokeMethod("Copy", inParams))
                {
                    var code = outParams.GetReturnValue();
                    if (code != 0)
                        throw new InvalidOperationException($"Copy of '{sourcePath}' to '{destinationPath}' failed on '{scope.GetServer()}'. Error code: {code}");
                }
            }
        }

        /// <exception cref="InvalidOperationException">The host reports a failure.</exception>
        public static void DeleteFile(this ManagementScope scope, string path)
        {
            using (var file = GetDataFile(scope, path))
            using (var outParams = file.RetryInvokeMethod("Delete", (ManagementBaseObject)null))
            {
                var code = outParams.GetReturnValue();
                if (code != 0)
                    throw new InvalidOperationException($"Delete of '{path}' failed on '{scope.GetServer()}'. Error code: {code}");
            }
        }

        /// <summary>
        /// Deletes a folder of the host with what it holds.
        /// </summary>
        /// <exception cref="InvalidOperationException">The host reports a failure.</exception>
        public static void DeleteFolder(this ManagementScope scope, string path)
        {
            using (var folder = scope.GetScope(WmiConnectionType.CimV2).GetFirstWmiObject("Win32_Directory", $"Name = '{(path.Length > 3 ? path.TrimEnd(Separator) : path).EscapePath()}'"))
            using (var outParams = folder.RetryInvokeMethod("Delete", (ManagementBaseObject)null))
            {
                var code = outParams.GetReturnValue();
                if (code != 0)
                    throw new InvalidOperationException($"Delete of '{path}' failed on '{scope.GetServer()}'. Error code: {code}");
            }
        }

        /// <summary>
        /// The size in bytes of a file of the host.
        /// </summary>
        /// <exception cref="ArgumentException">The path is not a full path on a drive of the host.</exception>
        public static ulong GetFileSize(this ManagementScope scope, string path)
        {
            if (!IsLocalPath(path))
                throw new ArgumentException($"'{path}' is not a full path on a drive", nameof(path));

            using (var file = GetDataFile(scope, path))
            {
                return file.TryGetPropertyValue<ulong>("FileSize");
            }
        }

        /// <summary>
        /// The path when no file has it, else the first free of "name (1).ext", "name (2).ext", ...
        /// </summary>
        public static string FindFreeFileName(this ManagementScope scope, string path)
        {
            return FindFree(path, p => scope.CheckFilePath(p), true);
        }

        /// <summary>
        /// The path when no folder has it, else the first free of "name (1)", "name (2)", ...
        /// </summary>
        public static string FindFreeFolderName(this ManagementScope scope, string path)
        {
            return FindFree(path, p => scope.CheckDirectoryPath(p), false);
        }

        private static string FindFree(string path, Func<string, bool> exists, bool keepExtension)
        {
            if (!exists(path))
                return path;

            var trimmed = path.TrimEnd(Separator);
            var slash = trimmed.LastIndexOf(Separator);
            var folder = trimmed.Substring(0, slash + 1);
            var name = trimmed.Substring(slash + 1);
            var dot = keepExtension ? name.LastIndexOf('.') : -1;
            var stem = dot > 0 ? name.Substring(0, dot) : name;
            var extension = dot > 0 ? name.Substring(dot) : string.Empty;

            for (var i = 1; ; i++)
            {
                var candidate = string.Format(CultureInfo.InvariantCulture, "{0}{1} ({2}){3}", folder, stem, i, extension);
                if (!exists(candidate))
                    return candidate;
            }
        }

        private static bool Exists(ManagementScope scope, string className, string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            using (var found = scope.GetScope(WmiConnectionType.CimV2).GetFirstOrDefaultWmiObject(className, $"Name = '{(path.Length > 3 ? path.TrimEnd(Separator) : path).EscapePath()}'"))
            {
                return null != found;
            }
        }

        private static ManagementObject GetDataFile(ManagementScope scope, string path)
        {
            return scope.GetScope(WmiConnectionType.CimV2).GetFirstWmiObject("CIM_DataFile", $"Name = '{path.EscapePath()}'");
        }

    }
}
