namespace LorreTro.WMI.ServerManager
{
    /// <summary>
    /// Server Manager role states.
    /// </summary>
    public enum ServerManagerInstalledState : byte
    {
        /// <summary>
        /// Feature is not installed.
        /// </summary>
        NotInstalled = 0,

        /// <summary>
        /// Feature is installed and is in use.
        /// </summary>
        Installed = 1,

        /// <summary>
        /// A restart is required to complete the installation or uninstallation of the feature.
        /// </summary>
        RebootRequired = 3
    }
}
