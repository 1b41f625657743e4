using System;
using System.IO;
using DiscUtils.Core.WindowsSecurity.AccessControl;
using DiscUtils;
using DiscUtils.Ntfs;
using LorreTro.Virtualization.Exceptions;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;

namespace LorreTro.SysPrepUtils
{
    public static class FileSystemExtensions
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static RawSecurityDescriptor GetSecurity(this IFileSystem fs, string path)
        {
            var ntfsFs = fs as NtfsFileSystem;
            var dir = Path.GetDirectoryName(path);
            return ntfsFs?.GetSecurity(dir);
        }

        public static void CreateDir(this IFileSystem fs, string dirPath, RawSecurityDescriptor security = null)
        {
            var ntfsFs = fs as NtfsFileSystem;

            if (security == null)
            {
                security = GetSecurity(fs, dirPath);
            }

            var nfo = new NewFileOptions {Compressed = false, CreateShortNames = true, SecurityDescriptor = security};

            if (ntfsFs != null)
            {
                ntfsFs.CreateDirectory(dirPath, nfo);
            }
            else
            {
                fs.CreateDirectory(dirPath);
            }
        }

        public static ImageFileInfo DownloadFile(this IFileSystem fs, string sourceFilePath, string destFilePath, bool modified = true)
        {
            var attribs = fs.GetAttributes(sourceFilePath);
            using (var sourceFile = fs.OpenFile(sourceFilePath, FileMode.Open, FileAccess.Read))
            using (var localFile = File.Create(destFilePath))
            {
                sourceFile.CopyTo(localFile);
            }
            File.SetAttributes(destFilePath, attribs);
            Log.DebugFormat("Downloaded remote file '{0}' to local file '{1}'", sourceFilePath, destFilePath);

            return new ImageFileInfo(destFilePath, sourceFilePath, fs.GetAttributes(sourceFilePath), modified);
        }

        public static void UploadFile(this IFileSystem fs, ImageFileInfo fi,  RawSecurityDescriptor security = null)
        {
            try
            {
                using (var localFile = File.OpenRead(fi.LocalFileName))
                {
                    if (fs.FileExists(fi.RemoteFileName))
                    {
                        fs.DeleteFile(fi.RemoteFileName);
                    }

                    using (var remoteStream = fs.GetFileInfo(fi.RemoteFileName).Create())
                    {
                        localFile.CopyTo(remoteStream);
                    }

                    var ntfs = fs as NtfsFileSystem;
                    if (ntfs != null && security != null)
                    {
                        ntfs.SetSecurity(fi.RemoteFileName, security);
                    }
                }

                fs.SetAttributes(fi.RemoteFileName, fi.Attributes);

                Log.DebugFormat("Upload local file '{0}' to '{1}'", fi.LocalFileName, fi.RemoteFileName);
                Log.DebugFormat("Remote File {0} is {1} ", fi.RemoteFileName, fs.FileExists(fi.RemoteFileName) ? "Exist" : "NOT EXIST");
            }
            catch (IOException)
            {
                Log.DebugFormat("IOException while uploading '{0}' to '{1}'", fi.LocalFileName, fi.RemoteFileName);
                throw;
            }
            catch (UnauthorizedAccessException)
            {
                Log.DebugFormat("UnauthorizedAccessException while uploading '{0}' to '{1}'", fi.LocalFileName, fi.RemoteFileName);
                throw;
            }
        }

        internal delegate bool FileExistsDelegate(string filePath);

        internal static IEnumerable<string> ListRegistryFiles(FileExistsDelegate fileExists, string configDirPath, string registryLogName)
        {
            var mainRegistryFile = Path.Combine(configDirPath, registryLogName);
            if (!fileExists(mainRegistryFile))
            {
                throw new FileNotFoundException(string.Format("Can't find registry file '{0}' on image", mainRegistryFile), mainRegistryFile);
            }
            var list = new List<string> {Path.Combine(configDirPath, registryLogName)};
            for (var i = 1; i < 9; i++)
            {
                var logFile = string.Format("{0}.LOG{1}", registryLogName, i);
                var logFilePath = Path.Combine(configDirPath, logFile);

                if (!fileExists(logFilePath))
                {
                    break;
                }
                list.Add(logFilePath);
            }
            return list;
        }

        internal static IEnumerable<string> ListRegistryFiles(string configDirPath, string registryLogName)
        {
            return ListRegistryFiles(File.Exists, configDirPath, registryLogName);
        }

        private static IEnumerable<string> ListRegistryFiles(this IFileSystem fs, string configDirPath, string registryLogName)
        {
            return ListRegistryFiles(fs.FileExists, configDirPath, registryLogName);
        }

        public static IEnumerable<ImageFileInfo> DownloadRegistryFiles(this IFileSystem fs, string configDirPath, string registryLogName, string localDir, bool willBeModified)
        {
            return ListRegistryFiles(fs, configDirPath, registryLogName)
                .Select(Path.GetFileName)
                .Where(fileName => !string.IsNullOrEmpty(fileName))
                .Select(
                    fileName => DownloadFile(fs, Path.Combine(configDirPath, fileName), Path.Combine(localDir, fileName), willBeModified)).ToList();
        }

        public static void UploadRegistryFiles(this IFileSystem fs, IEnumerable<ImageFileInfo> fileList)
        {
            foreach (var fi in fileList)
            {
                fs.UploadFile(fi);
            }
        }
    }
}
