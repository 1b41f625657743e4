/*
 * Wraps the WMI classes used to edit share permissions. It looks up shares and accounts with
 * escaped WQL filters and builds Win32_SID objects. It also assembles a Win32_Trustee from a SID
 * object's properties and a Win32_ACE around that trustee. Callers chain these: SID object, then
 * trustee, then ACE.
 */
using System;
using System.Management;
using System.Security.AccessControl;

namespace LorreTro.WMI
{
    public static class WmiSecurityHelper
    {
        /// <summary>
        /// AceType 0 is the Windows access-allowed type; any other type, such as deny, returns
        /// false.
        /// </summary>
        public static bool IsAceAllowed(ManagementBaseObject ace)
        {
            return ace.TryGetPropertyValue<uint>("AceType") == 0;
        }
         
        public static ManagementObject CreateSidObject(ManagementScope scope, string sid)
        {
            string className = "Win32_SID";
            // The SID is escaped because it is quoted inside the object path key.
            return WmiHelper.CreateManagementObject(scope, string.Format("{0}.SID='{1}'", className, EscapeWql(sid)));
        }

        public static ManagementObject GetSharedFolderObject(ManagementScope scope, string shareName)
        {
            return WmiHelper.GetFirstWmiObject(scope, "Win32_LogicalShareSecuritySetting",
                                               string.Format("Name = '{0}'", EscapeWql(shareName)));
        }

        public static ManagementObject GetUserAccountObject(ManagementScope scope, string domain, string name)
        {
            return WmiHelper.GetFirstWmiObject(scope, "Win32_Account",
                                               string.Format("Name = '{0}' and Domain='{1}'", EscapeWql(name), EscapeWql(domain)));
        }

        public static ManagementObject CreateTrustee(ManagementScope scope,
                                                     ManagementBaseObject securityIdentifierOfUser)
        {
            string className = "Win32_Trustee";
            var trustee = WmiHelper.CreateClassInstance(scope, className);

            // Each trustee field is copied from the matching Win32_SID property, so the argument
            // must be a Win32_SID object, not an account.
            trustee["Domain"] = securityIdentifierOfUser["ReferencedDomainName"];
            trustee["Name"] = securityIdentifierOfUser["AccountName"];
            trustee["SID"] = securityIdentifierOfUser["BinaryRepresentation"];
            trustee["SidLength"] = securityIdentifierOfUser["SidLength"];
            trustee["SIDString"] = securityIdentifierOfUser["SID"];

            return trustee;
        }

        public static ManagementObject CreateAccessControlEntry(ManagementScope scope,
                                                                ManagementBaseObject trustee,
                                                                bool deny, uint accessMask = 2032127)
        {
            string className = "Win32_ACE";
            var ace = WmiHelper.CreateClassInstance(scope, className);

            ace["AccessMask"] = accessMask;
            ace["AceFlags"] = 0u;
            // AccessControlType.Allow and Deny are 0 and 1, so an allow entry passes the
            // IsAceAllowed check.
            ace["AceType"] = deny ? AccessControlType.Deny : AccessControlType.Allow;
            ace["Trustee"] = trustee;

            return ace;
        }

        private static string EscapeWql(string value)
        {
            // Backslashes are doubled before quotes are escaped; reversing the order would double
            // the backslash added before each quote. For example, O'Brien becomes O\'Brien. A null
            // value returns null.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
