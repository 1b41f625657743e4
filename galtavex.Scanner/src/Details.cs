/*
 * Runs a fixed-size dialog that shows read-only text, an optional description line and up to three
 * buttons. Callers set FullUri, EnableFree, Description and Output before showing it, because the
 * Load handler reads them once to hide unused buttons and an empty label and to turn the phrases
 * "CLICK HERE!" and "CLICK HERE." in the text into links. Clicking one of those links or the
 * full-version button opens an address through the shell, and the free-version button starts an
 * installer; each failure shows a message box and is passed to the exception policy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using LorreTro.Scanner.Utilities;
using LorreTro.UI;

namespace LorreTro.Scanner
{
    public partial class Details : LorreTro.Metro.Forms.MetroForm
    {
        public Details()
        {
            InitializeComponent();
        }

        public string FullUri { get; set; }

        public string FullUriLabel
        {
            get { return this.metroFull.Text; }

            set { this.metroFull.Text = value; }
        }

        public bool EnableFree { get; set; }

        public string Output
        {
            get
            {
                return this.richTextBox1.Text;
            }

            set
            {
                this.richTextBox1.Text = value;
            }
        }

        public string Description
        {
            get
            {
                return this.metroLabel1.Text;
            }

            set
            {
                this.metroLabel1.Text = value;
            }
        }

        private void Details_Load(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(FullUri))
            {
                this.metroFull.Visible = false;
            }

            this.metroFree.Visible = EnableFree;

            if (string.IsNullOrEmpty(Description))
            {
                this.metroLabel1.Visible = false;
                // The label sits at y 302 and is 20 high, while the text box spans y 63 to 291;
                // growing it by 31 moves its bottom to 322, the label's old bottom edge, so no gap
                // is left.
                this.richTextBox1.Size += new System.Drawing.Size(0, 31);
            }

            // remember starting selection
            int startPos = richTextBox1.SelectionStart;

            // hyperlink
            int idx = this.richTextBox1.Find("CLICK HERE!");
            // Find returns -1 when the phrase is absent and otherwise the first match only; 11 is
            // the length of each phrase, so only that first occurrence becomes a link.
            if (idx != -1)
            {
                this.richTextBox1.Select(idx, 11);
                // SetLink marks whatever is selected, so the Select call before it must come
                // first.
                Native.SetLink(this.richTextBox1);
            }

            idx = this.richTextBox1.Find("CLICK HERE.");
            if (idx != -1)
            {
                this.richTextBox1.Select(idx, 11);
                Native.SetLink(this.richTextBox1);
            }

            // reset selection
            richTextBox1.Select(startPos, 0);
        }

        private void metroFull_Click(object sender, EventArgs e)
        {
            try
            {
                // The wait cursor shows while the shell starts the target and WaitForInputIdle
                // blocks; leaving the using block restores the cursor before the catch shows its
                // message box. Process.Start can return null when no new process is started, so
                // there may be nothing to wait on.
                using (new WaitCursor())
                {
                    // start the process
                    var p = Process.Start(FullUri);

                    // now wait until the application is ready to
                    // recieve user input
                    if (p != null)
                    {
                        p.WaitForInputIdle();
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Can't open a web site.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                ExceptionPolicy.HandleException(ex, "Default");
            }
        }

        private void metroFree_Click(object sender, EventArgs e)
        {
            try
            {
                using (new WaitCursor())
                {
                    // The installer is looked for in the folder holding this assembly, not in the
                    // working directory.
                    string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    Process.Start(Path.Combine(location, "setup.exe"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Can't start an installer.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                ExceptionPolicy.HandleException(ex, "Default");
            }
        }

        /// <summary>
        /// Closing comes from the button's DialogResult of OK set in the designer, which ends a
        /// modal showing; this handler adds nothing.
        /// </summary>
        private void metroClose_Click(object sender, EventArgs e)
        {
        }

        private void richTextBox1_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            string link = "";
            // LinkText is the marked phrase, so its final character, "!" or ".", picks which of
            // the two pages opens.
            if (e.LinkText == "CLICK HERE!")
            {
                link = "http://www.galtavex.example/galtavex-security-for-hyper-v-product.aspx#compare";
            }
            else if (e.LinkText == "CLICK HERE.")
            {
                link = "http://www.galtavex.example/galtavex-hyper-v-security-free-and-scanner.aspx";
            }

            try
            {
                using (new WaitCursor())
                {
                    // start the process
                    var p = Process.Start(link);
 
                    // now wait until the application is ready to
                    // recieve user input
                    if (p != null)
                    {
                        p.WaitForInputIdle();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Can't open a web site.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                ExceptionPolicy.HandleException(ex, "Default");
            }
        }
    }
}
