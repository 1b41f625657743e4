using System;
using System.IO;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Who holds a file (the transfer disk): the program ("HyperVmanager", "FileManager") and the
    /// VM it is mounted to.
    /// </summary>
    public class Locker
    {
        public string Who { get; set; }

        public string VMId { get; set; }

        public string VMName { get; set; }

        /// <summary>
        /// The holder as the user reads it: the VM's name, else the program.
        /// </summary>
        public string LockedBy()
        {
            return string.IsNullOrEmpty(VMName) ? Who : string.Format("'{0}'", VMName);
        }
    }

    /// <summary>
    /// A lock on a file shared by the programs that mount or open it: a file beside it (the file's
    /// name plus ".lock") holding the holder's three lines (Who, VMId, VMName).
    /// </summary>
    public static class FileLocker
    {
        private const string LockExtension = ".lock";

        /// <summary>
        /// True when the file is locked; locker is its holder, or null when the lock cannot be read
        /// (held by another application).
        /// </summary>
        public static bool IsLocked(string path, out Locker locker)
        {
            locker = null;
            var lockPath = path + LockExtension;
            if (!File.Exists(lockPath))
                return false;
            try
            {
                var lines = File.ReadAllLines(lockPath);
                if (lines.Length >= 3)
                    locker = new Locker { Who = lines[0], VMId = lines[1], VMName = lines[2] };
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return true;
        }

        public static void Lock(string path, Locker locker)
        {
            File.WriteAllLines(path + LockExtension, new[] { locker.Who ?? string.Empty, locker.VMId ?? string.Empty, locker.VMName ?? string.Empty });
        }

        public static void UnLock(string path)
        {
            File.Delete(path + LockExtension);
        }
    }
}
