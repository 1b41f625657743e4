using System;
using System.Collections.Generic;
using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// A checkpoint, or the VM's current state, in the checkpoint tree of a VM.
    /// </summary>
    public class SnapshotNode
    {
        public bool IsSnapshot { get; set; }

        public Guid Id { get; set; }

        /// <summary>
        /// The checkpoint this one was taken from; Guid.Empty for a root.
        /// </summary>
        public Guid ParentId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The DMTF datetime of the checkpoint.
        /// </summary>
        public string CreationTime { get; set; }

        public string Notes { get; set; }

        public UserSnapshotType SnapshotType { get; set; }

        /// <summary>
        /// The checkpoints taken from this one, where a tree is built.
        /// </summary>
        public List<SnapshotNode> Nodes { get; } = new List<SnapshotNode>();

        public override string ToString()
        {
            return Name;
        }
    }
}
