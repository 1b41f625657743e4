using System.ComponentModel;
using System.IO;

namespace LorreTro.NtfsTools
{
    public enum UsnJournalReturnCode
    {
        /// <summary>The volume could not be opened (reading it needs administrator rights).</summary>
        VOLUME_OPEN_FAILED,
        /// <summary>The volume's USN data could not be listed.</summary>
        ENUM_USN_DATA_FAILED,
        /// <summary>The file of an entry is no longer on the volume.</summary>
        FILE_DELETED,
        /// <summary>The file of an entry could not be opened.</summary>
        FILE_OPEN_FAILED
    }

    public class UsnJournalException : IOException
    {
        public UsnJournalException(UsnJournalReturnCode errorCode, int win32Error)
            : base(errorCode + ": " + new Win32Exception(win32Error).Message)
        {
            ErrorCode = errorCode;
        }

        public UsnJournalReturnCode ErrorCode { get; }
    }
}
