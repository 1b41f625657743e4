/*
 * Remote install states, and a callback type that is handed the installer when its state changes.
 */
namespace LorreTro.CommonHelpers.Installer
{
    public enum InstallState
    {
        Idle,
        Processing,
        Complete,
        Failed,
        Canceled,
    }

    public delegate void InstallStateChangedDelegate(RemoteInstaller installer);
}
