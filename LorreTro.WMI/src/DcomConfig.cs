using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace LorreTro.WMI
{
    /// <summary>
    /// The machine-wide DCOM security of a computer (HKLM\SOFTWARE\Microsoft\Ole). Its access
    /// limits (MachineAccessRestriction) bound what any COM server of the machine lets callers do,
    /// the sinks that receive the WMI callbacks of remote hosts included.
    /// </summary>
    public class DcomConfig
    {
        private const string OleKeyPath = @"SOFTWARE\Microsoft\Ole";
        private const string MachineAccessRestrictionValueName = "MachineAccessRestriction";

        /// <summary>
        /// COM_RIGHTS_EXECUTE | COM_RIGHTS_EXECUTE_LOCAL | COM_RIGHTS_EXECUTE_REMOTE.
        /// </summary>
        private const int LocalAndRemoteAccess = 0x1 | 0x2 | 0x4;

        private readonly string _machineName;

        /// <param name="machineName">The computer; null or empty for this one.</param>
        public DcomConfig(string machineName)
        {
            _machineName = machineName;
        }

        /// <summary>
        /// Lets Everyone call COM servers of the machine from other computers: the access limits
        /// get (or have widened) an allow entry for Everyone with local and remote access.
        /// </summary>
        /// <exception cref="InvalidOperationException">The machine has no DCOM access limits.</exception>
        public void AllowRemoteAccessForEveryone()
        {
            using (RegistryKey baseKey = string.IsNullOrEmpty(_machineName)
                ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
                : RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, _machineName))
            using (RegistryKey oleKey = baseKey.OpenSubKey(OleKeyPath, true))
            {
                byte[] value = oleKey?.GetValue(MachineAccessRestrictionValueName) as byte[];
                if (value == null)
                    throw new InvalidOperationException(string.Format(@"No DCOM access limits (HKLM\{0}\{1}) on '{2}'",
                        OleKeyPath, MachineAccessRestrictionValueName, string.IsNullOrEmpty(_machineName) ? Environment.MachineName : _machineName));

                var descriptor = new RawSecurityDescriptor(value, 0);
                var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                CommonAce allow = descriptor.DiscretionaryAcl.OfType<CommonAce>()
                    .FirstOrDefault(ace => ace.AceQualifier == AceQualifier.AccessAllowed && ace.SecurityIdentifier == everyone);

                if (allow != null)
                    allow.AccessMask |= LocalAndRemoteAccess;
                else
                    descriptor.DiscretionaryAcl.InsertAce(descriptor.DiscretionaryAcl.Count,
                        new CommonAce(AceFlags.None, AceQualifier.AccessAllowed, LocalAndRemoteAccess, everyone, false, null));

                var binary = new byte[descriptor.BinaryLength];
                descriptor.GetBinaryForm(binary, 0);
                oleKey.SetValue(MachineAccessRestrictionValueName, binary, RegistryValueKind.Binary);
            }
        }
    }
}
