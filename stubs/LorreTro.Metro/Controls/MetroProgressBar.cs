// Stands in for LorreTro.Metro (Metro-styled Windows Forms controls): a plain progress bar.
using System.Drawing;
using System.Windows.Forms;
using LorreTro.Metro.Components;

namespace LorreTro.Metro.Controls
{
    public class MetroProgressBar : ProgressBar
    {
        public MetroProgressBarSize FontSize { get; set; }

        public MetroProgressBarWeight FontWeight { get; set; }

        public bool HideProgressText { get; set; }

        /// <summary>The bar's own style (blocks, continuous, marquee).</summary>
        public ProgressBarStyle ProgressBarStyle
        {
            get { return base.Style; }
            set { base.Style = value; }
        }

        public new MetroColorStyle Style { get; set; }

        public ContentAlignment TextAlign { get; set; }

        public MetroThemeStyle Theme { get; set; }

        public MetroStyleManager StyleManager { get; set; }
    }
}
