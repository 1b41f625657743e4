/*
 * Provides installer custom actions that register or unregister two helper binaries from the
 * install folder by running the .NET RegAsm tool. Each public action passes a file name, a
 * direction flag and a bitness flag to RegAsm, which builds the command line from the deferred
 * INSTALLLOCATION value. The tool runs hidden, the custom action waits for it to finish, and its
 * exit code is written to the log only.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using LorreTro.Manager.Tools;
using LorreTro.WMI;

namespace Installators
{
    public class CustomActionRegAsm
    {
        private const string GuestDotNetHelper = "GuestConsole.DotNetHelper.dll";
        private const string GfiVipreComHelper = "galtavex.Antivirus.GfiVipreComHelper.exe";

        /// <summary>
        /// The x64 flag is passed to ProductInfo.GetDotNetPath to pick the framework folder, and
        /// RegAsm.exe is expected to be in that folder.
        /// </summary>
        private static string GetRegAsmPath(bool x64 = false)
        {
            return Path.Combine(ProductInfo.GetDotNetPath(x64), "RegAsm.exe");
        }

        private static ActionResult RegAsm(Session session, string assemblyFileName, bool unregister, bool x64 = false)
        {
            string fileName = GetRegAsmPath(x64);
            // The path is quoted so install folders with spaces work. It comes from
            // CustomActionData, so this only works in an action that is given that data. For
            // example, INSTALLLOCATION "C:\App\" and "X.dll" give "\"C:\App\X.dll\"", and
            // unregistering then appends " /u".
            string arguments = string.Format("\"{0}\"", Path.Combine(session.CustomActionData["INSTALLLOCATION"], assemblyFileName));

            if (unregister)
                arguments += " /u";

            var process = new Process
                              {
                                  StartInfo = new ProcessStartInfo(fileName, arguments)
                                                  {
                                                      CreateNoWindow = true,
                                                      WindowStyle = ProcessWindowStyle.Hidden
                                                  }
                              };

            // WaitForExit blocks the installer until RegAsm ends. The result is Success whatever
            // ExitCode is, so a failed registration shows up only in the log.
            using (process)
            {
                session.Log(string.Format("Start process: {0} {1}", fileName, arguments));
                process.Start();
                process.WaitForExit();
                session.Log(string.Format("Process completed with exit code: {0}", process.ExitCode));
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult RegistryDotNetHelper(Session session)
        {
            // The DotNet helper is handled by the 64-bit RegAsm, because x64 is passed as true
            // here and in the matching unregister action.
            return RegAsm(session, GuestDotNetHelper, false, true);
        }


        [CustomAction]
        public static ActionResult UnregistryDotNetHelper(Session session)
        {
            return RegAsm(session, GuestDotNetHelper, true, true);
        }


        [CustomAction]
        public static ActionResult RegistryGfiVipreComHelper(Session session)
        {
            // The COM helper uses the default x64 = false, so the other framework folder's RegAsm
            // is used.
            return RegAsm(session, GfiVipreComHelper, false);
        }


        [CustomAction]
        public static ActionResult UnregistryGfiVipreComHelper(Session session)
        {
            return RegAsm(session, GfiVipreComHelper, true);
        }
    }
}
