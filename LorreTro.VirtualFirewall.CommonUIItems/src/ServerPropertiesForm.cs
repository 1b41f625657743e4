/*
 * Shows a host connection's server name read-only and lets the user edit the credentials for it
 * through an AuthenticationSelector, plus a monitoring flag. The public constructor chains to the
 * private one so that InitializeComponent runs first. It then copies the host name, the user name
 * and, when a user name is present, the password from HostConnectionSettings into the controls.
 * UserName, Password and DefaultMonitoringState read and write the controls directly, so after
 * ShowDialog the caller reads the edited values from them. OK closes the form only when the
 * selector reports valid input.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LorreTro.CommonHelpers.CommonForms;
using LorreTro.VirtualFirewall.CommonDataTypes;

namespace LorreTro.VirtualFirewall.CommonUIItems
{
    /// <summary>
    /// Represent a form to provide some parameters to connect to HostService
    /// </summary>
    public class ServerPropertiesForm : Form
    {

        private IContainer components;
        private Button OKButton;
        private Button cancelButton;
        private Label label1;
        private TextBox serverNameTextBox;
        /// <summary>
        /// Owns the credential inputs; the form keeps no copy of the user name or password, so the
        /// selector's state is their only store.
        /// </summary>
        private AuthenticationSelector authenticationSelector1;
        private CheckBox defaultMonitoringStateCheckBox;
        private Button thresholdsButton;

        /// <summary>
        /// Builds the controls only. The public constructor chains here so every control exists
        /// before it is filled from the settings.
        /// </summary>
        private ServerPropertiesForm()
        {
            InitializeComponent();
        }




        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings"></param>
        public ServerPropertiesForm(HostConnectionSettings settings, bool defaultMonitoringState) : this()
        {
            // The server name box is disabled, so the host name is shown for reference and cannot
            // be edited in this dialog.
            serverNameTextBox.Text = settings.HostName;
            // Assigned before the check below because that check reads the name back through the
            // selector, not from settings; an empty user name in settings therefore also leaves
            // the password unset.
            UserName = settings.UserName;

            // The stored password is copied only when a user name is present. Otherwise the
            // selector keeps the empty password set in InitializeComponent.
            if (!string.IsNullOrEmpty(UserName))
            {
                Password = settings.Password;
            }

            // The checkbox is created hidden, yet its state still carries this value through to
            // DefaultMonitoringState for the caller.
            defaultMonitoringStateCheckBox.Checked = defaultMonitoringState;
        }

        /// <summary>
        /// UserName,corresponds to host properties user name
        /// </summary>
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


        /// <summary>
        /// Password,corresponds to host properties user password
        /// </summary>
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
        /// DefaultMonitoringState,corresponds checkbox on the form
        /// </summary>
        public bool DefaultMonitoringState
        {
            get
            {
                // Because the box is hidden, this returns the constructor's value unless code has
                // changed it through the setter.
                return defaultMonitoringStateCheckBox.Checked;
            }
            set
            {
                defaultMonitoringStateCheckBox.Checked = value;
            }
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // The dialog closes with OK only when the selector reports valid input; otherwise it
            // stays open. Cancel needs no handler because cancelButton carries DialogResult.Cancel
            // and is the form's CancelButton.
            if (!authenticationSelector1.IsValid)
            {
                MessageBox.Show("Please enter correct user name.");
                return;
            }

            // Setting DialogResult closes the modal form and makes ShowDialog return OK; the early
            // return above leaves it unset, so the dialog stays open.
            DialogResult = DialogResult.OK;
        }




        private void thresholdsButton_Click(object sender, EventArgs e)
        {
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

        /// <summary>
        /// Tab order starts at the selector (TabIndex 0), then OK and Cancel; the checkbox and the
        /// thresholds button are created with Visible false.
        /// </summary>
        private void InitializeComponent()
        {
            OKButton = new Button();
            cancelButton = new Button();
            label1 = new Label();
            serverNameTextBox = new TextBox();
            authenticationSelector1 = new AuthenticationSelector();
            defaultMonitoringStateCheckBox = new CheckBox();
            thresholdsButton = new Button();
            SuspendLayout();
            // 
            // OKButton
            // 
            OKButton.Location = new Point(218, 146);
            OKButton.Name = "OKButton";
            OKButton.Size = new Size(75, 23);
            OKButton.TabIndex = 1;
            OKButton.Text = "OK";
            OKButton.UseVisualStyleBackColor = true;
            OKButton.Click += new EventHandler(OKButton_Click);
            // 
            // cancelButton
            // 
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(299, 146);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 2;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 15);
            label1.Name = "label1";
            label1.Size = new Size(70, 13);
            label1.TabIndex = 3;
            label1.Text = "Server name:";
            // 
            // serverNameTextBox
            // 
            serverNameTextBox.Enabled = false;
            serverNameTextBox.Location = new Point(88, 12);
            serverNameTextBox.Name = "serverNameTextBox";
            serverNameTextBox.Size = new Size(286, 20);
            serverNameTextBox.TabIndex = 4;
            // 
            // authenticationSelector1
            // 
            authenticationSelector1.Location = new Point(8, 38);
            authenticationSelector1.Name = "authenticationSelector1";
            authenticationSelector1.Password = "";
            authenticationSelector1.Size = new Size(366, 102);
            authenticationSelector1.TabIndex = 0;
            authenticationSelector1.UserName = "";
            // 
            // defaultMonitoringStateCheckBox
            // 
            defaultMonitoringStateCheckBox.AutoSize = true;
            defaultMonitoringStateCheckBox.Location = new Point(12, 150);
            defaultMonitoringStateCheckBox.Name = "defaultMonitoringStateCheckBox";
            defaultMonitoringStateCheckBox.Size = new Size(221, 17);
            defaultMonitoringStateCheckBox.TabIndex = 5;
            defaultMonitoringStateCheckBox.Text = "Enable monitoring on new VMs by default";
            defaultMonitoringStateCheckBox.UseVisualStyleBackColor = true;
            defaultMonitoringStateCheckBox.Visible = false;
            // 
            // thresholdsButton
            // 
            thresholdsButton.Location = new Point(12, 146);
            thresholdsButton.Name = "thresholdsButton";
            thresholdsButton.Size = new Size(112, 23);
            thresholdsButton.TabIndex = 6;
            thresholdsButton.Text = "Workload thresholds";
            thresholdsButton.UseVisualStyleBackColor = true;
            thresholdsButton.Visible = false;
            thresholdsButton.Click += new System.EventHandler(thresholdsButton_Click);

            // 
            // ServerPropertiesForm
            // 
            AcceptButton = OKButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(386, 182);
            Controls.Add(thresholdsButton);
            Controls.Add(defaultMonitoringStateCheckBox);
            Controls.Add(serverNameTextBox);
            Controls.Add(label1);
            Controls.Add(cancelButton);
            Controls.Add(OKButton);
            Controls.Add(authenticationSelector1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ServerPropertiesForm";
            ShowInTaskbar = false;
            Text = "Server Properties";
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
