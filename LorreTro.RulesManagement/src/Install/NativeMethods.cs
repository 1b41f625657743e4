using System;
using System.Runtime.InteropServices;

namespace LorreTro.RulesManagement.Install
{
    /// <summary>
    /// Windows API call of the installer step (user32): finds the setup window to own its dialogs.
    /// The step runs only inside Windows Installer.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    }
}
