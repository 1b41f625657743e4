namespace LorreTro.Helpers
{
    public static class Win32Errors
    {
        public const uint ERROR_FILE_NOT_FOUND = 2;
        public const uint ERROR_SHARING_VIOLATION = 32;
        public const uint ERROR_LOCK_VIOLATION = 33;
        public const uint ERROR_HANDLE_DISK_FULL = 39;
        public const uint ERROR_FILE_EXISTS = 80;
        public const uint ERROR_DISK_FULL = 112;

        private const uint FACILITY_WIN32 = 7;

        /// <summary>
        /// HRESULT_FROM_WIN32: a code that already reads as an HRESULT (zero or negative as int)
        /// is returned as it is, e.g. 0x80004005; any other keeps its low 16 bits under
        /// FACILITY_WIN32, e.g. 5 gives 0x80070005.
        /// </summary>
        public static int GetHRFromWin32Error(uint error)
        {
            if ((int)error <= 0)
                return (int)error;
            return unchecked((int)((error & 0x0000FFFF) | (FACILITY_WIN32 << 16) | 0x80000000));
        }
    }
}
