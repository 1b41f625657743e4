using System.IO;
using LorreTro.Manager.Interfaces;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// The local files the Manager keeps for the VMs of this machine.
    /// </summary>
    public static class VirtualFileManage
    {
        /// <summary>
        /// Makes the transfer disk when it is missing: a dynamically expanding disk made by the
        /// local host. Throws InvalidOperationException when the host cannot make it.
        /// </summary>
        public static void CheckCreateTransferDisk(string transferDiskPath)
        {
            if (File.Exists(transferDiskPath))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(transferDiskPath));
            TransferDiskHelper.CreateVhdxDisk(transferDiskPath);
        }
    }
}
