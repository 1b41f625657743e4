namespace LorreTro.VirtualFirewall.CommonDataTypes.Updater
{
    /// <summary>
    /// Represents type of client update item type.
    /// </summary>
    public enum UpdateType
    {
        /// <summary>
        /// Undefined type
        /// </summary>
        Undefined,

        /// <summary>
        /// Rules update type
        /// </summary>
        Rules,

        /// <summary>
        /// VMSettings
        /// </summary>
        VMSettings,

        /// <summary>
        /// RulesSettings
        /// </summary>
        RulesSettings,

        /// <summary>
        /// AVSettings
        /// </summary>
        AVSettings,

        /// <summary>
        /// AVUpdateSettings
        /// </summary>
        AVUpdateSettings,

        /// <summary>
        /// AVSchedules
        /// </summary>
        AVSchedules,

        /// <summary>
        /// HostList
        /// </summary>
        HostList,

        /// <summary>
        /// ManagementServersList
        /// </summary>
        ManagementServersList,

        /// <summary>
        /// Tenants
        /// </summary>
        Tenants,

        /// <summary>
        /// Users
        /// </summary>
        Users,

        /// <summary>
        /// Permissions
        /// </summary>
        Permissions,

        /// <summary>
        /// VMGroups
        /// </summary>
        VMGroups,

        /// <summary>
        /// RuleGroups
        /// </summary>
        RuleGroups,

        /// <summary>
        /// SyslogSettings
        /// </summary>
        SyslogSettings,

        /// <summary>
        /// All data available
        /// </summary>
        AllData,

        /// <summary>
        /// NotificationSettings
        /// </summary>
        NotificationSettings
    };
}
