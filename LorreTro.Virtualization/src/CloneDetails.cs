using System;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// One copy to make when a VM is cloned (IHyperVManager.CloneVmAsync); the Hyper-V manager
    /// fills and reads it: it reads the name and folders of the copy and fills in the id of the
    /// VM it made.
    /// </summary>
    public class CloneDetails
    {
        public CloneDetails(string name, string vmDataRoot = null, string vhdDataRoot = null)
        {
            Name = name;
            VmDataRoot = vmDataRoot;
            VhdDataRoot = vhdDataRoot;
        }

        /// <summary>
        /// The name of the copy.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The folder the copy gets its own folder in; null: the host's default folder for VMs.
        /// </summary>
        public string VmDataRoot { get; set; }

        /// <summary>
        /// The folder the copy's disks get their own folder in; null: "Virtual Hard Disks" in the
        /// copy's folder.
        /// </summary>
        public string VhdDataRoot { get; set; }

        /// <summary>
        /// The id of the VM made, once it is made.
        /// </summary>
        public Guid VmId { get; set; }
    }
}
