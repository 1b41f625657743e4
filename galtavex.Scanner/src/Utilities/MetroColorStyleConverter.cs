using LorreTro.Metro;

namespace LorreTro.Scanner.Utilities
{
    class MetroColorStyleConverter
    {
        /// <summary>
        /// Maps the tile styles healthy (Green), warning (Yellow, Orange) and error (Magenta, Red)
        /// to hex colors; every other style, such as Dark for a section not analyzed, returns the
        /// literal text "No Color", not a color.
        /// </summary>
        public static string ToHexColor(MetroColorStyle style)
        {
            switch (style)
            {
                case MetroColorStyle.Green:
                    return "#8ebc00";
                case MetroColorStyle.Yellow:
                case MetroColorStyle.Orange:
                    return "#ffc425";
                case MetroColorStyle.Magenta:
                case MetroColorStyle.Red:
                    return "#d11141";
                default:
                    return "No Color";
            }
        }
    }
}
