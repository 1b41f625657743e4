using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using LorreTro.ImageTools;
using LorreTro.ImageTools.Ntfs;
using log4net;
using System.Reflection;

 namespace LorreTro.Virtualization.SysPrepUtils
{
    public static class FileSystemExtensions
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static RawSecurityDescriptor GetSecurity(this IFileSystem fs, string path)
        {
            var ntfsFileSystem = fs as NtfsFileSystem;
            return ntfsFileSystem != null ? ntfsFileSystem.GetSecurity(Path.GetDirectoryName(path)) : null;
        }


        public static void CreateDir(this IFileSystem fs, string dirPath, RawSecurityDescriptor security = null)
        {
            var ntfs = fs as NtfsFileSystem;
            if (security == null) security = GetSecurity(fs, dirPath);
            var options = new NewFileOptions { Compressed = false, CreateShortNames = true, SecurityDescriptor = security };

            if (ntfs != null) ntfs.CreateDirectory(dirPath, options);
            else fs.CreateDirectory(dirPath);
        }

        public static ImageFileInfo DownloadFile(this IFileSystem fs, string sourceFilePath, string destFilePath, bool modified = true)
        {
            var attributes = fs.GetAttributes(sourceFilePath);

            using (var s = fs.OpenFile(sourceFilePath, FileMode.Open, FileAccess.Read))
            using (var d = File.Open(destFilePath, FileMode.Create, FileAccess.Write))
                s.CopyTo(d);
            File.SetAttributes(destFilePath, attributes);
            Log.DebugFormat("Downloaded remote file '{0}' to local file '{1}'", sourceFilePath, destFilePath);
            return new ImageFileInfo(destFilePath, sourceFilePath, fs.GetAttributes(sourceFilePath), modified);
        }

        public static void UploadFile(this IFileSystem fs, ImageFileInfo fi, RawSecurityDescriptor security = null)
        {
            try
            {
                using (var s = File.OpenRead(fi.LocalFileName))
                {
                    if (fs.FileExists(fi.RemoteFileName))
                        fs.DeleteFile(fi.RemoteFileName);

                    using (var d = fs.GetFileInfo(fi.RemoteFileName).Create())
                        s.CopyTo(d);
                    //fix registry.LOG security after writing
                    var ntfsFileSystem = fs as NtfsFileSystem;
                    if (ntfsFileSystem != null && security != null)
                    {
                        ntfsFileSystem.SetSecurity(fi.RemoteFileName, security);
                    }
                }
                fs.SetAttributes(fi.RemoteFileName, fi.Attributes);
                Log.DebugFormat("Upload local file '{0}' to '{1}'", fi.LocalFileName, fi.RemoteFileName);
                Log.DebugFormat("Remote File {0} is {1} ", fi.RemoteFileName, (fs.FileExists(fi.RemoteFileName)) ? "Exist" : "NOT EXIST");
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
            var rootRegistryFilePath = Path.Combine(configDirPath, registryLogName);
            if (!fileExists(rootRegistryFilePath))
                throw new FileNotFoundException(string.Format("Can't find registry file '{0}' on image", rootRegistryFilePath), rootRegistryFilePath);
            var fileList = new List<string> { Path.Combine(configDirPath, registryLogName) };
            //Collect all LOG* files 
            for (var i = 1; i < 9; i++)
            {
                var fileName = string.Format("{0}.LOG{1}", registryLogName, i);
                var filePath = Path.Combine(configDirPath, fileName);
                if (fileExists(filePath)) fileList.Add(filePath);
                else break; // should be ordered
            }
            return fileList;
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
            return
                ListRegistryFiles(fs, configDirPath, registryLogName)
                    .Select(registryFile => Path.GetFileName(registryFile))
                    .Where(fileName => !string.IsNullOrEmpty(fileName))
                    .Select(fileName => DownloadFile(fs, Path.Combine(configDirPath, fileName), Path.Combine(localDir, fileName), willBeModified))
                    .ToList();
        }

        public static void UploadRegistryFiles(this IFileSystem fs, IEnumerable<ImageFileInfo> fileList)
        {
            foreach (var info in fileList)
                UploadFile(fs, info);
        }
    }

    public class ImageFileInfo
    {
        private string m_RemoteFileName;
        public string RemoteFileName
        {
            get { return m_RemoteFileName; }
            private set { m_RemoteFileName = value; }
        }
        private string m_LocalFileName;
        public string LocalFileName
        {
            get { return m_LocalFileName; }
            private set { m_LocalFileName = value; }
        }
        private FileAttributes m_Attributes;
        public FileAttributes Attributes
        {
            get { return m_Attributes; }
            private set { m_Attributes = value; }
        }
        private bool m_Modified;
        public bool Modified
        {
            get { return m_Modified; }
            private set { m_Modified = value; }
        }
        public ImageFileInfo(string localFileName, string remoteFileName, bool modified = true)
        {
            LocalFileName = localFileName;
            RemoteFileName = remoteFileName;
            Attributes = FileAttributes.Normal;
            Modified = modified;
        }

        public ImageFileInfo(string localFileName, string remoteFileName, FileAttributes attributes, bool modified = true)
            : this(localFileName, remoteFileName, modified)
        {
            Attributes = attributes;
        }
    }
}
