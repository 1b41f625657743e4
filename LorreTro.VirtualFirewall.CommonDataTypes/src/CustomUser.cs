/*
 * User data, with named constants describing a placeholder unregistered user.
 */
using System;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public class CustomUser
    {
        public const string UnRegisteredUserName = "UnregisteredUser";
        public static readonly Guid UnRegisteredUserId = Guid.Empty;

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMemberAttribute]
        public bool IsCustomUser { get; set; }

        [DataMember]
        public DateTime ModificationDate { get; set; }

        [DataMember]
        public Guid TenantId { get; set; }

        /// <summary>
        /// Builds a new instance on every read, so a caller that changes the returned user does not
        /// affect later reads. Its Id and TenantId are both Guid.Empty, and ModificationDate keeps
        /// its default value.
        /// </summary>
        public static CustomUser UnRegisteredUser
        {
            get
            {
                CustomUser user = new CustomUser
                {
                    Id = UnRegisteredUserId,
                    Name = UnRegisteredUserName,
                    IsCustomUser = true,
                    TenantId = Guid.Empty
                };
                return user;
            }
        }
    }
}
