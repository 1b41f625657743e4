using System;

namespace LorreTro.WMI.Bits
{
    /// <summary>
    /// An error a BITS transfer reports: its code, description and the context it arose in.
    /// </summary>
    [Serializable]
    public class BitsError
    {
        public BitsError(uint errorCode, string errorDescription, string errorContext)
        {
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
            ErrorContext = errorContext;
        }

        public uint ErrorCode { get; }

        public string ErrorDescription { get; }

        public string ErrorContext { get; }

        public override string ToString()
        {
            return $"0x{ErrorCode:X8} {ErrorDescription} ({ErrorContext})";
        }
    }
}
