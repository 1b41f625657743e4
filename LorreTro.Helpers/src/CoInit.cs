using System;

namespace LorreTro.Helpers
{
    public static class CoInit
    {
        public static void InitializeSecurity()
        {
            try
            {
                InitializeComSecurity();
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // No ole32 off Windows (Mono on Linux): there is no COM security to set up.
            }
        }

        private static void InitializeComSecurity()
        {
            // Just for fun in case of restart issue:
            NativeMethods.CoUninitialize();

            NativeMethods.CoInitializeEx(IntPtr.Zero, NativeMethods.CoInit.ApartmentThreaded);

            // Passing -1 lets COM choose the authentication services; packet privacy encrypts
            // calls, and cloaking uses the thread's current token when impersonating.
            NativeMethods.CoInitializeSecurity(
                IntPtr.Zero,
                -1,
                IntPtr.Zero,
                IntPtr.Zero,
                NativeMethods.RpcAuthnLevel.PktPrivacy,
                NativeMethods.RpcImpLevel.Impersonate,
                IntPtr.Zero,
                (uint)NativeMethods.EoAuthnCap.DynamicCloaking,
                IntPtr.Zero);
        }
    }
}
