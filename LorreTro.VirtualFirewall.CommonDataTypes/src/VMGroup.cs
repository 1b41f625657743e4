/*
 * Rule group whose members are VM GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    [DataContract(IsReference = true)]
    public class VMGroup : RuleGroup
    {
        public VMGroup()
            : base()
        {
            Members = new List<Guid>();
        }

        /// <summary>
        /// Copies id, name, description and owner from any RuleGroup and forces GroupType to
        /// VMGroup; Members starts empty from the default constructor.
        /// </summary>
        public VMGroup(RuleGroup source)
            : this()
        {
            this.Id = source.Id;
            this.Name = source.Name;
            this.Description = source.Description;
            this.OwnerId = source.OwnerId;
            this.GroupType = RuleGroupType.VMGroup;
        }

        public const string UnknownGroupName = "Unknown";
        public const string UnknownGroupDescription = "Unknown group";

        [DataMember]
        public List<Guid> Members { get; set; }

        /// <summary>
        /// Shows the group by Name, which is null when Name is unset.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
