using System.Drawing;

namespace LorreTro.UI.Properties
{
    /// <summary>
    /// The images the slider tabs name. The tree holds no image files for them, so each is a blank
    /// (transparent) placeholder of the size it is shown at; like a resource lookup, every read
    /// gives a new Bitmap.
    /// </summary>
    internal static class Resources
    {
        /// <summary>Arrow of a collapsed tab (ArrowPanel, 14 x 14).</summary>
        internal static Bitmap arrow_down
        {
            get { return new Bitmap(14, 14); }
        }

        /// <summary>Arrow of an expanded tab (ArrowPanel, 14 x 14).</summary>
        internal static Bitmap arrow_up
        {
            get { return new Bitmap(14, 14); }
        }

        /// <summary>Tab header background, stretched over the header (200 x 27).</summary>
        internal static Bitmap HeaderBackground
        {
            get { return new Bitmap(200, 27); }
        }
    }
}
