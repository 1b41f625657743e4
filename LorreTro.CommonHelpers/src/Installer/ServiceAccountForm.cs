/*
 * Shows a dialog that asks for the account a service should run under, prefilling the user name
 * from the current environment. The OK handler checks three things in order: a non-empty user
 * name, a password that matches its confirmation, and the account itself through
 * UserRights.ValidateAccount. Only when all three pass does it set DialogResult to OK, which
 * closes the modal dialog. Cancel closes it through the DialogResult set on that button in the
 * designer.
 */
using System;
using System.Windows.Forms;

namespace LorreTro.CommonHelpers.Installer
{
    public partial class ServiceAccountForm : Form
    {
        public ServiceAccountForm()
        {
            InitializeComponent();
            UserRights.ImpersonateAsNonSystem();
            textBoxUserName.Text = (string.IsNullOrEmpty(Environment.UserDomainName) ? Environment.MachineName : Environment.UserDomainName + "\\" + Environment.UserName);
            UserRights.Revert();
        }

        public string UserName
        {
            get { return textBoxUserName.Text ?? string.Empty; }
            set {textBoxUserName.Text = value; }
        }

        public string Password
        {
            get { return textBoxPassword.Text ?? string.Empty; }
            // Sets both boxes, so a password passed in by the caller also passes the confirmation
            // check in buttonOk_Click.
            set { textBoxPassword.Text = textBoxConfirmPassword.Text = value; }
        }

        private string ConfirmPassword
        {
            get { return textBoxConfirmPassword.Text ?? string.Empty; }
        }

        /// <summary>
        /// Each failed check shows an error and returns before DialogResult is set, so the dialog
        /// stays open for correction. An empty password passes the first two checks when the
        /// confirmation is empty too.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(UserName))
            {
                MessageBox.Show("Please enter a valid account for service.", LorreTro.CommonHelpers.AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (Password != ConfirmPassword)
            {
                MessageBox.Show("Invalid password confirmation.", LorreTro.CommonHelpers.AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (!ValidateAccount())
            {
                MessageBox.Show(ErrMsg, LorreTro.CommonHelpers.AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        bool IsDomainAdmin;
        /// <summary>
        /// Filled by UserRights.ValidateAccount and shown as the message when validation fails.
        /// </summary>
        private string ErrMsg = string.Empty;
        private bool ValidateAccount()
        {
            string LocalAccountName = null;
            string DomainName = null;
            // The name is split at its first backslash. "CORP\svc" gives domain "CORP" and account
            // "svc". "svc" gives account "svc" and a null domain.
            int ix = UserName.IndexOf('\\');
            if (ix == -1)
            {
                LocalAccountName = UserName;
            }
            else
            {
                DomainName = UserName.Substring(0, ix);
                LocalAccountName = UserName.Substring(ix + 1);
            }
            return UserRights.ValidateAccount(LocalAccountName, DomainName, Password, out IsDomainAdmin, out ErrMsg);
        }        
    }
}
