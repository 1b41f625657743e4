/*
 * Turns Win32 error codes into HRESULTs, finds a code's constant name by reflection, and tests
 * results by sign.
 */
using System.Reflection;

namespace LorreTro.VirtualFirewall.CommonHelper
{
    public static partial class WinErrors
    {
        public static string GetErrorName(int result)
        {
            // GetFields without flags returns only public fields. Each must hold an int, because
            // the cast unboxes and would throw for any other type.
            FieldInfo[] fInfos = typeof(WinErrors).GetFields();
            foreach (FieldInfo fInfo in fInfos)
            {
                if ((int)fInfo.GetValue(null) == result)
                {
                    return fInfo.Name;
                }
            }
            // The first matching field wins, and no match gives an empty string.
            return string.Empty;
        }
        
        public static int HResultFromWin32(int errorCode)
        {
            // A positive Win32 code keeps its low 16 bits and gets facility 7 plus the failure
            // bit, so 5 becomes 0x80070005. Zero and negative values pass through unchanged.
            if (errorCode > 0)
                errorCode = (errorCode & 0x0000FFFF) | (7 << 16) | unchecked((int)0x80000000);

            return errorCode;
        }

        public static bool Succeeded(int result)
        {
            return result >= 0;
        }

        public static bool Failed(int result)
        {
            return result < 0;
        }
    }
}
