using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorreTro.UI
{
    /// <summary>
    /// A tab control whose tab headers are hidden at run time: the pages are the steps (or views)
    /// a form switches between with SelectTab, and only the selected page shows. In the designer
    /// the headers stay visible so each page can be edited.
    /// </summary>
    public class WizardPages : TabControl
    {
        protected override void OnCreateControl()
        {
            if (!DesignMode)
            {
                Appearance = TabAppearance.FlatButtons;
                ItemSize = new Size(0, 1);
                SizeMode = TabSizeMode.Fixed;
            }
            base.OnCreateControl();
        }
    }
}
