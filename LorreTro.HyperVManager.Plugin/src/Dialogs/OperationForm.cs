using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.Manager.Tools;
using log4net;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// The common form of the dialogs that run one operation on a host: their fields above, and an
    /// OK button that runs the operation (under a wait cursor, the form disabled). The form closes
    /// with OK when the operation ends; a failure is shown and the form stays open.
    /// </summary>
    public class OperationForm : Form
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected Button buttonOk;
        protected Button buttonCancel;

        public OperationForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The operation OK runs; the base runs none.
        /// </summary>
        protected virtual Task RunAsync()
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// A message when the fields are not complete, null when OK may run.
        /// </summary>
        protected virtual string Validate()
        {
            return null;
        }

        /// <summary>
        /// Puts the fields above the buttons, the form as wide as given.
        /// </summary>
        protected void SetContent(int width, int height, params Control[] controls)
        {
            Controls.AddRange(controls);
            ClientSize = new System.Drawing.Size(width, height + 45);
            buttonOk.Location = new System.Drawing.Point(width - 168, height + 10);
            buttonCancel.Location = new System.Drawing.Point(width - 87, height + 10);
        }

        private async void buttonOk_Click(object sender, EventArgs e)
        {
            var invalid = Validate();
            if (invalid != null)
            {
                MessageBox.Show(this, invalid, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Enabled = false;
            try
            {
                using (new UI.WaitCursor())
                    await RunAsync();
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Log.Error(Text, ex);
                MessageBox.Show(this, string.Format("{0} failed. {1}", Text, ex.GetDetailedErrorMessage()), ProductInfo.GetProductTitle(),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Enabled = true;
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.buttonOk = new Button { Size = new System.Drawing.Size(75, 23), Name = "buttonOk", Text = "OK", TabIndex = 100 };
            this.buttonCancel = new Button { Size = new System.Drawing.Size(75, 23), Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, TabIndex = 101 };
            this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.Controls.AddRange(new Control[] { this.buttonOk, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OperationForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
        }

        #endregion
    }
}
