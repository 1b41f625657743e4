/*
 * Data contract tying a member GUID to a role value.
 */
using System;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    [DataContract(IsReference = true)]
    public class UserPermissions
    {
        [DataMember]
        public Guid MemberID { get; set; }
        [DataMember]
        public UserRole Role { get; set; }

        public UserPermissions(Guid memberId)
        {
            MemberID = memberId;
        }

        public bool RoleIsActive(UserRole role)
        {
            // True only when every bit of role is set in Role: Role 0b110 with role 0b010 gives
            // true, with 0b011 false.
            return (this.Role & role) == role;
        }
    }



}
