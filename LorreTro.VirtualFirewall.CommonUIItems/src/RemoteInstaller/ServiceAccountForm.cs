/*
 * Collects the account name and password for the service being installed, checks them, and closes
 * with OK only when the account is accepted. The constructor pre-fills the name from the current
 * environment. The Ok handler checks that the name is non-empty, then that both password boxes
 * match, then calls ValidateAccount. ValidateAccount splits the name into domain and account parts
 * and passes them to UserRights.ValidateAccount. That call also writes IsDomainAdmin and ErrMsg,
 * and ErrMsg is the text shown when validation fails. Cancel closes the dialog through its
 * button's DialogResult, with no checks.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using LorreTro.VirtualFirewall.CommonDataTypes;

namespace LorreTro.VirtualFirewall.CommonUIItems.RemoteInstaller
{
    /// <summary>
    /// Represents UI form to set account of HostService that will be installed
    /// </summary>
    public class ServiceAccountForm : Form
    {
        /// <summary>
        /// Written through the out parameter of UserRights.ValidateAccount on each Ok attempt that
        /// reaches that step; nothing else in the form assigns it.
        /// </summary>
        private bool IsDomainAdmin;

        #region UI Controls
        private IContainer components;
        private GroupBox groupBoxServiceAccount;
        private TextBox textBoxConfirmPassword;
        private Label labelConfirmPassword;
        private TextBox textBoxPassword;
        private Label labelPassword;
        private TextBox textBoxUserName;
        private Label labelUserName;
        private Button buttonOk;
        private Button buttonCancel;
        private Label labelAccountInformation;
        #endregion

        /// <summary>
        /// Holds the failure text from the last validation call, shown unchanged in the error box
        /// when ValidateAccount returns false.
        /// </summary>
        private string ErrMsg = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public ServiceAccountForm()
        {
            InitializeComponent();
            // With domain "CORP" and user "alice" the box starts as "CORP\alice"; if the domain
            // name is null or empty, the box holds only the machine name, with no user part.
            textBoxUserName.Text = string.IsNullOrEmpty(Environment.UserDomainName) ? Environment.MachineName : Environment.UserDomainName + "\\" + Environment.UserName;
        }


        /// <summary>
        /// Represents user name account on UI
        /// </summary>
        public string UserName
        {
            get
            {
                // The getters never return null, so the checks in the Ok handler can treat an
                // untouched box as an empty string.
                return textBoxUserName.Text ?? string.Empty;
            }
            set
            {
                textBoxUserName.Text = value;
            }
        }


        /// <summary>
        /// Represents user password account on UI
        /// </summary>
        public string Password
        {
            get
            {
                return textBoxPassword.Text ?? string.Empty;
            }
            set
            {
                // Writes both boxes so that a password set from code passes the confirmation check
                // without retyping.
                textBoxPassword.Text = textBoxConfirmPassword.Text = value;
            }
        }


        /// <summary>
        /// Represents password confirmation account on UI
        /// </summary>
        private string ConfirmPassword
        {
            get
            {
                return textBoxConfirmPassword.Text ?? string.Empty;
            }
        }



        //Handle Ok button click
        private void buttonOk_Click(object sender, EventArgs e)
        {
            // The checks run in order: non-empty name, then matching confirmation, then
            // ValidateAccount. Each failure shows a message and leaves the dialog open.
            if (string.IsNullOrEmpty(UserName))
            {
                MessageBox.Show("Please enter a valid account for service.", AssemblyProperties.AssemblyProduct,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // This is an ordinal, case-sensitive comparison. An empty password with an empty
            // confirmation passes.
            if (Password != ConfirmPassword)
            {
                MessageBox.Show(@"Invalid password confirmation.", AssemblyProperties.AssemblyProduct,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (!ValidateAccount())
            {
                // ErrMsg was filled by the ValidateAccount call just made, so the message matches
                // this attempt.
                MessageBox.Show(ErrMsg, AssemblyProperties.AssemblyProduct,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Setting DialogResult on a modal form closes it and makes ShowDialog return OK; the
            // earlier returns leave it unset, so the form stays open for another try.
            DialogResult = DialogResult.OK;
        }


        /// <summary>
        /// Validate if account is correct
        /// </summary>
        /// <returns>True if the account is accepted</returns>
        private bool ValidateAccount()
        {
            string domainName = null;
            string accountName = UserName;
            // Only the first backslash splits the name: "CORP\svc" gives domain "CORP" and account
            // "svc", and "a\b\c" gives "a" and "b\c". With no backslash the domain stays null and
            // the whole text is the account. A leading backslash gives an empty domain.
            int ix = UserName.IndexOf('\\');
            if (ix != -1)
            {
                domainName = UserName.Substring(0, ix);
                accountName = UserName.Substring(ix + 1);
            }
            return LorreTro.CommonHelpers.Installer.UserRights.ValidateAccount(accountName, domainName, Password, out IsDomainAdmin, out ErrMsg);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            groupBoxServiceAccount = new GroupBox();
            labelAccountInformation = new Label();
            textBoxConfirmPassword = new TextBox();
            labelConfirmPassword = new Label();
            textBoxPassword = new TextBox();
            labelPassword = new Label();
            textBoxUserName = new TextBox();
            labelUserName = new Label();
            buttonOk = new Button();
            buttonCancel = new Button();
            groupBoxServiceAccount.SuspendLayout();
            SuspendLayout();
            // 
            // groupBoxServiceAccount
            // 
            groupBoxServiceAccount.Controls.Add(labelAccountInformation);
            groupBoxServiceAccount.Controls.Add(textBoxConfirmPassword);
            groupBoxServiceAccount.Controls.Add(labelConfirmPassword);
            groupBoxServiceAccount.Controls.Add(textBoxPassword);
            groupBoxServiceAccount.Controls.Add(labelPassword);
            groupBoxServiceAccount.Controls.Add(textBoxUserName);
            groupBoxServiceAccount.Controls.Add(labelUserName);
            groupBoxServiceAccount.Location = new System.Drawing.Point(12, 12);
            groupBoxServiceAccount.Name = "groupBoxServiceAccount";
            groupBoxServiceAccount.Size = new System.Drawing.Size(343, 152);
            groupBoxServiceAccount.TabIndex = 10;
            groupBoxServiceAccount.TabStop = false;
            groupBoxServiceAccount.Text = "Set Service account";
            // 
            // labelAccountInformation
            // 
            labelAccountInformation.ForeColor = System.Drawing.Color.Red;
            labelAccountInformation.Location = new System.Drawing.Point(18, 24);
            labelAccountInformation.Name = "labelAccountInformation";
            labelAccountInformation.Size = new System.Drawing.Size(305, 39);
            labelAccountInformation.TabIndex = 9;
            labelAccountInformation.Text = "Management Service needs to run under the account that enables WMI access to the Hyper-V hosts";
            // 
            // textBoxConfirmPassword
            // 
            textBoxConfirmPassword.Location = new System.Drawing.Point(126, 118);
            textBoxConfirmPassword.Name = "textBoxConfirmPassword";
            textBoxConfirmPassword.PasswordChar = '*';
            textBoxConfirmPassword.Size = new System.Drawing.Size(197, 20);
            textBoxConfirmPassword.TabIndex = 8;
            // 
            // labelConfirmPassword
            // 
            labelConfirmPassword.AutoSize = true;
            labelConfirmPassword.Location = new System.Drawing.Point(15, 121);
            labelConfirmPassword.Name = "labelConfirmPassword";
            labelConfirmPassword.Size = new System.Drawing.Size(94, 13);
            labelConfirmPassword.TabIndex = 7;
            labelConfirmPassword.Text = "Confirm Password:";
            // 
            // textBoxPassword
            // 
            textBoxPassword.Location = new System.Drawing.Point(126, 92);
            textBoxPassword.Name = "textBoxPassword";
            textBoxPassword.PasswordChar = '*';
            textBoxPassword.Size = new System.Drawing.Size(197, 20);
            textBoxPassword.TabIndex = 6;
            // 
            // labelPassword
            // 
            labelPassword.AutoSize = true;
            labelPassword.Location = new System.Drawing.Point(15, 95);
            labelPassword.Name = "labelPassword";
            labelPassword.Size = new System.Drawing.Size(56, 13);
            labelPassword.TabIndex = 5;
            labelPassword.Text = "Password:";
            // 
            // textBoxUserName
            // 
            textBoxUserName.Location = new System.Drawing.Point(126, 66);
            textBoxUserName.Name = "textBoxUserName";
            textBoxUserName.Size = new System.Drawing.Size(197, 20);
            textBoxUserName.TabIndex = 4;
            // 
            // labelUserName
            // 
            labelUserName.AutoSize = true;
            labelUserName.Location = new System.Drawing.Point(15, 69);
            labelUserName.Name = "labelUserName";
            labelUserName.Size = new System.Drawing.Size(58, 13);
            labelUserName.TabIndex = 3;
            labelUserName.Text = "Username:";
            // 
            // buttonOk
            // 
            buttonOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            buttonOk.Location = new System.Drawing.Point(178, 170);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new System.Drawing.Size(75, 23);
            buttonOk.TabIndex = 12;
            buttonOk.Text = "Ok";
            buttonOk.UseVisualStyleBackColor = true;
            buttonOk.Click += new EventHandler(buttonOk_Click);
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(280, 170);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 13;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // ServiceAccountForm
            // 
            AcceptButton = buttonOk;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(371, 205);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOk);
            Controls.Add(groupBoxServiceAccount);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "ServiceAccountForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Set account for Cloud Security for Hyper-V service";
            groupBoxServiceAccount.ResumeLayout(false);
            groupBoxServiceAccount.PerformLayout();
            ResumeLayout(false);

        }

        #endregion
    }
}
