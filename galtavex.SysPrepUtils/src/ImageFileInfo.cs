using System.IO;

namespace LorreTro.SysPrepUtils
{
    /// <summary>
    /// Immutable after construction. Attributes defaults to Normal and Modified defaults to true.
    /// </summary>
    public class ImageFileInfo
    {
        public string RemoteFileName { get; }
        public string LocalFileName { get; }
        public bool Modified { get; }
        public FileAttributes Attributes { get; }

        public ImageFileInfo(string localFileName, string remoteFileName, bool modified = true)
        {
            LocalFileName = localFileName;
            RemoteFileName = remoteFileName;
            Attributes = FileAttributes.Normal;
            Modified = modified;
        }

        /// <summary>
        /// The chained constructor first sets Normal, and this body then overwrites it with the
        /// given attributes.
        /// </summary>
        public ImageFileInfo(string localFileName, string remoteFileName, FileAttributes attributes, bool modified = true) : this (localFileName, remoteFileName, modified)
        {
            Attributes = attributes;
        }
    }
}
