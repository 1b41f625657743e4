/*
 * A control that draws neither background nor foreground, so whatever lies behind it shows
 * through. It still takes clicks and implements IButtonControl, so a form can use it as its accept
 * or cancel button.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace LorreTro.CommonHelpers
{
    /// <summary>
    /// A Transparent class that inherits from Control and implements IButtonControl
    /// </summary>
    public sealed class InvisibleButton : Control, IButtonControl
    {
        #region Globals

        private DialogResult _myDialogResult;

        #endregion

        #region Constructor

        /// <summary>
        /// Component Constructor
        /// This Constructur sets styles to allow the control to be Transparent
        /// Sets the control's Default BackColor to Transparent
        /// </summary>
        public InvisibleButton()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            // With Opaque set, the framework skips its own background fill. Together with the
            // empty paint overrides, nothing is drawn at all.
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            BackColor = Color.Transparent;
        }

        #endregion

        #region Overrides

        protected override void OnPaint(PaintEventArgs pevent)
        {
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            //Transparent so do nothing...
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // The bit is ORed in, so the extended styles the base class sets are kept. It
                // applies only when the window handle is created.
                cp.ExStyle = cp.ExStyle | 0x20;
                return cp;
            }
        }

        #endregion

        #region IButtonControl Members

        public void NotifyDefault(bool value)
        {
            // The form calls this when the control becomes or stops being its default button, and
            // the flag is stored in IsDefault.
            IsDefault = value;
        }

        public void PerformClick()
        {
            // Click is raised only when the control can be selected, so a hidden or disabled
            // instance ignores PerformClick.
            if (CanSelect)
            {
                OnClick(EventArgs.Empty);
            }
        }

        public DialogResult DialogResult
        {
            get
            {
                return _myDialogResult;
            }
            set
            {
                // Values outside the enum are ignored silently. For example, (DialogResult)99
                // leaves the previous value in place, which starts as None.
                if (Enum.IsDefined(typeof(DialogResult), value))
                {
                    _myDialogResult = value;
                }
            }
        }

        public bool IsDefault
        {
            get;
            private set;
        }

        #endregion

        #region Components Stuff

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
