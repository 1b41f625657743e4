/*
 * Opens a registry subkey and, when write access is requested, first adds an allow rule granting
 * the current Windows user WriteKey on that key, then removes that rule again on Dispose. The ACL
 * edit goes through a separate key handle opened with ChangePermissions rights.
 */
using System.Security.AccessControl;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Microsoft.Win32;

namespace LorreTro.Virtualization.SysPrepUtils
{   
    public class RestrictedRegistryKey : HelperRegistryKey
    {
        private readonly RegistryAccessRule _rule;
        private bool _grantedAccess;
        private readonly RegistryKey _rootRegkey;

        public RestrictedRegistryKey(RegistryKey rootRegkey, string subKey, bool writable)
            : base(rootRegkey, subKey)
        {
            _rootRegkey = rootRegkey;
            if (writable)
            {
                // The rule inherits to child keys, and this same instance is kept so that
                // RemoveAccessRule later matches exactly what was added.
                _rule = new RegistryAccessRule(WindowsIdentity.GetCurrent().Name, RegistryRights.WriteKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);
                ChangeAccessRule(true);
                _grantedAccess = true;
            }
            // The key is opened only after the ACL change, so that a writable open by the current
            // user is permitted.
            RegKey = OpenSubKey(_rootRegkey, KeyName, writable);
        }

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public override void Dispose()
        {
            base.Dispose();
            // The flag skips removal for read-only keys and stops the rule from being removed a
            // second time if Dispose runs again.
            if (_grantedAccess)
            {
                ChangeAccessRule(false);
                _grantedAccess = false;
            }
        }

        public void ChangeAccessRule(bool grantAccess)
        {
            using (HelperRegistryKey k = new HelperRegistryKey(_rootRegkey, KeyName, RegistryRights.ChangePermissions))
            {
                RegistrySecurity security = k.GetAccessControl();
                if (grantAccess)
                    security.AddAccessRule(_rule);
                else
                    security.RemoveAccessRule(_rule);
                // Writes the edited ACL back; until this call the added or removed rule exists
                // only in the in-memory security object.
                k.SetAccessControl(security);
            }
        }
    }
}
