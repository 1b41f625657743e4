using System;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represents VM status values
    /// </summary>
    [FlagsAttribute]
    public enum VMStatusEnum
    {
        /// <summary>
        /// VM is disable
        /// </summary>
        VMDisable = 0x0001,
        /// <summary>
        /// Is rebooting
        /// </summary>
        Rebooting = 0x0002,
        /// <summary>
        /// Reboot required
        /// </summary>
        RebootRequired = 0x0004,
        /// <summary>
        /// Reboot is scheduled
        /// </summary>
        RebootScheduled = 0x0008,
        /// <summary>
        /// Reboot expired
        /// </summary>
        RebootExpired = 0x0010,
        /// <summary>
        /// None
        /// </summary>
        None = 0x0000
    }
}
