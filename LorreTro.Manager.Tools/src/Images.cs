/*
 * Loads pictures from the project resources into WinForms ImageLists keyed by enum member names,
 * and gives the UI either whole lists or single images. The static constructor creates a license
 * helper, builds the shared VM/host/cluster list, then fills the toolbar, status, settings and
 * trend lists once. Member names that differ from resource names are translated through
 * ResourceKeys, but each entry keeps the member name as its key. Only the shared list is rebuilt,
 * on the UI thread, when the license changes. In the free edition every Vm_ member gets the
 * Vm_Stopped picture. A member whose resource is missing has no entry, so its getter returns null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using LorreTro.Manager.Tools.Properties;
using static LorreTro.Manager.Tools.ProductInfo;

namespace LorreTro.Manager.Tools
{
  /// <summary>
  /// Central image lists keyed by enum member names. A member's image is the resource of the same
  /// name in Resources, or the one ResourceKeys names for it.
  /// </summary>
  public static class Images
  {
    /// <summary>
    /// Not readonly because ResetSharedImages creates it on first call. Later calls change this
    /// same instance in place, so controls already bound to it through GetSharedImages see the new
    /// pictures.
    /// </summary>
    private static ImageList _sharedImages;
    private static readonly ImageList ToolbarImages;
    private static readonly ImageList StatusImages;
    private static readonly ImageList SettingsImages;
    private static readonly ImageList TrendsImages;
    /// <summary>
    /// Decides between the free, trial and full editions. Its LicenseChanged event is what triggers
    /// a rebuild of the shared list.
    /// </summary>
    private static readonly LicenseStatusHelper LicenseStatusHelper;
    /// <summary>
    /// Assigned only after the shared list is built. Until then it is null, and the other lists
    /// read it.
    /// </summary>
    private static readonly ResourceManager ResourceManager;

    /// <summary>
    /// The resource behind each member whose name is not a resource name: the names the tree, the
    /// plug-ins and the guest console use for the images of Resources (several callers spell one
    /// image differently).
    /// </summary>
    private static readonly Dictionary<string, string> ResourceKeys = new Dictionary<string, string>
    {
      // IconImage
      { "Host", "Host_Active" },
      { "HostDown", "Host_Unactive" },
      { "HostUnknown", "Host_Unknown" },
      { "NodeConnected", "Cluster_Active" },
      { "NodeOffline", "Cluster_Unactive" },
      { "ClusterNotReachable", "Cluster_Node_Down" },
      { "ClusterPaused", "Cluster_Node_Pause" },
      { "ClusterMaintenance", "Cluster_Node_Pause" },
      { "ClusterUnknown", "Cluster_Node_Unknown" },
      { "ClusterActive", "Cluster_Node_Up" },
      { "DatacenterConnected", "Datacenter_Active" },
      { "DatacenterOffline", "Datacenter_Unactive" },
      { "Wait", "Loading_Gray" },
      { "Alert", "Error_Gray" },
      { "Template", "Vm_Stopped" },
      // IconToolbar
      { "Edit", "Vm_Settings" },
      { "VMEdit", "Vm_Settings" },
      { "Settings", "Vm_Settings" },
      { "DeleteVm", "Delete" },
      { "RenameVm", "Rename" },
      { "CloneVm", "Clone" },
      { "MoveVm", "Move_Wizard" },
      { "LiveMigrate", "Move_Wizard" },
      { "CheckPoint", "Checkpoint" },
      { "Snapshot", "Checkpoint" },
      { "Shut", "Shutdown" },
      { "CTRLATLDeL", "Ctrl_Alt_Del" },
      { "TurnOff", "Turn_Off" },
      { "Turn_off", "Turn_Off" },
      { "Stop", "Turn_Off" },
      { "DeleteSavedState", "Delete_Saved_State" },
      { "MoveStorage", "Move_Storage" },
      { "MoveVmStorage", "Move_Storage" },
      { "AttachDVD", "Insert_ISD" },
      { "TransferDisk", "Mount_TD" },
      { "MountTransfer", "Mount_TD" },
      { "Apply", "Apply_Checkpoint" },
      { "DeleteSnapshot", "Delete_Checkpoint" },
      { "DeleteTreeSnapshot", "Delete_Subtree_Checkpoint" },
      { "RenameSnapshot", "Rename_Checkpoint" },
      { "GuestServices", "Settings_IntegrationServices" },
      // IconStatus
      { "Ok", "Status_Completed" },
      { "Error", "Status_Error" },
      { "Progress", "Status_Running" },
      { "Unknown", "Status_Unknown" },
      { "NotRunning", "Status_Unknown" },
      // IconSettings
      { "IsoTemplate", "Settings_CD" },
      { "VhdTemplate", "Settings_HD" },
      // IconTrends
      { "Stable", "TrendLevel_Stable" },
      { "Up", "TrendLevel_Up" },
      { "Down", "TrendLevel_Down" }
    };

    /// <summary>
    /// Returns the mapped resource name, or the name unchanged when it has no entry. For example,
    /// "Shut" gives "Shutdown", while "Start" gives "Start".
    /// </summary>
    private static string GetResourceKey(string name)
    {
      string key;
      return ResourceKeys.TryGetValue(name, out key) ? key : name;
    }

    /// <summary>
    /// The order matters: the license helper must exist before ResetSharedImages reads
    /// IsFreeVersion, and ResourceManager must be set before the four other lists are built.
    /// </summary>
    static Images()
    {
      LicenseStatusHelper = new LicenseStatusHelper("Images", GetManagerPlusProductName(), GetProductConstants());
      // Goes through UiResetSharedImages instead of ResetSharedImages so that the ImageList is
      // changed on the thread that owns the forms.
      LicenseStatusHelper.LicenseChanged += (sender,args) => UiResetSharedImages();

      // The shared list is built before ResourceManager is assigned, so ResetSharedImages reads
      // Resources.ResourceManager itself instead of the static field.
      ResetSharedImages(null);

      ResourceManager = Resources.ResourceManager;

      ToolbarImages = CreateImageListFromEnum<IconToolbar>(ResourceManager);
      // Only the toolbar list gets an explicit transparent colour here. The shared list sets its
      // own in ResetSharedImages.
      ToolbarImages.TransparentColor = Color.Transparent;
      StatusImages = CreateImageListFromEnum<IconStatus>(ResourceManager);
      SettingsImages = CreateImageListFromEnum<IconSettings>(ResourceManager);
      TrendsImages = CreateImageListFromEnum<IconTrends>(ResourceManager);
    }

    /// <summary>
    /// For each enum value, looks up the translated resource name but stores the picture under the
    /// member's own name. For example, TurnOff, Turn_off and Stop each become a separate entry
    /// holding the Turn_Off picture. Values with no resource are skipped, and this method accepts
    /// only Image resources.
    /// </summary>
    private static ImageList CreateImageListFromEnum<T>(ResourceManager resourceManager)
    {

      var result = new ImageList();
      foreach (T key in Enum.GetValues(typeof(T)))
      {
        string keyString = key.ToString();
        var image = (Image)resourceManager.GetObject(GetResourceKey(keyString));
        if (image != null)
        {
          result.Images.Add(keyString, image);
        }
      }
      return result;
    }

    /// <summary>
    /// IsoTemplate and VhdTemplate reuse the Settings_CD and Settings_HD pictures through
    /// ResourceKeys.
    /// </summary>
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
      Settings_Diskette,
      IsoTemplate,
      VhdTemplate
    }

    /// <summary>
    /// The lists are keyed by member name, not by these numbers. Every member whose name starts
    /// with "Vm_", Vm_Unknown included, is drawn as Vm_Stopped in the free edition.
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

      Host = 48,
      HostDown = 49,
      HostUnknown = 50,

      NodeConnected = 51,
      NodeOffline = 52,
      ClusterNotReachable = 53,
      Cluster_Node_Joining = 54,
      ClusterPaused = 55,
      ClusterUnknown = 56,
      ClusterActive = 57,

      DatacenterConnected = 58,
      DatacenterOffline = 59,

      Vm_Unknown = 60,
      Wait = 61,
      Alert = 62,
      StarWind = 63,
      Cyleno = 64,
      Warning = 65,
      ClusterMaintenance = 66,
      Template = 67,
    }

    /// <summary>
    /// The members after Export repeat existing pictures under other spellings, so each one needs a
    /// ResourceKeys entry or it gets no picture.
    /// </summary>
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
      Export,
      // The names the callers use where they spell an image otherwise (see ResourceKeys).
      Edit,
      /// <summary>
      /// Resolves to Vm_Settings, like Edit and Settings.
      /// </summary>
      VMEdit,
      Settings,
      DeleteVm,
      RenameVm,
      CloneVm,
      MoveVm,
      LiveMigrate,
      CheckPoint,
      Snapshot,
      Shut,
      CTRLATLDeL,
      TurnOff,
      Turn_off,
      Stop,
      DeleteSavedState,
      MoveStorage,
      MoveVmStorage,
      AttachDVD,
      TransferDisk,
      MountTransfer,
      Apply,
      DeleteSnapshot,
      DeleteTreeSnapshot,
      RenameSnapshot,
      GuestServices
    }

    /// <summary>
    /// Ok, Error, Progress, Unknown and NotRunning are translated to Status_* resources.
    /// Status_Canceled and Status_Warning are looked up as written.
    /// </summary>
    public enum IconStatus
    {
      Status_Canceled,
      Ok,
      Error,
      Progress,
      Unknown,
      Status_Warning,
      NotRunning
    }

    /// <summary>
    /// TrendLevel_Unknown is looked up directly, and the other three go through ResourceKeys.
    /// </summary>
    public enum IconTrends
    {
      TrendLevel_Unknown,
      Stable,
      Up,
      Down
    }

    /// <summary>
    /// Its object parameter exists only so that it can be invoked as an Action&lt;object&gt;, and
    /// its value is ignored. It creates the shared list on first use and afterwards refreshes it in
    /// place.
    /// </summary>
    private static void ResetSharedImages(object state)
    {
      // Read once per rebuild, so a single pass uses one edition for all members.
      var isFreeVersion = LicenseStatusHelper.IsFreeVersion;
      var resourceManager = Resources.ResourceManager;
      if(_sharedImages == null)
        _sharedImages = new ImageList
        {
          TransparentColor = Color.Transparent
        };

      foreach (IconImage key in Enum.GetValues(typeof(IconImage)))
      {
        var imgName = key.ToString();
        var resourceKey = GetResourceKey(imgName);
        // In the free edition, for example, Vm_Running_Critical loads the "Vm_Stopped" resource
        // but is still stored under "Vm_Running_Critical", so lookups by member name keep working.
        if (isFreeVersion && imgName.StartsWith(@"Vm_"))
          resourceKey = IconImage.Vm_Stopped.ToString();

        // A resource may be an Image or an Icon, and an Icon is converted to a bitmap. A missing
        // resource, or one of any other type, leaves newImage null, and an entry from an earlier
        // pass then stays unchanged.
        var resObj = resourceManager.GetObject(resourceKey);
        Image newImage = null;
        var imageObj = resObj as Image;
        if (imageObj != null)
          newImage = imageObj;
        var iconObj = resObj as Icon;
        if (iconObj != null)
          newImage = iconObj.ToBitmap();

        if (newImage!=null)
        {
          // An existing entry is replaced at its current index and new keys are appended, so
          // indexes that controls hold stay valid. The replacement is skipped only when GetObject
          // returned the very object already stored.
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

    /// <summary>
    /// Uses the form named "MainForm", or else the first open form. When no form is open, nothing
    /// is rebuilt and the shared list keeps its old pictures until the next license change.
    /// </summary>
    private static void UiResetSharedImages()
    {
      var main = Application.OpenForms["MainForm"] ?? Application.OpenForms.Cast<Form>().FirstOrDefault();
      if(main != null)
        main.Invoke(new Action<object>(ResetSharedImages), new object[1]);
    }

    /// <summary>
    /// Trial is checked first, so a license that is both a trial and valid reports "Trial".
    /// Anything that is neither a trial nor valid reports "Free".
    /// </summary>
    public static string GetEditionText()
    {
      if (LicenseStatusHelper.IsTrial)
        return "Trial";
      if (LicenseStatusHelper.IsValidLicense)
        return "Full";
      return "Free";
    }

    /// <summary>
    /// Uses the key exactly as given, with no ResourceKeys translation. A name that is not in the
    /// resources gives null.
    /// </summary>
    public static Image GetResourceImage(string imageKey)
    {
      return (Image)ResourceManager.GetObject(imageKey);
    }

    /// <summary>
    /// Returns the single shared instance that license changes update in place, not a copy.
    /// </summary>
    public static ImageList GetSharedImages()
    {
      return _sharedImages;
    }

    public static Image GetSharedImage(IconImage imageKey)
    {
      // Gives null when the member had no resource.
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
      // Returns the list itself, so changes made by the caller affect every later GetSettingsImage
      // call.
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
