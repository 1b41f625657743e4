/*
 * Names the numbers exchanged with WMI virtualization calls: requested machine states, setting
 * types, controller kinds, method return codes and change kinds. Return codes appear twice, as
 * uint constants and as a uint enum with equal values. The operation kinds likewise appear twice
 * under two spellings.
 */
using System;
using System.Security;
using System.Management;
using System.Globalization;

namespace LorreTro.VirtualFirewall.CommonHelper
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/hh850193(v=vs.85).aspx 
    /// </summary>
    enum RequestedState : ushort
    {
        /// <summary>
        /// 2 = Enabled - for Virtual Machine
        /// </summary>
        Enabled = 2,
        /// <summary>
        /// 3 = Disabled - for Virtual Machine
        /// </summary>
        Disabled = 3,
        
        /// <summary>
        /// 10 = Reboot
        /// </summary>
        Reboot = 10,
        /// <summary>
        /// 32768 = Paused
        /// </summary>
        Paused = 32768, // (0x8000)
        /// <summary>
        /// 32769 = Suspended
        /// </summary>
        Suspended = 32769 // (0x8001)
    }

    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/hh850167(v=vs.85).aspx 
    /// </summary>
    enum SettingType : ushort
    {
        /// <summary>
        /// 3 = Virtual System Current
        /// </summary>
        VirtualSystemCurrent = 3,
        /// <summary>
        /// 5 = Virtual System Snapshot
        /// </summary>
        VirtualSystemSnapshot = 5
    }

    public enum ControllerType
    {
        Unknown = 0,
        IDE = 1,
        SCSI = 2
    }

    /// <summary>
    /// Plain uint constants compare directly with a method's uint ReturnValue without a cast,
    /// unlike the enum below.
    /// </summary>
    static class WMIOperationReturnCode
    {
        public const uint Completed = 0;
        /// <summary>
        /// Started means the method handed back a job that finishes later rather than completing
        /// within the call.
        /// </summary>
        public const uint Started = 4096;
        /// <summary>
        /// Failure codes run from 32768 to 32778, one per constant.
        /// </summary>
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

    /// <summary>
    /// It has the same members and values as WmiOperation below but is a distinct type, so using
    /// one where the other is expected needs an explicit cast.
    /// </summary>
    public enum WMIOperation { Unknown = 0, Creation = 1, Modification = 2, Deletion = 3 };

    public enum WmiReturnCode : uint
    {
        Completed = 0,
        Started = 4096,
        Failed = 32768,
        AccessDenied = 32769,
        NotSupported = 32770,
        Unknown = 32771,
        Timeout = 32772,
        InvalidParameter = 32773,
        SystemInUse = 32774,
        InvalidState = 32775,
        IncorrectDataType = 32776,
        SystemNotAvailable = 32777,
        OutOfMemory = 32778
    }
    public enum WmiOperation { Unknown = 0, Creation = 1, Modification = 2, Deletion = 3 };
}
