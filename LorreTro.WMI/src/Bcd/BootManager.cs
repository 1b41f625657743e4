using System;
using System.Management;

namespace LorreTro.WMI.Bcd
{
    /// <summary>
    /// The Windows Boot Manager object of a store.
    /// </summary>
    public class BootManager
    {
        public static readonly Guid BootManagerId = new Guid("{9dea862c-5cdd-4e70-acc1-f32b344d4795}");

        /// <summary>
        /// BcdBootMgrObject_DefaultObject: the entry booted when nothing else is chosen.
        /// </summary>
        private const uint DefaultObjectElement = 0x23000003;

        private readonly Object _bootManager;

        public BootManager(ManagementScope scope, string storePath)
        {
            _bootManager = BcdStore.OpenStore(scope, storePath).OpenObject(BootManagerId.ToString("B"));
        }

        /// <summary>
        /// The id of the default boot entry; Guid.Empty when the boot manager names none.
        /// </summary>
        public Guid DefaultObject
        {
            get
            {
                var id = _bootManager.GetElement(DefaultObjectElement)?["Id"] as string;
                return string.IsNullOrEmpty(id) ? Guid.Empty : new Guid(id);
            }
        }
    }
}
