using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// The virtual Fibre Channel SANs of a host: adds and removes SANs; OK commits the changes.
    /// </summary>
    public class SanManager : OperationForm
    {
        private readonly IHyperVManager _hyperVManager;
        private readonly Host _host;
        private FibreChannel _fibreChannel;
        private ListBox listBoxSans;
        private TextBox textBoxName;
        private Button buttonAdd;
        private Button buttonRemove;

        public SanManager(Host host, IHyperVManager hyperVManager)
        {
            InitializeComponent();
            _hyperVManager = hyperVManager;
            _host = host;
            Text = string.Format("Virtual SAN Manager - {0}", host.ObjectName);
        }

        private async void SanManager_Load(object sender, EventArgs e)
        {
            try
            {
                using (new UI.WaitCursor())
                    _fibreChannel = await _hyperVManager.GetFibreChannelConfigAsync(_host);
                FillList();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }
        }

        private void FillList()
        {
            listBoxSans.Items.Clear();
            foreach (var san in _fibreChannel.SanInfoList)
                listBoxSans.Items.Add(new SanItem(san));
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            var name = textBoxName.Text.Trim();
            if (name.Length == 0 || _fibreChannel == null)
                return;
            _fibreChannel.AddSan(name);
            textBoxName.Clear();
            FillList();
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            if (!(listBoxSans.SelectedItem is SanItem item))
                return;
            _fibreChannel.RemoveSan(item.San);
            FillList();
        }

        protected override Task RunAsync()
        {
            return _fibreChannel == null ? Task.FromResult(0) : _fibreChannel.CommitChangesAsync();
        }

        private class SanItem
        {
            public SanItem(SanInfo san)
            {
                San = san;
            }

            public SanInfo San { get; }

            public override string ToString()
            {
                return San.SanName;
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.listBoxSans = new ListBox { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(360, 150), Name = "listBoxSans", TabIndex = 0 };
            this.buttonRemove = new Button { Location = new System.Drawing.Point(378, 12), Size = new System.Drawing.Size(94, 23), Name = "buttonRemove", Text = "Remove", TabIndex = 1 };
            this.textBoxName = new TextBox { Location = new System.Drawing.Point(12, 170), Size = new System.Drawing.Size(360, 20), Name = "textBoxName", TabIndex = 2 };
            this.buttonAdd = new Button { Location = new System.Drawing.Point(378, 168), Size = new System.Drawing.Size(94, 23), Name = "buttonAdd", Text = "Add SAN", TabIndex = 3 };
            this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
            this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
            this.Load += new EventHandler(this.SanManager_Load);
            this.Name = "SanManager";
            SetContent(484, 198, this.listBoxSans, this.buttonRemove, this.textBoxName, this.buttonAdd);
        }

        #endregion
    }
}
