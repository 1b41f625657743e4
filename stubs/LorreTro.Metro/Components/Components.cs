// Stands in for LorreTro.Metro (Metro-styled Windows Forms controls): the style manager and the
// tool tip.
using System.ComponentModel;
using System.Windows.Forms;

namespace LorreTro.Metro.Components
{
    /// <summary>Shares one style and theme among controls; the Scanner sets none.</summary>
    public class MetroStyleManager : Component
    {
        public MetroColorStyle Style { get; set; }

        public MetroThemeStyle Theme { get; set; }
    }

    public class MetroToolTip : ToolTip
    {
        public MetroColorStyle Style { get; set; }

        public MetroThemeStyle Theme { get; set; }

        public MetroStyleManager StyleManager { get; set; }
    }
}
