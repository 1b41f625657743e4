using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace LorreTro.Scanner
{
    internal static class Program
    {
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			//Catch exception for UI
			Application.ThreadException += Application_ThreadException;
			// Routes UI-thread exceptions to ThreadException instead of the default dialog. It
			// must run before any window is created or it throws.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

			//Configure the UI for the app.
			Application.EnableVisualStyles();
			// Must also run before the first window is created.
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}

		private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			var exceptionPolicyString = new StringBuilder();
			exceptionPolicyString.AppendLine("The application encountered a problem and needed to close.");
			exceptionPolicyString.AppendLine();
			exceptionPolicyString.AppendLine("Please tell us about this problem.");
			exceptionPolicyString.AppendLine("We have created an error report that you can send us. ");
			exceptionPolicyString.AppendLine("We will treat this report as confidential and anonymous.");
			exceptionPolicyString.AppendLine();
			exceptionPolicyString.AppendLine("You can find the error report in the folder with the application under the filename of 'galtavex.Scanner.Exceptions.log'.");

			// The exception is handled by the "Default" policy, which writes the error report;
			// then the message is shown and the application closes, as it says.
			ExceptionPolicy.HandleException(e.Exception, "Default");
			MessageBox.Show(exceptionPolicyString.ToString(), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			Application.Exit();
		}
	}
}
