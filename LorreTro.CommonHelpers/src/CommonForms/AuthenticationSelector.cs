using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LorreTro.CommonHelpers.CommonForms
{
    public class AuthenticationSelector : UserControl
    {

        public const string IncorrectDataMessageText = "Please enter correct user name.";

        #region Designer

        private IContainer components;

        private RadioButton radioButton1;
        private RadioButton radioButton2;
        private Label label1;
        private TextBox userNameTextBox;
        private Label label4;
        private Label label3;
        private TextBox pswdTextBox;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.userNameTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.pswdTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point(87, 3);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(133, 17);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Use default credentials";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(87, 26);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(135, 17);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.Text = "Use custom credentails";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Authentication:";
            // 
            // userNameTextBox
            // 
            this.userNameTextBox.Enabled = false;
            this.userNameTextBox.Location = new System.Drawing.Point(185, 49);
            this.userNameTextBox.Name = "userNameTextBox";
            this.userNameTextBox.Size = new System.Drawing.Size(178, 20);
            this.userNameTextBox.TabIndex = 4;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Enabled = false;
            this.label4.Location = new System.Drawing.Point(106, 78);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(56, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Password:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Enabled = false;
            this.label3.Location = new System.Drawing.Point(106, 52);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(73, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Domain\\User:";
            // 
            // pswdTextBox
            // 
            this.pswdTextBox.Enabled = false;
            this.pswdTextBox.Location = new System.Drawing.Point(185, 75);
            this.pswdTextBox.Name = "pswdTextBox";
            this.pswdTextBox.Size = new System.Drawing.Size(178, 20);
            this.pswdTextBox.TabIndex = 8;
            this.pswdTextBox.UseSystemPasswordChar = true;
            // 
            // AuthenticationSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pswdTextBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.userNameTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Name = "AuthenticationSelector";
            this.Size = new System.Drawing.Size(366, 102);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Designer

        public AuthenticationSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The designer starts radioButton1 checked and all four custom controls disabled, so the
        /// UI agrees with this handler before the first change. Toggling either button raises the
        /// event on both, and each run gives the same result.
        /// </summary>
        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            this.userNameTextBox.Enabled = this.radioButton2.Checked;
            this.pswdTextBox.Enabled = this.radioButton2.Checked;
            this.label3.Enabled = this.radioButton2.Checked;
            this.label4.Enabled = this.radioButton2.Checked;
        }

        public string Password
        {
            get
            {
                if (this.radioButton2.Checked)
                {
                    return this.pswdTextBox.Text;
                }
                else
                {
                    return String.Empty;
                }
            }
            // The setter does not change the mode, so a password set while default mode is
            // selected reads back as empty until the custom option is chosen.
            set
            {
                pswdTextBox.Text = value;
            }
        }

        public string UserName
        {
            get
            {
                if (this.radioButton2.Checked)
                {
                    return this.userNameTextBox.Text;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                this.userNameTextBox.Text = value;
                // A null or empty value only clears the text box and leaves the current mode as it
                // is.
                if (!string.IsNullOrEmpty(value))
                {
                    this.radioButton2.Checked = true;
                    this.radioButton1.Checked = false;
                }
            }
        }

        public bool IsValid
        {
            get
            {
                bool result = true;
                // Only the user name is checked; an empty password still counts as valid, and
                // default mode is always valid.
                if (radioButton2.Checked && string.IsNullOrEmpty(userNameTextBox.Text))
                {
                    result = false;
                }
                return result;
            }
        }
    }
}
