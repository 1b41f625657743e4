// Stands in for LorreTro.Metro (Metro-styled Windows Forms controls): a label whose font follows
// its size and weight; with UseStyleColors it is written in its style's colour.
using System.Drawing;
using System.Windows.Forms;
using LorreTro.Metro.Components;

namespace LorreTro.Metro.Controls
{
    public enum MetroLabelMode
    {
        Default,
        Selectable
    }

    public class MetroLabel : Label
    {
        private MetroLabelSize fontSize = MetroLabelSize.Medium;
        private MetroLabelWeight fontWeight = MetroLabelWeight.Light;
        private MetroColorStyle style;
        private bool useStyleColors;

        public MetroLabel()
        {
            SetFont();
        }

        public bool CustomBackground { get; set; }

        public bool CustomForeColor { get; set; }

        public MetroLabelSize FontSize
        {
            get { return fontSize; }
            set { fontSize = value; SetFont(); }
        }

        public MetroLabelWeight FontWeight
        {
            get { return fontWeight; }
            set { fontWeight = value; SetFont(); }
        }

        public MetroLabelMode LabelMode { get; set; }

        public MetroColorStyle Style
        {
            get { return style; }
            set { style = value; SetColor(); }
        }

        public MetroThemeStyle Theme { get; set; }

        public MetroStyleManager StyleManager { get; set; }

        public bool UseStyleColors
        {
            get { return useStyleColors; }
            set { useStyleColors = value; SetColor(); }
        }

        private void SetFont()
        {
            float size = fontSize == MetroLabelSize.Small ? 12f : fontSize == MetroLabelSize.Medium ? 14f : 18f;
            var fs = fontWeight == MetroLabelWeight.Bold ? FontStyle.Bold : FontStyle.Regular;
            Font = MetroColors.Font(size, fs);
        }

        private void SetColor()
        {
            if (useStyleColors) ForeColor = MetroColors.Of(style);
        }
    }
}
