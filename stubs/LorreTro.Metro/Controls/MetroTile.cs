// Stands in for LorreTro.Metro (Metro-styled Windows Forms controls): a tile, a button filled with
// its style's colour, its image in the middle, its text at the bottom and its count (when
// PaintTileCount and above 0) at the top right.
using System.Drawing;
using System.Windows.Forms;
using LorreTro.Metro.Components;

namespace LorreTro.Metro.Controls
{
    public class MetroTile : Button
    {
        private MetroColorStyle style;
        private int tileCount;
        private Image customImage;

        public Control ActiveControl { get; set; }

        public bool CustomBackground { get; set; }

        public bool CustomForeColor { get; set; }

        public Image CustomImage
        {
            get { return customImage; }
            set { customImage = value; Invalidate(); }
        }

        public bool EnableImageCache { get; set; }

        public bool PaintTileCount { get; set; }

        public MetroColorStyle Style
        {
            get { return style; }
            set { style = value; Invalidate(); }
        }

        public int TileCount
        {
            get { return tileCount; }
            set { tileCount = value; Invalidate(); }
        }

        public MetroThemeStyle Theme { get; set; }

        public MetroStyleManager StyleManager { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            using (var back = new SolidBrush(MetroColors.Of(style)))
                g.FillRectangle(back, ClientRectangle);
            if (customImage != null)
                g.DrawImage(customImage, (Width - customImage.Width) / 2, (Height - customImage.Height) / 2, customImage.Width, customImage.Height);
            using (var font = MetroColors.Font(12f, FontStyle.Regular))
                TextRenderer.DrawText(g, Text, font, new Rectangle(4, Height - 22, Width - 8, 20), Color.White, TextFormatFlags.Left | TextFormatFlags.Bottom);
            if (PaintTileCount && tileCount > 0)
                using (var font = MetroColors.Font(28f, FontStyle.Regular))
                    TextRenderer.DrawText(g, tileCount.ToString(), font, new Rectangle(4, 4, Width - 8, 36), Color.White, TextFormatFlags.Right | TextFormatFlags.Top);
        }
    }
}
