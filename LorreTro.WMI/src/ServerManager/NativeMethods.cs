using System.Runtime.InteropServices;
using System.Text;

namespace LorreTro.WMI.ServerManager
{
    /// <summary>
    /// The native DISM feature check WindowsFeature calls. Its DLL is the product's own helper
    /// around the DISM API and is not in the tree; on a machine without it the call throws
    /// DllNotFoundException.
    /// </summary>
    internal static class NativeMethods
    {
        private const string DismHelper = "DismHelper.dll";

        /// <summary>
        /// Returns an HRESULT; 0x800700EA (more data) asks for a larger error text buffer, whose
        /// size comes back in bufSize.
        /// </summary>
        [DllImport(DismHelper, CharSet = CharSet.Unicode)]
        internal static extern int IsDismFeatureInstalled(string featureName, ref bool isInstalled, StringBuilder errorText, ref int bufSize);
    }
}
