using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorreTro.VirtualFirewall.CommonUIItems.Wizard
{
    /// <summary>
    ///     Window of a wizard dialog: a header with the wizard and page texts and image, the current
    ///     page, and Back, Next (Finish on a final page) and Cancel. It follows the dialog's events
    ///     and steps through WizardDialog.RunBack, RunNext and WorkCancel.
    /// </summary>
    public class MainWindow : Form
    {
        private readonly WizardDialog wd;

        private Panel headerPanel;
        private Label headerLabel;
        private Label actionNameLabel;
        private Label actionDescriptionLabel;
        private PictureBox headerPictureBox;
        private Panel pagePanel;
        private Label separatorLabel;
        private Button backButton;
        private Button nextButton;
        private Button cancelButton;

        public MainWindow(WizardDialog wd)
        {
            this.wd = wd;
            InitializeComponent();

            headerLabel.Text = wd.WizardHeaderMsg;
            Text = wd.WindowTitle;
            actionNameLabel.Text = wd.ActionName;
            actionDescriptionLabel.Text = wd.ActionDescription;
            headerPictureBox.Image = wd.HeaderImage;
            TopMost = wd.AlwaysOnTop;
            ShowPage();

            wd.WindowTitleChange += WindowTitleChanged;
            wd.ActionNameChange += ActionNameChanged;
            wd.ActionDescriptionChange += ActionDescriptionChanged;
            wd.HeaderImageChange += HeaderImageChanged;
            wd.AlwaysOnTopChange += AlwaysOnTopChanged;
            wd.ActualPageChange += ActualPageChanged;
            wd.CloseEvent += WizardClosed;
            wd.BackButtonTextChange += ButtonTextChanged;
            wd.NextButtonTextChange += ButtonTextChanged;
            wd.FinishButtonTextChange += ButtonTextChanged;
            wd.CancelButtonTextChange += ButtonTextChanged;
        }

        /// <summary>
        ///     Puts the dialog's current page in the page area and sets the buttons it asks for
        /// </summary>
        private void ShowPage()
        {
            pagePanel.Controls.Clear();
            if (wd.ActualPage != null)
            {
                wd.ActualPage.Dock = DockStyle.Fill;
                pagePanel.Controls.Add(wd.ActualPage);
            }
            SetButtons();
        }

        private void SetButtons()
        {
            backButton.Text = wd.BackButtonText;
            cancelButton.Text = wd.CancelButtonText;
            nextButton.Text = wd.ActualPage != null && wd.ActualPage.IsFinal ? wd.FinishButtonText : wd.NextButtonText;

            WindowButtons buttons = wd.ActualPage != null ? wd.ActualPage.DialogButtons : WindowButtons.None;
            backButton.Enabled = buttons == WindowButtons.Back || buttons == WindowButtons.BackCancel || buttons == WindowButtons.BackNextCancel;
            nextButton.Enabled = buttons == WindowButtons.Next || buttons == WindowButtons.NextCancel || buttons == WindowButtons.BackNextCancel;
            cancelButton.Enabled = buttons == WindowButtons.Cancel || buttons == WindowButtons.BackCancel ||
                                   buttons == WindowButtons.NextCancel || buttons == WindowButtons.BackNextCancel;
        }

        #region Dialog events

        private void WindowTitleChanged(object sender, EventArgs e)
        {
            Text = wd.WindowTitle;
        }

        private void ActionNameChanged(object sender, EventArgs e)
        {
            actionNameLabel.Text = wd.ActionName;
        }

        private void ActionDescriptionChanged(object sender, EventArgs e)
        {
            actionDescriptionLabel.Text = wd.ActionDescription;
        }

        private void HeaderImageChanged(object sender, EventArgs e)
        {
            headerPictureBox.Image = wd.HeaderImage;
        }

        private void AlwaysOnTopChanged(object sender, EventArgs e)
        {
            TopMost = wd.AlwaysOnTop;
        }

        private void ActualPageChanged(object sender, EventArgs e)
        {
            ShowPage();
        }

        private void ButtonTextChanged(object sender, EventArgs e)
        {
            SetButtons();
        }

        /// <summary>
        ///     Raised by RunNext when a valid final page is done
        /// </summary>
        private void WizardClosed(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        #endregion

        #region Buttons

        private void backButton_Click(object sender, EventArgs e)
        {
            wd.RunBack();
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            wd.RunNext();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, wd.CancelWizardMsg, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes
                && wd.WorkCancel())
            {
                DialogResult = DialogResult.Cancel;
            }
        }

        #endregion

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            wd.WindowTitleChange -= WindowTitleChanged;
            wd.ActionNameChange -= ActionNameChanged;
            wd.ActionDescriptionChange -= ActionDescriptionChanged;
            wd.HeaderImageChange -= HeaderImageChanged;
            wd.AlwaysOnTopChange -= AlwaysOnTopChanged;
            wd.ActualPageChange -= ActualPageChanged;
            wd.CloseEvent -= WizardClosed;
            wd.BackButtonTextChange -= ButtonTextChanged;
            wd.NextButtonTextChange -= ButtonTextChanged;
            wd.FinishButtonTextChange -= ButtonTextChanged;
            wd.CancelButtonTextChange -= ButtonTextChanged;
            // The page belongs to the dialog and may be shown again, so it is not disposed with
            // the window.
            pagePanel.Controls.Clear();
            base.OnFormClosed(e);
        }

        private void InitializeComponent()
        {
            headerPanel = new Panel();
            headerLabel = new Label();
            actionNameLabel = new Label();
            actionDescriptionLabel = new Label();
            headerPictureBox = new PictureBox();
            pagePanel = new Panel();
            separatorLabel = new Label();
            backButton = new Button();
            nextButton = new Button();
            cancelButton = new Button();
            headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(headerPictureBox)).BeginInit();
            SuspendLayout();
            // 
            // headerPanel
            // 
            headerPanel.BackColor = Color.White;
            headerPanel.Controls.Add(headerPictureBox);
            headerPanel.Controls.Add(actionDescriptionLabel);
            headerPanel.Controls.Add(actionNameLabel);
            headerPanel.Controls.Add(headerLabel);
            headerPanel.Dock = DockStyle.Top;
            headerPanel.Name = "headerPanel";
            headerPanel.Size = new Size(504, 72);
            // 
            // headerLabel
            // 
            headerLabel.Font = new Font(Font, FontStyle.Bold);
            headerLabel.Location = new Point(12, 8);
            headerLabel.Name = "headerLabel";
            headerLabel.Size = new Size(420, 16);
            // 
            // actionNameLabel
            // 
            actionNameLabel.Location = new Point(24, 28);
            actionNameLabel.Name = "actionNameLabel";
            actionNameLabel.Size = new Size(408, 16);
            // 
            // actionDescriptionLabel
            // 
            actionDescriptionLabel.Location = new Point(24, 46);
            actionDescriptionLabel.Name = "actionDescriptionLabel";
            actionDescriptionLabel.Size = new Size(408, 22);
            // 
            // headerPictureBox
            // 
            headerPictureBox.Location = new Point(444, 12);
            headerPictureBox.Name = "headerPictureBox";
            headerPictureBox.Size = new Size(48, 48);
            headerPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            // 
            // pagePanel
            // 
            pagePanel.Location = new Point(12, 80);
            pagePanel.Name = "pagePanel";
            pagePanel.Size = new Size(480, 311);
            // 
            // separatorLabel
            // 
            separatorLabel.BorderStyle = BorderStyle.Fixed3D;
            separatorLabel.Location = new Point(0, 399);
            separatorLabel.Name = "separatorLabel";
            separatorLabel.Size = new Size(504, 2);
            // 
            // backButton
            // 
            backButton.Location = new Point(255, 409);
            backButton.Name = "backButton";
            backButton.Size = new Size(75, 23);
            backButton.TabIndex = 1;
            backButton.UseVisualStyleBackColor = true;
            backButton.Click += new EventHandler(backButton_Click);
            // 
            // nextButton
            // 
            nextButton.Location = new Point(336, 409);
            nextButton.Name = "nextButton";
            nextButton.Size = new Size(75, 23);
            nextButton.TabIndex = 2;
            nextButton.UseVisualStyleBackColor = true;
            nextButton.Click += new EventHandler(nextButton_Click);
            // 
            // cancelButton
            // 
            cancelButton.Location = new Point(417, 409);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 3;
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new EventHandler(cancelButton_Click);
            // 
            // MainWindow
            // 
            AcceptButton = nextButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(504, 444);
            Controls.Add(cancelButton);
            Controls.Add(nextButton);
            Controls.Add(backButton);
            Controls.Add(separatorLabel);
            Controls.Add(pagePanel);
            Controls.Add(headerPanel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MainWindow";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            headerPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(headerPictureBox)).EndInit();
            ResumeLayout(false);
        }
    }
}
