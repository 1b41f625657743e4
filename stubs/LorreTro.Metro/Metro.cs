// Stands in for LorreTro.Metro (Metro-styled Windows Forms controls): the style enums and the
// colours a style paints with.
using System.Drawing;

namespace LorreTro.Metro
{
    public enum MetroColorStyle
    {
        Default,
        Dark,
        Green,
        Lime,
        Magenta,
        Orange,
        Red,
        Yellow
    }

    public enum MetroThemeStyle
    {
        Default,
        Light,
        Dark
    }

    public enum MetroLabelSize
    {
        Small,
        Medium,
        Tall
    }

    public enum MetroLabelWeight
    {
        Light,
        Regular,
        Bold
    }

    public enum MetroTabControlSize
    {
        Small,
        Medium,
        Tall
    }

    public enum MetroTabControlWeight
    {
        Light,
        Regular,
        Bold
    }

    public enum MetroProgressBarSize
    {
        Small,
        Medium,
        Tall
    }

    public enum MetroProgressBarWeight
    {
        Light,
        Regular,
        Bold
    }

    public static class MetroColors
    {
        public static Color Black => Color.FromArgb(0, 0, 0);

        public static Color LorreTroOrange => Color.FromArgb(243, 119, 53);

        /// <summary>The colour a control of this style is painted with.</summary>
        public static Color Of(MetroColorStyle style)
        {
            switch (style)
            {
                case MetroColorStyle.Dark: return Color.FromArgb(85, 85, 85);
                case MetroColorStyle.Green: return Color.FromArgb(0, 177, 89);
                case MetroColorStyle.Lime: return Color.FromArgb(142, 188, 0);
                case MetroColorStyle.Magenta: return Color.FromArgb(255, 0, 148);
                case MetroColorStyle.Orange: return LorreTroOrange;
                case MetroColorStyle.Red: return Color.FromArgb(209, 17, 65);
                case MetroColorStyle.Yellow: return Color.FromArgb(255, 196, 37);
                default: return Color.FromArgb(0, 174, 219);
            }
        }

        /// <summary>A font of this many pixels.</summary>
        internal static Font Font(float size, FontStyle style) => new Font(SystemFonts.DefaultFont.FontFamily, size, style, GraphicsUnit.Pixel);
    }
}
