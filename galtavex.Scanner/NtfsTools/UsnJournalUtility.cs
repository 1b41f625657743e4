using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace LorreTro.NtfsTools
{
    /// <summary>A file of the volume as its USN record gives it.</summary>
    public class UsnEntry
    {
        public ulong FileReferenceNumber { get; internal set; }
        public ulong ParentFileReferenceNumber { get; internal set; }
        public string Name { get; internal set; }
        public FileAttributes Attributes { get; internal set; }
    }

    public class UsnFilePathAndSize
    {
        public string Path { get; internal set; }

        /// <summary>The file's length in bytes; -1 when it is no longer there.</summary>
        public long Size { get; internal set; }
    }

    /// <summary>
    /// Lists the files of one local NTFS volume from its USN data (every record of the master file
    /// table, without walking the folders) and opens them by file id. Reading the volume needs
    /// administrator rights.
    /// </summary>
    public class UsnJournalUtility
    {
        private readonly DriveInfo drive;
        private readonly Dictionary<ulong, UsnEntry> folders = new Dictionary<ulong, UsnEntry>();
        private SafeFileHandle volume;

        public UsnJournalUtility(DriveInfo drive)
        {
            this.drive = drive;
        }

        /// <summary>The ready, fixed NTFS drives; none on a system other than Windows.</summary>
        public static IEnumerable<DriveInfo> GetSupportedDrives()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return Enumerable.Empty<DriveInfo>();
            return DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Fixed && d.IsReady && d.DriveFormat == "NTFS")
                .ToList();
        }

        /// <summary>
        /// The files (not folders) whose names end with one of the extensions (any case), read
        /// with an output buffer of bufferSize bytes per call.
        /// </summary>
        public IEnumerable<UsnEntry> EnumerateFiles(string[] extensions, int bufferSize)
        {
            var files = new List<UsnEntry>();
            folders.Clear();
            var data = new NativeMethods.MFT_ENUM_DATA_V0 { StartFileReferenceNumber = 0, LowUsn = 0, HighUsn = long.MaxValue };
            IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
            try
            {
                while (true)
                {
                    if (!NativeMethods.DeviceIoControl(Volume, NativeMethods.FSCTL_ENUM_USN_DATA, ref data, Marshal.SizeOf(data),
                        buffer, bufferSize, out int returned, IntPtr.Zero))
                    {
                        int error = Marshal.GetLastWin32Error();
                        if (error == NativeMethods.ERROR_HANDLE_EOF) break;
                        throw new UsnJournalException(UsnJournalReturnCode.ENUM_USN_DATA_FAILED, error);
                    }
                    if (returned <= sizeof(ulong)) break;

                    // The output starts with the file reference to continue from, then USN_RECORD_V2s.
                    data.StartFileReferenceNumber = (ulong)Marshal.ReadInt64(buffer);
                    int offset = sizeof(ulong);
                    while (offset < returned)
                    {
                        IntPtr record = buffer + offset;
                        int length = Marshal.ReadInt32(record);
                        if (length == 0) break;
                        var entry = new UsnEntry
                        {
                            FileReferenceNumber = (ulong)Marshal.ReadInt64(record, 8),
                            ParentFileReferenceNumber = (ulong)Marshal.ReadInt64(record, 16),
                            Attributes = (FileAttributes)Marshal.ReadInt32(record, 52),
                            Name = Marshal.PtrToStringUni(record + Marshal.ReadInt16(record, 58), Marshal.ReadInt16(record, 56) / 2)
                        };
                        if (entry.Attributes.HasFlag(FileAttributes.Directory))
                            folders[entry.FileReferenceNumber] = entry;
                        else if (extensions.Any(x => entry.Name.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
                            files.Add(entry);
                        offset += length;
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return files;
        }

        /// <summary>The full path of an entry of the last enumeration, from its folders up to the root.</summary>
        public UsnFilePathAndSize GetFilePathAndSize(UsnEntry entry)
        {
            var names = new List<string> { entry.Name };
            ulong parent = entry.ParentFileReferenceNumber;
            while (folders.TryGetValue(parent, out var folder) && folder.ParentFileReferenceNumber != folder.FileReferenceNumber)
            {
                names.Add(folder.Name);
                parent = folder.ParentFileReferenceNumber;
            }
            names.Reverse();
            var path = Path.Combine(drive.RootDirectory.FullName, string.Join(@"\", names));
            var info = new FileInfo(path);
            return new UsnFilePathAndSize { Path = path, Size = info.Exists ? info.Length : -1 };
        }

        /// <summary>Opens the file of an entry for reading by its file id.</summary>
        public Stream OpenReadFile(UsnEntry entry)
        {
            var id = new NativeMethods.FILE_ID_DESCRIPTOR { dwSize = 24, Type = 0, FileId = entry.FileReferenceNumber };
            var handle = NativeMethods.OpenFileById(Volume, ref id, NativeMethods.GENERIC_READ,
                NativeMethods.FILE_SHARE_READ | NativeMethods.FILE_SHARE_WRITE | NativeMethods.FILE_SHARE_DELETE,
                IntPtr.Zero, NativeMethods.FILE_FLAG_BACKUP_SEMANTICS);
            if (handle.IsInvalid)
            {
                int error = Marshal.GetLastWin32Error();
                bool gone = error == NativeMethods.ERROR_FILE_NOT_FOUND || error == NativeMethods.ERROR_PATH_NOT_FOUND ||
                    error == NativeMethods.ERROR_INVALID_PARAMETER;
                throw new UsnJournalException(gone ? UsnJournalReturnCode.FILE_DELETED : UsnJournalReturnCode.FILE_OPEN_FAILED, error);
            }
            return new FileStream(handle, FileAccess.Read);
        }

        /// <summary>The volume (\\.\C:), opened once.</summary>
        private SafeFileHandle Volume
        {
            get
            {
                if (volume == null)
                {
                    var handle = NativeMethods.CreateFile(@"\\.\" + drive.Name.TrimEnd('\\'), NativeMethods.GENERIC_READ,
                        NativeMethods.FILE_SHARE_READ | NativeMethods.FILE_SHARE_WRITE, IntPtr.Zero, NativeMethods.OPEN_EXISTING, 0, IntPtr.Zero);
                    if (handle.IsInvalid)
                        throw new UsnJournalException(UsnJournalReturnCode.VOLUME_OPEN_FAILED, Marshal.GetLastWin32Error());
                    volume = handle;
                }
                return volume;
            }
        }
    }
}
