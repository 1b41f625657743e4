namespace LorreTro.Scanner
{
    partial class Details
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.metroFree = new LorreTro.Metro.Controls.MetroButton();
            this.metroClose = new LorreTro.Metro.Controls.MetroButton();
            this.metroFull = new LorreTro.Metro.Controls.MetroButton();
            this.metroLabel1 = new LorreTro.Metro.Controls.MetroLabel();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // metroFree
            // 
            this.metroFree.Highlight = true;
            this.metroFree.Location = new System.Drawing.Point(178, 332);
            this.metroFree.Name = "metroFree";
            this.metroFree.Size = new System.Drawing.Size(149, 46);
            this.metroFree.Style = LorreTro.Metro.MetroColorStyle.Magenta;
            this.metroFree.StyleManager = null;
            this.metroFree.TabIndex = 1;
            this.metroFree.Text = "Enable Free Version";
            this.metroFree.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.metroFree.Click += new System.EventHandler(this.metroFree_Click);
            // 
            // metroClose
            // 
            this.metroClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.metroClose.Highlight = false;
            this.metroClose.Location = new System.Drawing.Point(443, 332);
            this.metroClose.Name = "metroClose";
            this.metroClose.Size = new System.Drawing.Size(139, 46);
            this.metroClose.Style = LorreTro.Metro.MetroColorStyle.Default;
            this.metroClose.StyleManager = null;
            this.metroClose.TabIndex = 1;
            this.metroClose.Text = "Close";
            this.metroClose.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.metroClose.Click += new System.EventHandler(this.metroClose_Click);
            // 
            // metroFull
            // 
            this.metroFull.Highlight = true;
            this.metroFull.Location = new System.Drawing.Point(23, 332);
            this.metroFull.Name = "metroFull";
            this.metroFull.Size = new System.Drawing.Size(149, 46);
            this.metroFull.Style = LorreTro.Metro.MetroColorStyle.Yellow;
            this.metroFull.StyleManager = null;
            this.metroFull.TabIndex = 1;
            this.metroFull.Text = "Download Full Version";
            this.metroFull.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.metroFull.Click += new System.EventHandler(this.metroFull_Click);
            // 
            // metroLabel1
            // 
            this.metroLabel1.CustomBackground = false;
            this.metroLabel1.CustomForeColor = false;
            this.metroLabel1.FontSize = LorreTro.Metro.MetroLabelSize.Medium;
            this.metroLabel1.FontWeight = LorreTro.Metro.MetroLabelWeight.Regular;
            this.metroLabel1.LabelMode = LorreTro.Metro.Controls.MetroLabelMode.Default;
            this.metroLabel1.Location = new System.Drawing.Point(23, 302);
            this.metroLabel1.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(559, 20);
            this.metroLabel1.Style = LorreTro.Metro.MetroColorStyle.Default;
            this.metroLabel1.StyleManager = null;
            this.metroLabel1.TabIndex = 4;
            this.metroLabel1.Theme = LorreTro.Metro.MetroThemeStyle.Light;
            this.metroLabel1.UseStyleColors = false;
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.Color.White;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.richTextBox1.Font = new System.Drawing.Font("Segoe UI Light", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.richTextBox1.ForeColor = System.Drawing.Color.Black;
            this.richTextBox1.Location = new System.Drawing.Point(23, 63);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
            this.richTextBox1.Size = new System.Drawing.Size(559, 228);
            this.richTextBox1.TabIndex = 5;
            this.richTextBox1.Text = "";
            this.richTextBox1.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.richTextBox1_LinkClicked);
            // 
            // Details
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(605, 401);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.metroLabel1);
            this.Controls.Add(this.metroClose);
            this.Controls.Add(this.metroFull);
            this.Controls.Add(this.metroFree);
            this.Location = new System.Drawing.Point(0, 0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Details";
            this.Resizable = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Details";
            this.Load += new System.EventHandler(this.Details_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private Metro.Controls.MetroButton metroFree;
        private Metro.Controls.MetroButton metroClose;
        private Metro.Controls.MetroButton metroFull;
        private Metro.Controls.MetroLabel metroLabel1;
        internal System.Windows.Forms.RichTextBox richTextBox1;
    }
}
