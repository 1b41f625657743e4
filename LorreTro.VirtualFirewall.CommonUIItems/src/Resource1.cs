using System.Drawing;

namespace LorreTro.VirtualFirewall.CommonUIItems
{
    /// <summary>
    /// Images of this assembly; the tree holds none of them, so each is a blank (transparent)
    /// placeholder of the size it is shown at. Every read gives a new image.
    /// </summary>
    internal static class Resource1
    {
        /// <summary>
        /// Product logo in the wizard header (48 x 48).
        /// </summary>
        internal static Bitmap LorreTroSecurityLogo
        {
            get { return new Bitmap(48, 48); }
        }
    }
}
