namespace LorreTro.Virtualization
{
    /// <summary>
    /// A Fibre Channel port of the host (Msvm_ExternalFcPort): its WWN, the virtual FC switch it
    /// is the host resource of, and the virtual SAN it belongs to.
    /// </summary>
    public class FcPortInfo
    {
        public FcPortInfo(WorldWideName wwn, string hostResource, bool isHyperVCapable)
        {
            Wwn = wwn;
            HostResource = hostResource;
            IsHyperVCapable = isHyperVCapable;
        }

        public WorldWideName Wwn { get; }

        public string HostResource { get; }

        public bool IsHyperVCapable { get; }

        public SanInfo San { get; private set; }

        /// <summary>
        /// Puts the port into <paramref name="san"/>; <paramref name="isInitial"/> when the SAN
        /// already holds it (read from the host), else it is added to the SAN's host resources.
        /// </summary>
        public void AssignSan(SanInfo san, bool isInitial)
        {
            San = san;
            if (!isInitial && san != null && System.Array.IndexOf(san.HostResources, HostResource) < 0)
                san.SetHosts(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(san.HostResources, new[] { HostResource })));
        }
    }
}
