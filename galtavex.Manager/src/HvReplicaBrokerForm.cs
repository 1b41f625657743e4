/*
 * Shows a dialog that adds a Hyper-V Replica Broker role to a cluster. The constructor asks the
 * Hyper-V manager whether a broker already exists; if one does, it shows a message and throws, so
 * the dialog never opens. The Add button repeats that check and validates the name and IP text. It
 * then passes the cluster address, both texts and a token from the shared CancellationTokenSource
 * to ClusterHelper.AddHyperVReplicaBroker, and waits for the add before closing with OK. The Close
 * button and the FormClosing handler both cancel that source. A lazily created ResourceManager
 * exposes the form's string resources.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.PSAdapter;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Replication;
using log4net;

namespace LorreTro.Manager
{
    public class HvReplicaBrokerForm : Form
    {
        /// <summary>
        /// Role name used in the text of every message and exception this form produces.
        /// </summary>
        private const string HyperVReplicaBroker = "Hyper-V Replica Broker";
        private readonly TaskFactory _uiFactory;
        /// <summary>
        /// One source for the form's lifetime: buttonOk_Click takes its token, and
        /// buttonClose_Click and FormClosing cancel it, so a cancel reaches any add that is still
        /// running.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        private readonly IHyperVManager _hvManager;
        private readonly Interfaces.Cluster _cluster;

        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        private Button buttonClose;
        private Button buttonAdd;
        private Label labelBrokerName;
        private TextBox textBoxIPAddress;
        private TextBox textBoxReplicaBrokerName;
        private Label labelBrokerIP;
        private IContainer components = null;

        public HvReplicaBrokerForm(IHyperVManager hvManager, Interfaces.Cluster cluster)
        {
            InitializeComponent();

            Icon = ProductInfo.GetMainIcon();

            // This scheduler is bound to the context of the thread running the constructor, which
            // is the UI thread.
            _uiFactory = new TaskFactory(
                TaskScheduler.FromCurrentSynchronizationContext());

            _hvManager = hvManager;
            _cluster = cluster;

            // The check shows its own message before this throws, so the caller gets the exception
            // after the user has already been told. No dialog is shown in that case.
            if (CheckReplicaBrokerAlreadyInstalled(_hvManager, _cluster))
                throw new InvalidOperationException(string.Format("{0} Role already exist", HyperVReplicaBroker));
        }

        /// <summary>
        /// This constructor skips InitializeComponent and the broker check, and leaves _hvManager
        /// and _cluster null.
        /// </summary>
        internal HvReplicaBrokerForm()
        {
        }

        /// <summary>
        /// Wraps the text in double quotes, so br01 becomes "br01".
        /// </summary>
        private static string QuoteString(string text)
        {
            return string.Format("\"{0}\"", text);
        }

        /// <summary>
        /// Returns the existing broker's name, or null when the lookup throws an exception that
        /// InstanceNotFound.Is accepts; any other exception propagates to the caller. The returned
        /// broker object is disposed once its name has been read, and a wait cursor is shown during
        /// the await.
        /// </summary>
        private static async Task<string> GetReplicaBrokerRoleName(IHyperVManager hvManager, Interfaces.Cluster cluster)
        {
            try
            {
                using (new WaitCursor(null))
                using(var replicaBroker = await hvManager.GetReplicaBrokerAsync(cluster))
                {
                    return replicaBroker.Name;
                }
            }
            catch (Exception e) when (InstanceNotFound.Is(e)){}

            return null;
        }

        private bool CheckReplicaBrokerAlreadyInstalled(IHyperVManager hvManager, Interfaces.Cluster cluster)
        {
            // GetResult makes the calling thread wait for the lookup; a null or empty name is read
            // as no broker installed.
            var replicaBrokerName = GetReplicaBrokerRoleName(hvManager, cluster).GetResult();

            if (!string.IsNullOrEmpty(replicaBrokerName))
            {
                var msg = string.Format(
                    "{0} with name '{1}' already exist. Only one instance of this role is allowed in the cluster.",
                    HyperVReplicaBroker, replicaBrokerName);

                Log.Debug(msg);

                // The message is shown before returning true, so callers only need to stop and
                // need not tell the user again.
                MessageBox.Show(msg,
                    ProductInfo.GetProductName(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows one message for the first field that fails and returns false; the name is checked
        /// before the IP address. For example, "br 01" fails on the space, and the IP box is not
        /// looked at.
        /// </summary>
        private bool ValidateParameters()
        {
            // The name is rejected if it is empty, contains a space, or contains any invalid path
            // or file-name character. Length is capped at 15 by the text box's MaxLength.
            if (string.IsNullOrEmpty(textBoxReplicaBrokerName.Text) || 
                textBoxReplicaBrokerName.Text.IndexOfAny(new[] { ' ' }.Concat(Path.GetInvalidPathChars()).Concat(Path.GetInvalidFileNameChars()).ToArray()) >= 0)
            {
                MessageBox.Show(
                    string.Format("{0} Name is not valid.", HyperVReplicaBroker),
                    ProductInfo.GetProductName(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return false;
            }

            // For the IP address, only emptiness is checked here; the text is passed on as typed.
            if (string.IsNullOrEmpty(textBoxIPAddress.Text))
            {
                MessageBox.Show(
                    string.Format("{0} IP Address should not be empty.", HyperVReplicaBroker),
                    ProductInfo.GetProductName(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return false;
            }
            return true;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            // The token is read once so that the catch block tests the same source that the add
            // operation received.
            var token = _cts.Token;

            // The check is repeated on every click because a broker may have been added since the
            // dialog opened. If one exists, a message is shown and nothing is created.
            if (CheckReplicaBrokerAlreadyInstalled(_hvManager, _cluster))
                return;

            if(!ValidateParameters())
                return;

            try
            {
                using (new WaitCursor(null))
                {
                    // A new helper is created for each click and disposed when the add finishes or
                    // throws.
                    using(var clusterHelper = new ClusterHelper(AuthenticationMechanism.Default, true))
                    {
                        clusterHelper
                            .AddHyperVReplicaBroker(_cluster.Address, textBoxReplicaBrokerName.Text,  textBoxIPAddress.Text, token)
                            .WaitFinished();

                        // The result is set only after WaitFinished returns, so OK means the add
                        // ran to completion.
                        DialogResult = DialogResult.OK;
                        Close();
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Once cancellation has been requested, a failure is taken as the result of the
                // cancel and is not logged.
                if (token.IsCancellationRequested)
                    return;

                // Failures other than cancellation are logged and shown, and Close is not called,
                // so the user can change the inputs and click Add again.
                Log.Error("Execute test cluster failed", ex);

                MessageBox.Show(
                    string.Format("Failed to add {0}: {1}", HyperVReplicaBroker, ex.Message),
                    ProductInfo.GetProductName(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Logger named after the declaring type, found through reflection on the current method.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private void HvReplicaBrokerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing in any way cancels a running add. A second Cancel after buttonClose_Click
            // has no further effect.
            _cts.Cancel();
        }

        /// <summary>
        /// The source is cancelled before Close, so a running add sees the request before the form
        /// starts closing.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            _cts.Cancel();
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Created on first access from the embedded resources named after this form, then cached
        /// in resourceMan for later calls.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    var manager = new ResourceManager("LorreTro.Manager.HvReplicaBrokerForm", typeof(HvReplicaBrokerForm).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Culture passed to every resource lookup; setting it affects all instances because the
        /// field is static.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string Loading
        {
            // A null resourceCulture makes the lookup use the current UI culture.
            get { return ResourceManager.GetString("Loading", resourceCulture); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed-size layout. buttonClose carries DialogResult.Cancel and is the form's
        /// CancelButton, so Escape runs the same cancel path. The name box has a MaxLength of 15,
        /// and Add is wired to buttonOk_Click. Layout is suspended while the controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonClose = new Button();
            this.buttonAdd = new Button();
            this.labelBrokerName = new Label();
            this.textBoxIPAddress = new TextBox();
            this.textBoxReplicaBrokerName = new TextBox();
            this.labelBrokerIP = new Label();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.Location = new Point(245, 76);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonAdd.Location = new Point(164, 76);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new Size(75, 23);
            this.buttonAdd.TabIndex = 5;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.buttonOk_Click);
            // 
            // labelBrokerName
            // 
            this.labelBrokerName.AutoSize = true;
            this.labelBrokerName.Location = new Point(12, 9);
            this.labelBrokerName.Name = "labelBrokerName";
            this.labelBrokerName.Size = new Size(152, 13);
            this.labelBrokerName.TabIndex = 1;
            this.labelBrokerName.Text = "Hyper-V Replica Broker Name:";
            // 
            // textBoxIPAddress
            // 
            this.textBoxIPAddress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxIPAddress.Location = new Point(193, 31);
            this.textBoxIPAddress.Name = "textBoxIPAddress";
            this.textBoxIPAddress.Size = new Size(127, 20);
            this.textBoxIPAddress.TabIndex = 4;
            // 
            // textBoxReplicaBrokerName
            // 
            this.textBoxReplicaBrokerName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxReplicaBrokerName.Location = new Point(193, 6);
            this.textBoxReplicaBrokerName.MaxLength = 15;
            this.textBoxReplicaBrokerName.Name = "textBoxReplicaBrokerName";
            this.textBoxReplicaBrokerName.Size = new Size(127, 20);
            this.textBoxReplicaBrokerName.TabIndex = 2;
            // 
            // labelBrokerIP
            // 
            this.labelBrokerIP.AutoSize = true;
            this.labelBrokerIP.Location = new Point(12, 34);
            this.labelBrokerIP.Name = "labelBrokerIP";
            this.labelBrokerIP.Size = new Size(175, 13);
            this.labelBrokerIP.TabIndex = 3;
            this.labelBrokerIP.Text = "Hyper-V Replica Broker IP Address:";
            // 
            // HvReplicaBrokerForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(332, 111);
            this.Controls.Add(this.textBoxIPAddress);
            this.Controls.Add(this.labelBrokerIP);
            this.Controls.Add(this.textBoxReplicaBrokerName);
            this.Controls.Add(this.labelBrokerName);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimumSize = new Size(300, 150);
            this.Name = "HvReplicaBrokerForm";
            this.Text = "Add Hyper-V Replica Broker";
            this.FormClosing += new FormClosingEventHandler(this.HvReplicaBrokerForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
