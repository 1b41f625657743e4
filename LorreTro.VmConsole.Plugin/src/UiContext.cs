namespace LorreTro.VmConsole.Plugin
{
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// The console's UI thread context: the plug-in is set up on the UI thread before the first
    /// window exists, so a Windows Forms synchronization context is put in place here, when the
    /// thread has none yet, for the task scheduler the plug-in builds from it.
    /// </summary>
    internal static class UiContext
    {
        public static void Initialize()
        {
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }
    }
}
