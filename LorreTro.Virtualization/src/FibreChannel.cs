/*
 * Loads a host's virtual SANs, Fibre Channel ports and WWN generator settings in parallel, links
 * each port to the SANs that list its host resource, and tracks edits until CommitChangesAsync
 * writes them back. The private SAN list keeps SANs that are marked deleted so the commit can
 * remove them from the host. The public list hides those SANs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace LorreTro.Virtualization
{
    public class FibreChannel
    {
        private readonly ManagementScope _scope;

        private List<SanInfo> _sanInfoList;

        public List<SanInfo> SanInfoList
        {
            // Each call returns a new filtered list, so adding to or removing from it does not
            // change the tracked SANs. Use AddSan and RemoveSan instead.
            get { return _sanInfoList.Where(p => !p.IsDeleted).ToList(); }
            private set { _sanInfoList = value; }
        }

        public List<FcPortInfo> FcPortInfoList { get; private set; }

        public WwnGenerator WwnGenerator { get; private set; }

        /// <summary>
        /// Reads the private list, so a SAN marked deleted still counts as a change.
        /// </summary>
        public bool IsModified => _sanInfoList.Any(p => p.IsModified) || WwnGenerator.IsModified;

        public FibreChannel RefreshFibreChannel()
        {
            // Builds a new instance that queries the host again. It returns null when this one was
            // built with a null scope.
            return _scope == null ? null : new FibreChannel(_scope);
        }

        public FibreChannel(ManagementScope scope)
        {
            _scope = scope;
            var taskFactory = new TaskFactory();
            var getSans = taskFactory.StartNew(() => VirtualSwitchManagementService.GetSanInfo(scope));
            var getFcPorts = taskFactory.StartNew(() => VirtualSwitchManagementService.GetFcPortInfo(scope));
            var createWwnGenerator = taskFactory.StartNew(() => new WwnGenerator(scope));

            // The continuation runs only after all three loads finish. Reading Result inside it
            // rethrows a load failure, and Wait then surfaces that failure from the constructor.
            var gettingAll = taskFactory.ContinueWhenAll(new Task[] {getSans, getFcPorts, createWwnGenerator},
                getInfo =>
                {
                    SanInfoList = ((Task<List<SanInfo>>) getInfo[0]).Result;
                    FcPortInfoList = ((Task<List<FcPortInfo>>) getInfo[1]).Result;

                    // A port is assigned to every SAN whose host resources include the port's host
                    // resource, compared case-insensitively. A port may therefore end up in
                    // several SANs.
                    foreach (var portInfo in FcPortInfoList)
                    {
                        foreach (var san in from sanInfo in SanInfoList
                            where sanInfo.HostResources != null && sanInfo.HostResources.Length > 0
                            from sanResource in sanInfo.HostResources
                            where string.Equals(sanResource, portInfo.HostResource, System.StringComparison.OrdinalIgnoreCase)
                            select sanInfo)
                        {
                            portInfo.AssignSan(san, true);
                        }
                    }
                    WwnGenerator = ((Task<WwnGenerator>) getInfo[2]).Result;
                });

            // Blocks so that the constructor returns only once all three properties are filled in.
            gettingAll.Wait();
        }

        public async Task CommitChangesAsync()
        {
            // First pass removing hosts from sans
            foreach (var san in _sanInfoList.Where(p => p.InitialConfig != null
                                                        && (p.IsDeleted ||
                                                            !p.HostResources.SequenceEqual(
                                                                p.InitialConfig.HostResources))))
            {
                // Hosts are released from deleted SANs and from SANs whose host list changed
                // before the second pass runs. This frees those hosts before any SAN is created or
                // modified to take them.
                await san.UnassignHostsAsync(_scope).ConfigureAwait(false);
            }

            // Second pass where we delete/create/modify settings and/or adding hosts to sans
            foreach (var san in _sanInfoList.Where(p => p.IsModified))
            {
                // ModifySanAsync creates, deletes or updates each SAN as its state requires, then
                // resets that SAN's baseline.
                await san.ModifySanAsync(_scope).ConfigureAwait(false);
            }

            if (WwnGenerator.IsModified)
            {
                await WwnGenerator.ModifyGeneratorAsync(_scope).ConfigureAwait(false);
            }
        }

        public SanInfo AddSan(string initialName)
        {
            // CreateSan leaves InitialConfig null, which marks the SAN as new so the commit
            // creates it on the host.
            var newSan = SanInfo.CreateSan(initialName, string.Empty, new string[0]);
            _sanInfoList.Add(newSan);
            return newSan;
        }

        public void RemoveSan(SanInfo san)
        {
            // A SAN that was never committed is simply dropped. An existing SAN stays in the list,
            // flagged as deleted, so CommitChangesAsync can delete it on the host.
            if (san.InitialConfig == null)
                _sanInfoList.Remove(san);
            san.DeleteSan();
        }
    }
}
