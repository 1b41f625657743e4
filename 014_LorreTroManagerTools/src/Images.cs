using System;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using LorreTro.Manager.Tools.Properties;
using ProductInfo;

namespace LorreTro.Manager.Tools
{
  /// <summary>
  /// Central image lists keyed by enum member names; each member's ToString must match a resource
  /// key in Resources.
  /// </summary>
  public static class Images
  {
    private static ImageList _sharedImages;
    private static readonly ImageList ToolbarImages;
    private static readonly ImageList StatusImages;
    private static readonly ImageList SettingsImages;
    private static readonly ImageList TrendsImages;
    private static readonly LicenseStatusHelper LicenseStatusHelper;
    private static readonly ResourceManager ResourceManager;

    static Images()
    {
      // License changes rebuild the shared list, so the free-edition icon substitution follows the
      // current license at runtime.
      LicenseStatusHelper = new LicenseStatusHelper("Images", ProductInfo.ProductInfo.GetManagerPlusProductName(), ProductInfo.ProductInfo.GetProductConstants());
      LicenseStatusHelper.LicenseChanged += (sender,args) => UiResetSharedImages();

      // The shared list is built before ResourceManager is assigned, so ResetSharedImages creates
      // its own resource manager instead of using the static field.
      ResetSharedImages(null);

      ResourceManager = new ResourceManager(typeof (LorreTro.Manager.Tools.Properties.Resources).ToString(), typeof (LorreTro.Manager.Tools.Properties.Resources).Assembly);

      ToolbarImages = CreateImageListFromEnum<IconToolbar>(ResourceManager);
      // Only the toolbar list sets a transparent colour; the status, settings and trends lists
      // keep ImageList defaults.
      ToolbarImages.TransparentColor = Color.Transparent;
      StatusImages = CreateImageListFromEnum<IconStatus>(ResourceManager);
      SettingsImages = CreateImageListFromEnum<IconSettings>(ResourceManager);
      TrendsImages = CreateImageListFromEnum<IconTrends>(ResourceManager);
    }

    /// <summary>
    /// Adds one image per enum member that has a resource, keyed by the member name. Members
    /// without a resource are skipped, so lookups for them through the Get methods find no entry.
    /// </summary>
    private static ImageList CreateImageListFromEnum<T>(ResourceManager resourceManager)
    {

      var result = new ImageList();
      foreach (T key in Enum.GetValues(typeof(T)))
      {
        string keyString = key.ToString();
        var image = (Image)resourceManager.GetObject(keyString);
        if (image != null)
        {
          result.Images.Add(keyString, image);
        }
      }
      return result;
    }

    public enum IconSettings
    {
      Settings_AddHardware,
      Settings_Computer,
      Settings_RAM,
      Settings_Processor,
      Settings_IdeController,
      Settings_ScsiController,
      Settings_HD,
      Settings_CD,
      Settings_Ethernet,
      Settings_IntegrationServices,
      Settings_SynthFCPort,
      Settings_LegacyEthernet,
      Settings_ReplicationSettingsPrimary,
      Settings_Diskette
    }

    /// <summary>
    /// The explicit numbers fix each member's position; ResetSharedImages adds images in enum
    /// order, so on first build the index of an added image matches the number only while every
    /// earlier member has a resource.
    /// </summary>
    public enum IconImage
    {
      Vm_Stopped = 0,
      Vm_Stopped_Warning = 1,
      Vm_Stopped_Critical = 2,
      Vm_Running = 3,
      Vm_Running_Warning = 4,
      Vm_Running_Critical = 5,
      Vm_Paused = 6,
      Vm_Paused_Critical = 7,
      Vm_Paused_Warning = 8,
      Vm_Saved = 9,
      Vm_Saved_Critical = 10,
      Vm_Saved_Warning = 11,

      Vm_Replica_Stopped = 12,
      Vm_Replica_Stopped_Warning = 13,
      Vm_Replica_Stopped_Critical = 14,
      Vm_Replica_Running = 15,
      Vm_Replica_Running_Warning = 16,
      Vm_Replica_Running_Critical = 17,
      Vm_Replica_Paused = 18,
      Vm_Replica_Paused_Warning = 19,
      Vm_Replica_Paused_Critical = 20,
      Vm_Replica_Saved = 21,
      Vm_Replica_Saved_Critical = 22,
      Vm_Replica_Saved_Warning = 23,

      Vm_Clustered_Stopped = 24,
      Vm_Clustered_Stopped_Warning = 25,
      Vm_Clustered_Stopped_Critical = 26,
      Vm_Clustered_Running = 27,
      Vm_Clustered_Running_Warning = 28,
      Vm_Clustered_Running_Critical = 29,
      Vm_Clustered_Paused = 30,
      Vm_Clustered_Paused_Warning = 31,
      Vm_Clustered_Paused_Critical = 32,
      Vm_Clustered_Saved = 33,
      Vm_Clustered_Saved_Critical = 34,
      Vm_Clustered_Saved_Warning = 35,

      Vm_Clustered_Replica_Stopped = 36,
      Vm_Clustered_Replica_Stopped_Warning = 37,
      Vm_Clustered_Replica_Stopped_Critical = 38,
      Vm_Clustered_Replica_Running = 39,
      Vm_Clustered_Replica_Running_Warning = 40,
      Vm_Clustered_Replica_Running_Critical = 41,
      Vm_Clustered_Replica_Paused = 42,
      Vm_Clustered_Replica_Paused_Warning = 43,
      Vm_Clustered_Replica_Paused_Critical = 44,
      Vm_Clustered_Replica_Saved = 45,
      Vm_Clustered_Replica_Saved_Critical = 46,
      Vm_Clustered_Replica_Saved_Warning = 47,

