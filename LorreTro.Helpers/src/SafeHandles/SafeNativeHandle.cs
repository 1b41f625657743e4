using System;
using Microsoft.Win32.SafeHandles;

namespace LorreTro.Helpers.SafeHandles
{
    /// <summary>
    /// A Win32 handle closed with CloseHandle, such as the logon and duplicated tokens. A handle
    /// made with ownsHandle false, such as a window handle, is never closed.
    /// </summary>
    public sealed class SafeNativeHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeNativeHandle()
            : base(true)
        {
        }

        public SafeNativeHandle(IntPtr handle, bool ownsHandle)
            : base(ownsHandle)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }
}
