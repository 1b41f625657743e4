using System.Drawing;

namespace LorreTro.Manager.Properties
{
	/// <summary>
	/// The strings and images MainForm and its dialogs name; the tree holds no .resx for them. Each
	/// string is written plainly from its name and use, each image is a blank placeholder of the size
	/// it is shown at (a new one on every read, as a resource lookup gives).
	/// </summary>
	internal static class Resources
	{
		internal static string AddCluster => "Add Cluster";
		internal static string AddDataCenter => "Add Datacenter";
		internal static string AddHost => "Add Host";
		internal static string AddressLabel => "Name or IP address:";
		internal static string EditText => "Edit";
		internal static string Error => "Error";
		internal static string Informations => "Information";
		internal static string Warning => "Warning";
		internal static string LitleDiskSpaceWarning => "Little disk space left on hosts";
		internal static string RebootConfirmMessage => "Do you really want to reboot the selected host?";
		internal static string ShutdownConfirmMessage => "Do you really want to shut down the selected host?";
		internal static string VMServiceAlreadyStopped => "Hyper-V Virtual Machine Management service is already stopping.";

		internal static string SupportInfomation_Text =>
			"Technical support information is being collected from this computer and from every Hyper-V host of the inventory: " +
			"host reports, the Manager's configuration and its logs.\n\n" +
			"When it is done, save it as a zip file and send it to {0}.";
		internal static string SupportInformationProgressDialog_CloseButtonText => "Close";
		internal static string SupportInformationProgressDialog_SaveAsDialogTitle => "Save technical support information as";
		internal static string SupportInformation_Subject => "Technical support information";
		internal static string SupportInformation_Body => "Please find the technical support information file attached.";

		/// <summary>The banners under the tree.</summary>
		internal static Bitmap _00_Manager_Full => new Bitmap(468, 60);
		internal static Bitmap _01_Manager_Free => new Bitmap(468, 60);
		internal static Bitmap _02_Cloud_Security_Full => new Bitmap(468, 60);
		internal static Bitmap _04_Converter => new Bitmap(468, 60);

		/// <summary>The virtual disk icon of ShowVirtualDisksForm's grid.</summary>
		internal static Bitmap hd => new Bitmap(16, 16);
	}
}
