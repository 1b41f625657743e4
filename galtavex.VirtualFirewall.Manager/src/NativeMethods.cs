using System;
using System.Runtime.InteropServices;

namespace LorreTro.VirtualFirewall
{
    /// <summary>
    /// Windows API call of the installer class (user32): finds the setup window to own its dialogs.
    /// It runs only inside Windows Installer.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    }
}
