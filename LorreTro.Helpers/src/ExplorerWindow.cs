/*
 * Hands paths to the Windows shell. OpenFolder shell-opens a path with the "open" verb,
 * ExecuteFile launches explorer.exe with the quoted path, and OpenFile starts Explorer with
 * /select so the containing folder opens with that file highlighted.
 */
using System;
using System.Diagnostics;

namespace LorreTro.Helpers
{
    public static class ExplorerWindow
    {
        private const string Explorer = "explorer.exe";

        public static void OpenFolder(string folderName)
        {
            var psi = new ProcessStartInfo
            {
                FileName = folderName,
                UseShellExecute = true,
                Verb = "open"
            };

            Process.Start(psi);
        }

        public static void ExecuteFile(string fileName)
        {
            Process.Start(Explorer, "\"" + fileName + "\"");
        }

        public static void OpenFile(string fileName)
        {
            NativeMethods.ShellExecute(IntPtr.Zero, "open", Explorer,
                string.Format(@"/select,""{0}""", fileName), "", NativeMethods.ShowCommands.SW_SHOWNORMAL);
        }
    }
}
