/*
 * Wraps a WMI ManagementObject that holds a snapshot's virtual system settings. It passes the
 * object to the VirtualSystemSettingData base and keeps its own reference for the disk-path and
 * snapshot-type lookups. Callers can read the raw object, its path string, the disk connection
 * paths, the id, name and type. Dispose releases the wrapped object once, and the finalizer leaves
 * it alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
    public sealed class Snapshot : VirtualSystemSettingData, IDisposable
    {
        /// <summary>
        /// This is the same instance that was passed to the base class. GetManagementObject returns
        /// it directly, so it cannot be used after this Snapshot is disposed.
        /// </summary>
        private readonly ManagementObject _vmSettingsSnapshot;
        private bool _disposed;

        public Snapshot(ManagementObject vmSettings) :
            base(vmSettings)
        {
            _vmSettingsSnapshot = vmSettings;
        }

        public ManagementObject GetManagementObject()
        {
            return _vmSettingsSnapshot;
        }

        public string GetManagementObjectPath()
        {
            return _vmSettingsSnapshot.ToString();
        }

        public IEnumerable<string> GetPaths()
        {
            using (var vhdSettings = VirtCommonHelper.GetVhdSettingsCollectionFromVirtualMachineSettings(_vmSettingsSnapshot))
            {
                // ToList runs the enumeration while the collection is still open, because a lazy
                // Select would run only after the using block had disposed it.
                var result = ((IEnumerable<ManagementObject>)vhdSettings).Select(VirtCommonHelper.GetConnection).ToList();
                return result;
            }
        }

        #region Properties

        public Guid Id
        {
            get { return VirtCommonHelper.GetMicrosoftInstanceId(InstanceId); }
        }

        public string Name
        {
            get { return ElementName; }
        }

        public UserSnapshotType SnapshotType
        {
            get { return VirtCommonHelper.GetSnapshotType(_vmSettingsSnapshot); }
        }

        #endregion

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // The managed object is released only on an explicit Dispose, because during
            // finalization it may already have been finalized.
            if (disposing)
            {
                if (_vmSettingsSnapshot != null)
                    _vmSettingsSnapshot.Dispose();
            }

            _disposed = true;
        }

        ~Snapshot()
        {
            Dispose(false);
        }

        #endregion
    }
}
