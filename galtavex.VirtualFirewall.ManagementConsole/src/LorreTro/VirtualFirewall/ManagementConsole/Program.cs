using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using LorreTro.VirtualFirewall.ManagementConsole.Forms;

[assembly: InternalsVisibleTo("LorreTro.Tests")]

namespace LorreTro.VirtualFirewall.ManagementConsole
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
