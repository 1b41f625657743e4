/*
 * Holds one virtual SAN's name, notes and sorted host resource list, together with a baseline copy
 * in InitialConfig of what exists on the host. A null baseline means the SAN has not been created
 * yet. ModifySanAsync compares the current values with the baseline to create, delete or update
 * the SAN through VirtualSwitchManagementService, then makes the current state the new baseline.
 * Deleting only sets a flag until that commit.
 */
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    public class SanInfo
    {
        #region public properties
        public string SanName { get; set; }
        public string Notes { get; set; }
        public string[] HostResources { get; private set; }
        public bool IsDeleted { get; private set; }
        #endregion

        #region private properties

        public SanInfo InitialConfig { get; private set; }

        #endregion

        #region Constructors
        /// <summary>
        /// When clone is true, the instance is built without a baseline. SetHosts sorts the
        /// caller's array in place and keeps that reference, so an instance and its baseline share
        /// one host array.
        /// </summary>
        private SanInfo(string sanName, string notes, string[] hostResources, bool clone)
        {
            SanName = sanName;
            Notes = notes;
            SetHosts(hostResources);
            IsDeleted = false;
            if (clone) return;
            InitialConfig = new SanInfo(sanName, notes, hostResources, true);
        }

        /// <summary>
        /// This constructor is meant for SANs that already exist on the host, so it builds a
        /// baseline from the same values.
        /// </summary>
        public SanInfo(string sanName, string notes, string[] hostResources)
            : this(sanName, notes, hostResources, false)
        {
        }

        #endregion

        #region public properties

        /// <summary>
        /// The first operand is true when the SAN is deleted, has no baseline, or has a changed
        /// name or notes. That short-circuit means the host-list comparison runs only when
        /// InitialConfig is not null. Because the hosts are sorted, {"b","a"} against a baseline of
        /// {"a","b"} counts as unchanged.
        /// </summary>
        public bool IsModified => !(!IsDeleted && InitialConfig != null
                                    && SanName.Equals(InitialConfig.SanName)
                                    && Notes.Equals(InitialConfig.Notes)) ||
                                  !HostResources.SequenceEqual(InitialConfig.HostResources);

        #endregion

        #region public methods
        public void SetHosts(string[] hostResources)
        {
            if (hostResources == null)
                HostResources = new string[0];
            else
            {
                // Sorting makes the SequenceEqual checks ignore order. A null input becomes an
                // empty array.
                System.Array.Sort(hostResources);
                HostResources = hostResources;
            }
        }

        public async Task ModifySanAsync(ManagementScope scope)
        {
            if (InitialConfig == null)
            {
                // A SAN that is added and then deleted before a commit never reaches the host.
                if (IsDeleted) return;
                await VirtualSwitchManagementService.CreateSanAsync(scope, SanName, Notes, HostResources).ConfigureAwait(false);
                InitialConfig = new SanInfo(SanName, Notes, HostResources, true);
                return;
            }

            if (IsDeleted)
            {
                // Deletes by the baseline name, because SanName may have been edited since the SAN
                // was loaded.
                await VirtualSwitchManagementService.DeleteSanAsync(scope, InitialConfig.SanName).ConfigureAwait(false);
                // The SAN no longer exists on the host.
                InitialConfig = null;
                return;
            }

            // The new name is passed when either the name or the notes changed. The host list is
            // passed only when it differs from the baseline. Null is passed for values that were
            // left unchanged, while the notes are always passed.
            await VirtualSwitchManagementService.ModifySanAsync(scope, InitialConfig.SanName,
                !(SanName.Equals(InitialConfig.SanName) && Notes.Equals(InitialConfig.Notes))
                    ? SanName
                    : null, Notes, !HostResources.SequenceEqual(InitialConfig.HostResources)
                        ? HostResources
                        : null).ConfigureAwait(false);
            // After modification the current state becomes the baseline for later edits.
            InitialConfig = new SanInfo(SanName, Notes, HostResources, true);
        }

        public static SanInfo CreateSan(string name, string notes, string[] ports)
        {
            // Passes clone as true, so the SAN has no baseline and is treated as new.
            return new SanInfo(name, notes, ports, true);
        }

        public void DeleteSan()
        {
            IsDeleted = true;
        }

        public Task UnassignHostsAsync(ManagementScope scope)
        {
            // Uses the baseline name, so this needs InitialConfig to be set. It clears every host
            // from the SAN by passing an empty list.
            return VirtualSwitchManagementService.ModifySanAsync(scope, InitialConfig.SanName, null, null, new string[0]);
        }
        #endregion
    }
}
