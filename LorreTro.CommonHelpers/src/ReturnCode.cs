/*
 * Named uint return codes, internal to this assembly. Completed is 0 and Started is 4096, and the
 * failure kinds run one after another from Failed at 32768 to OutofMemory at 32778.
 */
namespace LorreTro.CommonHelpers
{
    internal static class ReturnCode
    {
        public const uint Completed = 0;
        public const uint Started = 4096;
        public const uint Failed = 32768;
        public const uint AccessDenied = 32769;
        public const uint NotSupported = 32770;
        public const uint Unknown = 32771;
        public const uint Timeout = 32772;
        public const uint InvalidParameter = 32773;
        public const uint SystemInUser = 32774;
        public const uint InvalidState = 32775;
        public const uint IncorrectDataType = 32776;
        public const uint SystemNotAvailable = 32777;
        public const uint OutofMemory = 32778;
    }
}
