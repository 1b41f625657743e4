using System.Management;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;


namespace LorreTro.SysPrepUtils
{
    /// <summary>
    /// Opens a key whose ACL may deny the current user write access; when writable, adds an allow
    /// rule before opening and removes it on dispose.
    /// </summary>
    public class RestrictedRegistryKey : HelperRegistryKey
    {
        readonly RegistryAccessRule _rule;
        bool _grantedAccess;
        readonly RegistryKey _rootRegkey;

        public RestrictedRegistryKey(RegistryKey rootRegkey, string subKey, bool writable)
            : base(rootRegkey, subKey)
        {
            _rootRegkey = rootRegkey;
            if (writable)
            {
                _rule = new RegistryAccessRule
                (WindowsIdentity.GetCurrent().Name,
                RegistryRights.WriteKey,
                InheritanceFlags.ContainerInherit,
                PropagationFlags.None,
                AccessControlType.Allow);
                // The rule must be in place before the key is opened writable, or the open fails
                // for lack of rights.
                ChangeAccessRule(true);
                _grantedAccess = true;
            }

            // Opened after the grant, so the handle carries write access.
            RegKey = OpenSubKey(_rootRegkey, KeyName, writable);
        }


        public override void Dispose()
        {
            // Closes the handle before revoking the rule, so the grant outlives every use of the
            // key.
            base.Dispose();

            if (_grantedAccess)
            {
                ChangeAccessRule(false);
                _grantedAccess = false;
            }
        }


        public void ChangeAccessRule(bool grantAccess)
        {
            // A separate handle opened only for permission changes; it is disposed once the ACL is
            // written.
            using (var subKey = new HelperRegistryKey(_rootRegkey, KeyName, RegistryRights.ChangePermissions))
            {
                var registrySecurity = subKey.GetAccessControl();

                if (grantAccess)
                {
                    registrySecurity.AddAccessRule(_rule);
                }
                else
                {
                    // Removes the same rule object that was added, so only the rule this instance
                    // granted is taken back.
                    registrySecurity.RemoveAccessRule(_rule);
                }

                subKey.SetAccessControl(registrySecurity);
            }
        }

    }
}
