using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.Helpers.SafeHandles;

namespace LorreTro.UI
{
    /// <summary>
    /// The first top-level window of a window class (e.g. the installer's dialog,
    /// "MsiDialogCloseClass"), to own the dialogs shown over it; IntPtr.Zero when none is open.
    /// </summary>
    public sealed class WindowWrapper : IWin32Window, IDisposable
    {
        private readonly SafeNativeHandle _window;

        public WindowWrapper(string className)
        {
            _window = Utils.FindWindow(new HandleRef(null, IntPtr.Zero), new HandleRef(null, IntPtr.Zero), className, null);
        }

        public IntPtr Handle => _window.DangerousGetHandle();

        public void Dispose()
        {
            _window.Dispose();
        }
    }
}
