/*
 * Reads the host's WWPN range and current WWNN from the virtual machine management service
 * settings. It keeps a baseline copy to detect edits and passes itself to
 * VirtualSwitchManagementService to apply them.
 */
using System.Management;
using System.Threading.Tasks;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    public class WwnGenerator
    {
        private readonly WwnGenerator _initialConfig;

        public string MinWwpn { get; set; }
        public string MaxWwpn { get; set; }
        public string NewWwnn { get; set; }

        /// <summary>
        /// A change to any of the three strings, compared case-sensitively, counts as a
        /// modification.
        /// </summary>
        public bool IsModified => !(MinWwpn.Equals(_initialConfig.MinWwpn) && MaxWwpn.Equals(_initialConfig.MaxWwpn))
                                  || !NewWwnn.Equals(_initialConfig.NewWwnn);


        public WwnGenerator(ManagementScope scope)
        {
            using (var configuration = VirtCommonHelper.GetVirtualMachineManagementServiceSettings(scope))
            {
                MinWwpn = configuration.TryGetPropertyValue<string>("MinimumWWPNAddress");
                MaxWwpn = configuration.TryGetPropertyValue<string>("MaximumWWPNAddress");
                NewWwnn = configuration.TryGetPropertyValue<string>("CurrentWWNNAddress");

                // The baseline uses the private constructor, so it does not query WMI again and
                // has no baseline of its own.
                _initialConfig = new WwnGenerator(MinWwpn, MaxWwpn, NewWwnn);
            }
            
        }

        private WwnGenerator(string minWwpn, string maxWwpn, string newWwnn)
        {
            MinWwpn = minWwpn;
            MaxWwpn = maxWwpn;
            NewWwnn = newWwnn;
        }

        public Task ModifyGeneratorAsync(ManagementScope scope)
        {
            // The baseline is not updated here, so IsModified stays true after a commit until the
            // settings are reloaded, for example through FibreChannel.RefreshFibreChannel.
            return VirtualSwitchManagementService.ConfigWwnGeneratorAsync(scope, this);
        }
    }
}
