using System.Drawing;

namespace LorreTro.HyperVManager.Plugin.Properties
{
    /// <summary>
    /// The strings and images of the Hyper-V Manager tab and its dialogs. The tree holds no resource
    /// file for them: the strings are written plainly from their names and callers, and each image
    /// is a blank (transparent) placeholder of the size it is shown at; like a resource lookup,
    /// every image read gives a new Bitmap.
    /// </summary>
    internal static class Resources
    {
        internal static string NotApplicable => "N/A";

        internal static string NotAvailable => "Not available";

        internal static string NotEnabled => "Not enabled";

        /// <summary>{0} the action (Enable, Extend, Reverse), {1} the VM, {2} its host, {3} the replica server.</summary>
        internal static string ReplicationCaptionFormat => "{0} replication for '{1}' on '{2}' to '{3}'";

        internal static string ReplicationEnable => "Enable";

        internal static string ReplicationExtend => "Extend";

        internal static string ReplicationReverse => "Reverse";

        internal static string ExtendReplication => "Extend replication";

        internal static string ReverseReplication => "Reverse replication";

        internal static string HostNotConfiguredAsReplicaServerFormat =>
            "The host '{0}' is not configured as a Replica server.";

        internal static string VmDoesNotHaveDisksToReplicateFormat =>
            "The virtual machine {0} does not have virtual hard disks to replicate.";

        internal static string AllDisksWillBeReplicated => "All virtual hard disks will be replicated.";

        internal static string CantShowSettings => "Cannot show the virtual machine settings.";

        internal static string VmHasNoNetworkAdapters => "The virtual machine has no network adapters.";

        internal static string VmHasNoConnectedNetworkAdapters =>
            "The virtual machine has no network adapters connected to a virtual switch.";

        internal static string AdapterNetworkConfigurationNotFound =>
            "The network configuration of the adapter was not found.";

        internal static string FailedToSetAdapterConfiguration =>
            "Failed to set the network adapter configuration.";

        internal static string ErrorSetAdapterConfiguration => "Set IP address failed.";

        internal static string MaximumDiskSizeFormat => "Maximum disk size is {0}.";

        internal static string VhdMaxSize => "2040 GB";

        internal static string VhdxMaxSize => "64 TB";

        /// <summary>{0} the label's own text, {1} the disk format (VHD or VHDX).</summary>
        internal static string CreateDiskFormat => "{0} ({1})";

        internal static string Or => "or";

        internal static string TemplateNameFormat => "{0} template";

        internal static string DiksPathWillBeReturnedFormat =>
            "{0} The disk path will be returned to its initial value.";

        internal static string DiskWillBeSavedAtFormat => "{0} The disk will be saved at '{1}'.";

        internal static string DynamicallyExpanding => "Dynamically expanding";

        internal static string FixedSizeDisk => "Fixed size";

        /// <summary>Checkpoint node of the checkpoint tree (16 x 16).</summary>
        internal static Bitmap snapshot => new Bitmap(16, 16);

        /// <summary>The "Now" node of the checkpoint tree (16 x 16).</summary>
        internal static Bitmap snapshot_now => new Bitmap(16, 16);

        /// <summary>Collapsed checkpoint panel toggle (16 x 16).</summary>
        internal static Bitmap arrow_down => new Bitmap(16, 16);

        /// <summary>Expanded checkpoint panel toggle (16 x 16).</summary>
        internal static Bitmap arrow_up => new Bitmap(16, 16);

        /// <summary>Unmount transfer disk toolbar button (16 x 16).</summary>
        internal static Bitmap usb_flash_drive__minus => new Bitmap(16, 16);
    }
}
