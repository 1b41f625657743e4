/*
 * Holds Win32 message constants and user32 SendMessage imports, which SetLink uses to give
 * selected rich-text characters the link effect.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LorreTro.Scanner.Utilities
{
    class Native
    {
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HTCAPTION = 0x2;
        public const uint WM_USER = 0x0400;
        public const uint EM_SETCHARFORMAT = (WM_USER + 68);
        public const uint SCF_SELECTION = 1;
        public const uint CFE_LINK = 0x0020;
        public const uint CFM_LINK = 0x00000020;

        [DllImport("User32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, UInt32 wParam, ref CHARFORMAT2 lParam);

        /// <summary>
        /// Sends EM_SETCHARFORMAT with SCF_SELECTION, so only the current selection changes. cbSize
        /// must carry the struct's marshalled size so the control accepts it as CHARFORMAT2.
        /// CFE_LINK and CFM_LINK are both 0x20, so using CFE_LINK as the mask selects the link bit.
        /// </summary>
        public static void SetLink(RichTextBox rtb)
        {
            // The rich edit control and user32 are there on Windows only.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
            CHARFORMAT2 cf = new CHARFORMAT2();
            cf.cbSize = Marshal.SizeOf(cf);
            cf.dwMask = CFE_LINK;
            cf.dwEffects = CFE_LINK;
            SendMessage(rtb.Handle, EM_SETCHARFORMAT, SCF_SELECTION, ref cf);
        }
    }
}
