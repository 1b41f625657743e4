// Stands in for LorreTro.Metro (Metro-styled Windows Forms controls): a flat button; a highlighted
// one is framed in its style's colour.
using System.Windows.Forms;
using LorreTro.Metro.Components;

namespace LorreTro.Metro.Controls
{
    public class MetroButton : Button
    {
        private bool highlight;
        private MetroColorStyle style;

        public MetroButton()
        {
            FlatStyle = FlatStyle.Flat;
            UseVisualStyleBackColor = false;
            BackColor = System.Drawing.Color.FromArgb(238, 238, 238);
        }

        public bool Highlight
        {
            get { return highlight; }
            set { highlight = value; Frame(); }
        }

        public MetroColorStyle Style
        {
            get { return style; }
            set { style = value; Frame(); }
        }

        public MetroThemeStyle Theme { get; set; }

        public MetroStyleManager StyleManager { get; set; }

        private void Frame()
        {
            FlatAppearance.BorderSize = highlight ? 2 : 1;
            FlatAppearance.BorderColor = highlight ? MetroColors.Of(style) : System.Drawing.Color.Silver;
        }
    }
}
