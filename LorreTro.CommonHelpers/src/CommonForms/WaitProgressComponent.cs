using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorreTro.CommonHelpers.CommonForms
{
    /// <summary>
    /// Panel shown over a form while a long operation runs: the operation's name, a running
    /// progress bar and, when ActiveButtons is Stop, a Stop button that raises StopButtopPressed.
    /// </summary>
    public class WaitProgressComponent : UserControl
    {
        private Label labelOperation;
        private ProgressBar progressBar;
        private Button buttonStop;
        private WaitProgressComponentButtons activeButtons;

        public event EventHandler StopButtopPressed;

        public WaitProgressComponent()
        {
            this.labelOperation = new Label();
            this.progressBar = new ProgressBar();
            this.buttonStop = new Button();
            this.SuspendLayout();

            this.labelOperation.Location = new Point(10, 8);
            this.labelOperation.Size = new Size(328, 18);
            this.labelOperation.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            this.progressBar.Location = new Point(10, 32);
            this.progressBar.Size = new Size(247, 23);
            this.progressBar.Style = ProgressBarStyle.Marquee;
            this.progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            this.buttonStop.Location = new Point(263, 32);
            this.buttonStop.Size = new Size(75, 23);
            this.buttonStop.Text = "Stop";
            this.buttonStop.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonStop.UseVisualStyleBackColor = true;
            this.buttonStop.Click += new EventHandler(this.buttonStop_Click);

            this.Controls.Add(this.labelOperation);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.buttonStop);
            this.Size = new Size(350, 73);
            this.ResumeLayout(false);

            this.ActiveButtons = WaitProgressComponentButtons.None;
        }

        public string CurrentOperationName
        {
            get { return labelOperation.Text; }
            set { labelOperation.Text = value; }
        }

        public WaitProgressComponentButtons ActiveButtons
        {
            get { return activeButtons; }
            set
            {
                activeButtons = value;
                buttonStop.Visible = value == WaitProgressComponentButtons.Stop;
            }
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            if (StopButtopPressed != null)
            {
                StopButtopPressed(this, e);
            }
        }
    }
}