      Host_Active = 48,
      Host_Unactive = 49,
      Host_Unknown = 50,

      Cluster_Active = 51,
      Cluster_Unactive = 52,
      Cluster_Node_Down = 53,
      Cluster_Node_Joining = 54,
      Cluster_Node_Pause = 55,
      Cluster_Node_Unknown = 56,
      Cluster_Node_Up = 57,

      Datacenter_Active = 58,
      Datacenter_Unactive = 59,

      Vm_Unknown = 60,
      Loading_Gray = 61,
      Error_Gray = 62,
      StarWind = 63,
      Cyleno = 64,
      Warning = 65,
    }

    public enum IconToolbar
    {
      None,
      Hyperv_Settings,
      Vsan_Manager,
      Connect,
      Delete,
      Start,
      Pause,
      Resume,
      Save,
      Checkpoint,
      Rename,
      Move_Wizard,
      Clone,
      Fullscreen,
      Shutdown,
      Reset,
      Revert,
      Ctrl_Alt_Del,
      Turn_Off,
      Delete_Saved_State,
      Move_Storage,
      Insert_ISD,
      Mount_TD,
      Apply_Checkpoint,
      Delete_Checkpoint,
      Delete_Subtree_Checkpoint,
      Rename_Checkpoint,
      Vm_Settings,
      Export
    }

    public enum IconStatus
    {
      Status_Canceled,
      Status_Completed,
      Status_Error,
      Status_Running,
      Status_Unknown,
      Status_Warning
    }

    public enum IconTrends
    {
      TrendLevel_Unknown,
      TrendLevel_Stable,
      TrendLevel_Up,
      TrendLevel_Down
    }

    /// <summary>
    /// The state parameter lets this method serve as an Action&lt;object&gt; for Invoke; it is
    /// ignored. The list object itself is kept and only its entries change, so controls bound to it
    /// pick up the new images.
    /// </summary>
    private static void ResetSharedImages(object state)
    {
      var isFreeVersion = LicenseStatusHelper.IsFreeVersion;
      var resourceManager = new ResourceManager(typeof(LorreTro.Manager.Tools.Properties.Resources).ToString(), typeof(LorreTro.Manager.Tools.Properties.Resources).Assembly);
      if(_sharedImages == null)
        _sharedImages = new ImageList
        {
          TransparentColor = Color.Transparent
        };

      foreach (IconImage key in Enum.GetValues(typeof(IconImage)))
      {
        var imgName = key.ToString();
        var resourceKey = imgName;
        // In the free edition every member starting with "Vm_", including Vm_Unknown and all
        // replica and clustered states, shows the Vm_Stopped image under its own key. Hosts,
        // clusters and datacenters keep their own icons.
        if (isFreeVersion && imgName.StartsWith(@"Vm_"))
          resourceKey = IconImage.Vm_Stopped.ToString();

        var resObj = resourceManager.GetObject(resourceKey);
        Image newImage = null;
        var imageObj = resObj as Image;
        if (imageObj != null)
          newImage = imageObj;
        // Resources may be stored as Icon or Image; icons are converted to bitmaps, and anything
        // else leaves the entry unchanged.
        var iconObj = resObj as Icon;
        if (iconObj != null)
          newImage = iconObj.ToBitmap();

        if (newImage!=null)
        {
          // Replacing by key keeps each entry's index stable, so tree nodes that refer to images
          // by index still point to the same state after a license change.
          if (_sharedImages.Images.ContainsKey(imgName))
          {
            var iOldImage = _sharedImages.Images.IndexOfKey(imgName);
            if (!ReferenceEquals(_sharedImages.Images[iOldImage], newImage))
              _sharedImages.Images[_sharedImages.Images.IndexOfKey(imgName)] = newImage;
          }
          else
            _sharedImages.Images.Add(imgName, newImage);
        }
      }
    }

    private static void UiResetSharedImages()
    {
      // ImageList changes must happen on the UI thread. The form named "MainForm" is preferred,
      // otherwise any open form. With no forms open nothing is rebuilt.
      var main = Application.OpenForms["MainForm"] ?? Application.OpenForms.Cast<Form>().FirstOrDefault();
      if(main != null)
        main.Invoke(new Action<object>(ResetSharedImages), new object[1]);
    }

    /// <summary>
    /// Trial is checked first, so a trial license reports "Trial" even if it also counts as valid.
    /// </summary>
    public static string GetEditionText()
    {
      if (LicenseStatusHelper.IsTrial)
        return "Trial";
      if (LicenseStatusHelper.IsValidLicense)
        return "Full";
      return "Free";
    }

    public static Image GetResourceImage(string imageKey)
    {
      return (Image)ResourceManager.GetObject(imageKey);
    }

    public static ImageList GetSharedImages()
    {
      return _sharedImages;
    }

    /// <summary>
    /// Returns null when the key has no loaded image.
    /// </summary>
    public static Image GetSharedImage(IconImage imageKey)
    {
      return _sharedImages.Images[imageKey.ToString()];
    }

    public static Image GetToolbarImage(IconToolbar imageKey)
    {
      return ToolbarImages.Images[imageKey.ToString()];
    }

    public static Image GetStatusImage(IconStatus imageKey)
    {
      return StatusImages.Images[imageKey.ToString()];
    }

    public static ImageList GetSettingsImages()
    {
      return SettingsImages;
    }

    public static Image GetSettingsImage(IconSettings imageKey)
    {
      return SettingsImages.Images[imageKey.ToString()];
    }

    public static Image GetTrendsImage(IconTrends imageKey)
    {
      return TrendsImages.Images[imageKey.ToString()];
    }
  }
}
