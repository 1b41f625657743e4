namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represents audit operation.
    /// </summary>
    public enum AuditOperation
    {
        /// <summary>
        /// No operation
        /// </summary>
        None = 0,

        /// <summary>
        /// Add ARP rule
        /// </summary>
        AddARPRule = 1,

        /// <summary>
        /// Add IP rule
        /// </summary>
        AddIPRule = 2,

        /// <summary>
        /// Add array of rules
        /// </summary>
        AddRulesRange = 3,

        /// <summary>
        /// Change rule
        /// </summary>
        ChangeRule = 4,

        /// <summary>
        /// Remove rule
        /// </summary>
        RemoveRule = 5,

        /// <summary>
        /// Remove array of rules
        /// </summary>
        RemoveRulesRange = 6,

        /// <summary>
        /// Add VM group
        /// </summary>
        AddVMGroup = 10,

        /// <summary>
        /// Change VM group
        /// </summary>
        ChangeVMGroup = 11,

        /// <summary>
        /// Remove VM group
        /// </summary>
        RemoveVMGroup = 12,

        /// <summary>
        /// Add rule group
        /// </summary>
        AddRuleGroup = 13,

        /// <summary>
        /// Change rule group
        /// </summary>
        ChangeRuleGroup = 14,

        /// <summary>
        /// Remove rule group
        /// </summary>
        RemoveRuleGroup = 15,

        /// <summary>
        /// Set VM groups members
        /// </summary>
        SetVMGroupMembers = 16,

        /// <summary>
        /// Set VM settings
        /// </summary>
        SetVMSettings = 20,

        /// <summary>
        /// Set VM antivirus state
        /// </summary>
        SetVMAVState = 21,

        /// <summary>
        /// Set VM monitoring state
        /// </summary>
        SetVMMonitoringState = 22,

        /// <summary>
        /// Set VM state
        /// </summary>
        SetVMState = 23,

        /// <summary>
        /// Adding hosts to the monitoring list
        /// </summary>
        AddHostsToMonitoring = 30,

        /// <summary>
        /// Removing host from monitoring list
        /// </summary>
        RemoveMonitoredHost = 31,

        /// <summary>
        /// Set exact hostFQDN or IP monitoring list
        /// </summary>
        SetMonitoredHostsList = 32,

        /// <summary>
        /// Adding user
        /// </summary>
        AddUser = 40,

        /// <summary>
        /// Setting user password
        /// </summary>
        SetUserPassword = 41,

        /// <summary>
        /// Removing user
        /// </summary>
        RemoveUser = 42,

        /// <summary>
        /// Adding tenant
        /// </summary>
        AddTenant = 43,

        /// <summary>
        /// Changing tenant
        /// </summary>
        ChangeTenant = 44,

        /// <summary>
        /// Removing tenant
        /// </summary>
        RemoveTenant = 45,

        /// <summary>
        /// Set user permissions
        /// </summary>
        SetUserPermissions = 46,

        /// <summary>
        /// Push antivirus command
        /// </summary>
        PushAVCommand = 50,

        /// <summary>
        /// Set antivirus update settings
        /// </summary>
        SetAVUpdateSettings = 51,

        /// <summary>
        /// Install AP Agent
        /// </summary>
        InstallApAgent = 52,

        /// <summary>
        /// Quarantine action
        /// </summary>
        QuarantineAction = 53,

        /// <summary>
        /// Set antivirus policy
        /// </summary>
        SetAVPolicy = 54,

        /// <summary>
        /// Adding reboot schedulers
        /// </summary>
        AddRebootSchedulers = 55,

        /// <summary>
        /// Update reboot status operation
        /// </summary>
        UpdateRebootStatus = 56,

        /// <summary>
        /// Set schedule operation
        /// </summary>
        SetSchedule = 57,

        /// <summary>
        /// Remove schedule operation
        /// </summary>
        RemoveSchedule = 58,

        /// <summary>
        /// Mark server as active
        /// </summary>
        PingServer = 70,

        /// <summary>
        /// Install license
        /// </summary>
        InstallLicense = 71,

        /// <summary>
        /// License registration available on CSP Portal
        /// </summary>
        LicenseRegistrationAvailable = 72,

        /// <summary>
        /// Login of a custom user
        /// </summary>
        LoginCustomUser = 73,

        /// <summary>
        /// Set syslog settings
        /// </summary>
        SetSyslogSettings = 74,

        /// <summary>
        /// Set management servers list
        /// </summary>
        SetManagementServersList = 75
    }
}
