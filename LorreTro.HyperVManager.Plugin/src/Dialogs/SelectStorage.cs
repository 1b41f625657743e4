using System.Collections.Generic;
using LorreTro.Manager.Interfaces;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Picks the cluster shared volume a VM's storage is moved to.
    /// </summary>
    public class SelectStorage : SelectItemForm
    {
        public SelectStorage(IReadOnlyList<CsvInfo> storages)
            : base("Select Storage", "Move the virtual machine's storage to:", storages)
        {
        }

        public CsvInfo SelectedStorage => (CsvInfo)SelectedItem;
    }
}
