// Stands in for LorreTro.Metro (Metro-styled Windows Forms controls): the Metro window, a plain
// Windows Forms window.
using System.Windows.Forms;
using LorreTro.Metro.Components;

namespace LorreTro.Metro.Forms
{
    public class MetroForm : Form
    {
        private bool resizable = true;

        public MetroForm()
        {
            BackColor = System.Drawing.Color.White;
        }

        /// <summary>A window that is not resizable keeps a fixed border.</summary>
        public bool Resizable
        {
            get { return resizable; }
            set
            {
                resizable = value;
                FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
            }
        }

        public MetroColorStyle Style { get; set; }

        public MetroThemeStyle Theme { get; set; }

        public MetroStyleManager StyleManager { get; set; }
    }
}
