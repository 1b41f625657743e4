using System;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// User permissions
    /// </summary>
    [FlagsAttribute]
    public enum UserRole
    {
        /// <summary>
        /// IVF_No_Access or Host
        /// </summary>
        NoAccess = 0,

        /// <summary>
        /// IVF_IT_Admin
        /// </summary>
        ITAdministrator = 1,

        /// <summary>
        /// IVF_Security_Admin
        /// </summary>
        SecurityAdministrator = 2,

        /// <summary>
        /// IVF_Auditor
        /// </summary>
        Auditor = 4,
    }
}
