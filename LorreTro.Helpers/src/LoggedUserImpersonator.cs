/*
 * Impersonates the user behind a token handle on the calling thread from construction until
 * Dispose, which reverts the thread to its own identity.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace LorreTro.Helpers {
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class LoggedUserImpersonator : IDisposable
    {
        public LoggedUserImpersonator(SafeHandle handle)
        {
            // A zero return means failure and is thrown as the exception for the last Win32 error.
            if(NativeMethods.ImpersonateLoggedOnUser(handle.DangerousGetHandle()) == 0)
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
        }
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
            NativeMethods.RevertToSelf();
        }
    }
}
