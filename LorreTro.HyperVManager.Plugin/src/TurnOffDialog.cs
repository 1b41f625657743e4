/*
 * Asks for confirmation before turning off virtual machines: Turn Off returns OK and Don't Turn
 * Off returns Cancel. The caption and the warning icon are set in the constructor. On close, the
 * dialog stores the do-not-ask checkbox in roaming settings.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using LorreTro.Helpers.Storage;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class TurnOffDialog : Form
    {
        public TurnOffDialog(string caption)
        {
            InitializeComponent();
            Text = caption;
            pictureBoxIcon.Image = SystemIcons.Warning.ToBitmap();
        }

        /// <summary>
        /// /// Disable the readonly warning when setting the Text property.
        /// http://www.codeproject.com/Articles/3584/That-disturbing-readonly-form-Text-property-warnin
        /// 
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public sealed override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        /// <summary>
        /// Runs on every close, whichever button or path closed the dialog, so the checkbox state
        /// is saved under Confirmation.TurnOffDontAsk even when the user cancels.
        /// </summary>
        private void TurnOffDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            var settings = ApplicationData.Current.RoamingSettings;
            settings.Values["Confirmation.TurnOffDontAsk"] = checkBoxDontAsk.Checked;
            settings.Save();
        }
    }
}
