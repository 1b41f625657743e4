using System.Drawing;
using System.Windows.Forms;

namespace LorreTro.UI
{
    /// <summary>
    /// A TabControl whose tab headers are hidden at run time: its pages are the views or steps of
    /// a screen, switched from code with SelectTab. The designer still shows the headers.
    /// </summary>
    public class WizardPages : TabControl
    {
        public WizardPages()
        {
            // Flat headers of no width and one pixel high leave nothing to see or click.
            Appearance = TabAppearance.FlatButtons;
            ItemSize = new Size(0, 1);
            SizeMode = TabSizeMode.Fixed;
        }
    }
}
