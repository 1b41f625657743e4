/*
 * Default names for the logs folder and log file.
 */
namespace LorreTro.Virtualization.SysPrepUtils
{
	public static class Constants
	{
		public static string LogsFolderName = "Logs";

		public static string LogFileName = "SysPrepHelper";
	}
}
