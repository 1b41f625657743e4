using DiscUtils;

namespace LorreTro.ImageTools.Ntfs
{
    /// <summary>
    /// One entry of a VM volume as the scanner walks it: the volume's file system, the volume's
    /// identity and the entry's path in it.
    /// </summary>
    public class NtfsFileInfo
    {
        public IFileSystem fs;
        public string volId;
        public string path;

        public NtfsFileInfo(IFileSystem fs, string volId, string path)
        {
            this.fs = fs;
            this.volId = volId;
            this.path = path;
        }
    }
}
