using System.Windows.Forms;
using LorreTro.Manager.Tools;

namespace LorreTro.Manager.Helpers
{
	/// <summary>
	/// Decides whether closing the Manager goes ahead while operations are still running: they are
	/// cancelled on exit, so the user is asked first.
	/// </summary>
	public sealed class ClosingHelper
	{
		private static ClosingHelper _instance;

		private readonly bool _askUser;

		private ClosingHelper(bool askUser)
		{
			_askUser = askUser;
		}

		/// <param name="askUser">Ask the user before running operations are cancelled.</param>
		public static ClosingHelper GetInstance(bool askUser)
		{
			if (_instance == null || _instance._askUser != askUser)
				_instance = new ClosingHelper(askUser);
			return _instance;
		}

		/// <summary>
		/// True when closing is to be stopped: operations are running and the user chose not to
		/// cancel them.
		/// </summary>
		public bool IsClosingActions(bool hasTransfer)
		{
			if (!hasTransfer || !_askUser)
				return false;

			return MessageBox.Show("Some operations are still running. They will be cancelled if you exit now." +
				"\n\nDo you want to exit?", ProductInfo.GetProductTitle(), MessageBoxButtons.YesNo,
				MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes;
		}
	}
}
