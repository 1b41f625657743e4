/*
 * Dialog that shows a host name in a disabled text box and edits the credentials through the
 * embedded authenticationSelector1. UserName and Password pass straight through to that control.
 */
using System;
using System.Windows.Forms;
using LorreTro.CommonHelpers.CommonData;

namespace LorreTro.CommonHelpers.CommonForms
{
    public partial class ServerCredentialsForm : Form
    {
        /// <summary>
        /// Forbits using emptry constructor.
        /// </summary>
        private ServerCredentialsForm()
        {
            InitializeComponent();
        }

        public ServerCredentialsForm(HostConnectionSettings settings) : this()
        {
            // Password is copied only when a user name is present, so an empty user name leaves
            // the password field untouched.
            serverNameTextBox.Text = settings.HostName;
            this.UserName = settings.UserName;
            if (!string.IsNullOrEmpty(this.UserName))
            {
                this.Password = settings.Password;
            }
        }

        public string UserName
        {
            get
            {
                return authenticationSelector1.UserName;
            }
            set
            {
                authenticationSelector1.UserName = value;
            }
        }

        public string Password
        {
            get
            {
                return authenticationSelector1.Password;
            }
            set
            {
                authenticationSelector1.Password = value;
            }
        }

        /// <summary>
        /// When the selector reports invalid input, a warning is shown and the dialog stays open.
        /// Cancel is handled by the button's DialogResult set in the designer.
        /// </summary>
        private void OKButton_Click(object sender, EventArgs e)
        {
            if (!authenticationSelector1.IsValid)
            {
                MessageBox.Show("Please enter correct user name.", AssemblyProperties.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Setting DialogResult closes a modally shown form.
            this.DialogResult = DialogResult.OK;
        }
    }
}
