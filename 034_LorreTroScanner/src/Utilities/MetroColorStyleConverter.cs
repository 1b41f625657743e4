using LorreTro.Metro;

namespace LorreTro.Scanner.Utilities
{
    class MetroColorStyleConverter
    {
        /// <summary>
        /// Maps only Green, Orange and Red to hex colors; every other style returns the literal
        /// text "No Color", not a color.
        /// </summary>
        public static string ToHexColor(MetroColorStyle style)
        {
            switch (style)
            {
                case MetroColorStyle.Green:
                    return "#8ebc00";
                case MetroColorStyle.Orange:
                    return "#ffc425";
                case MetroColorStyle.Red:
                    return "#d11141";
                default:
                    return "No Color";
            }
        }
    }
}
