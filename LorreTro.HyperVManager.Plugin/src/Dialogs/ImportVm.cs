using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Imports an exported VM into a host as a new VM: the definition file of the export (in its
    /// "Virtual Machines" folder), the folders for the VM's data and disks (the host's defaults when
    /// empty) and, optionally, a new name.
    /// </summary>
    public class ImportVm : OperationForm
    {
        private readonly IHyperVManager _hyperVManager;
        private readonly Host _host;
        private Label labelDefinition;
        private TextBox textBoxDefinition;
        private Label labelName;
        private TextBox textBoxName;
        private Label labelVmData;
        private TextBox textBoxVmData;
        private Label labelVhdData;
        private TextBox textBoxVhdData;

        public ImportVm(IHyperVManager hyperVManager, Host host)
        {
            InitializeComponent();
            _hyperVManager = hyperVManager;
            _host = host;
            Text = string.Format("Import Virtual Machine to {0}", host.ObjectName);
            var defaults = hyperVManager.GetOurDefaultPath(host);
            textBoxVhdData.Text = defaults.Item1;
            textBoxVmData.Text = defaults.Item2;
        }

        protected override string Validate()
        {
            return textBoxDefinition.Text.Trim().Length == 0 ? "Enter the definition file of the exported virtual machine." : null;
        }

        protected override Task RunAsync()
        {
            var definition = textBoxDefinition.Text.Trim();
            // The export folder holds "Virtual Machines\<id>.vmcx".
            var folder = definition.Substring(0, Math.Max(0, definition.LastIndexOf('\\')));
            var importDirectory = folder.Substring(0, Math.Max(0, folder.LastIndexOf('\\')));
            return _hyperVManager.ImportVmAsync(_host, importDirectory, definition, NullIfEmpty(textBoxVmData.Text),
                NullIfEmpty(textBoxVhdData.Text), NullIfEmpty(textBoxName.Text));
        }

        private static string NullIfEmpty(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelDefinition = new Label { Location = new System.Drawing.Point(12, 15), Size = new System.Drawing.Size(130, 20), Name = "labelDefinition", Text = "Definition file:" };
            this.textBoxDefinition = new TextBox { Location = new System.Drawing.Point(150, 12), Size = new System.Drawing.Size(322, 20), Name = "textBoxDefinition", TabIndex = 0 };
            this.labelName = new Label { Location = new System.Drawing.Point(12, 41), Size = new System.Drawing.Size(130, 20), Name = "labelName", Text = "New name (optional):" };
            this.textBoxName = new TextBox { Location = new System.Drawing.Point(150, 38), Size = new System.Drawing.Size(322, 20), Name = "textBoxName", TabIndex = 1 };
            this.labelVmData = new Label { Location = new System.Drawing.Point(12, 67), Size = new System.Drawing.Size(130, 20), Name = "labelVmData", Text = "VM folder:" };
            this.textBoxVmData = new TextBox { Location = new System.Drawing.Point(150, 64), Size = new System.Drawing.Size(322, 20), Name = "textBoxVmData", TabIndex = 2 };
            this.labelVhdData = new Label { Location = new System.Drawing.Point(12, 93), Size = new System.Drawing.Size(130, 20), Name = "labelVhdData", Text = "Virtual disks folder:" };
            this.textBoxVhdData = new TextBox { Location = new System.Drawing.Point(150, 90), Size = new System.Drawing.Size(322, 20), Name = "textBoxVhdData", TabIndex = 3 };
            this.Name = "ImportVm";
            SetContent(484, 118, this.labelDefinition, this.textBoxDefinition, this.labelName, this.textBoxName, this.labelVmData, this.textBoxVmData, this.labelVhdData, this.textBoxVhdData);
        }

        #endregion
    }
}
