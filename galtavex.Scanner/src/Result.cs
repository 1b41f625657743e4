/*
 * Shared scan types: progress callback delegates, a per-scanner result with summary, issue count,
 * tile color and opaque state, plus enums.
 */
using System.Windows.Forms;
using LorreTro.Metro;

namespace LorreTro.Scanner
{
	delegate void ProgressCallback(int percent, string message);

	struct ScannerResult
	{
		public string Summary;
		public int Issues;
		public MetroColorStyle TileColor;
		public object State;
	}

	enum SecurityManagerVersion {
		None = 0,
		Free = 1,
		Essentials = 2,
		DataCenter = 3,
		/// <summary>
		/// Full is an alias with value 3.
		/// </summary>
		Full = DataCenter
	}

	enum ServiceState
	{
		NotInstalled,
		NotRunning,
		Running
	}

	delegate void TrackProgress(string text, int progress);
}
