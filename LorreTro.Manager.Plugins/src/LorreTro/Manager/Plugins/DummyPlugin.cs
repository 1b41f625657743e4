using System;
using System.Windows.Forms;
using LorreTro.Manager.Tools;

namespace LorreTro.Manager.Plugins
{
    /// <summary>
    /// The tab of a module the running edition lacks: it only says where the module is found.
    /// </summary>
    public class DummyPlugin : EmptyPlugin
    {
        private readonly string _name;

        public DummyPlugin(String name)
            : this(name, string.Format("{0} is only available in the full version of {1}.", name, ProductInfo.GetProductName()))
        {
        }

        protected DummyPlugin(string name, string message)
        {
            _name = name;
            InitializeComponent(message);
        }

        public override string GetName()
        {
            return _name;
        }

        private void InitializeComponent(string message)
        {
            this.labelMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.TabIndex = 0;
            this.labelMessage.Text = message;
            this.labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // DummyPlugin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.labelMessage);
            this.Name = "DummyPlugin";
            this.Size = new System.Drawing.Size(580, 563);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label labelMessage;
    }
}
