/*
 * Turns Feature enum values into the display names held in the public string constants. GetName
 * switches over the enum and returns the constant that matches. Any value without its own case,
 * including an integer outside the enum cast to Feature, falls back to the generic ThisFeature
 * text, so callers always get a non-null string.
 */
namespace LorreTro.Manager.Tools
{
  public static class FeatureHelper
  {
    /// <summary>
    /// Fallback text that GetName's default branch returns. A new Feature member with no case below
    /// is shown with this text.
    /// </summary>
    public const string ThisFeature = "This feature";
    public const string ClusterManagement = "Cluster management";
    public const string ApplyHyperVSettings = "Applying Hyper-V settings to other hosts";
    public const string CreateVmFromTemplate = "Create VM from template";
    public const string Replication = "Replication";
    public const string SysPrep = "SysPrep";
    public const string CreateTemplate = "Create Template";
    public const string ImportVm = "Import VM feature";
    public const string SanManager = "SAN Manager";
    public const string VmMigration = "VM Migration";
    public const string MoveStorage = "Move Storage";
    public const string MoveWizard = "Move Wizard";
    public const string SetIpAddress = "Set IP address";
    public const string CheckFreeSpace = "Low disk space notification";
    public const string AddVmToCluster = "Add VM to Cluster";
    public const string RemoveVmFromCluster = "Remove VM from Cluster";
    public const string UpdateVmFromCluster = "Update VM from Cluster";
    public const string CloneAndExport = "Clone and Export";
    /// <summary>
    /// The apostrophe here is the typographic character U+2019, not ASCII, so an ordinal comparison
    /// against a string typed with a plain apostrophe will not match.
    /// </summary>
    public const string VmFilter = "VM’s filtering";
    public const string VirtualTransferDisk = "Virtual Transfer Disk";
    public const string ShowVirtualDisks = "Show virtual disks";
    public const string FileManager = "File Manager";
    public const string EnableRemoteManagement = "Enable remote management";
    public const string HostOperations = "Operations with host";
    public const string TaskList = "VM management operations logging";
    public const string WindowsvNext = "New Windows versions support";
    
    /// <summary>
    /// Each case returns one constant by reference, so a caller comparing against these constants
    /// with == gets the same instance. To add a feature, add both a constant and a case here, or
    /// the feature shows as "This feature".
    /// </summary>
    public static string GetName(Feature feature)
    {
      switch (feature)
      {
        case Feature.ClusterManagement:
          return ClusterManagement;

        case Feature.ApplyHyperVSettings:
          return ApplyHyperVSettings;

        case Feature.CreateVmFromTemplate:
          return CreateVmFromTemplate;
        
        case Feature.Replication:
          return Replication;

        case Feature.SysPrep:
          return SysPrep;

        case Feature.CreateTemplate:
          return CreateTemplate;

        case Feature.SanManager:
          return SanManager;

        case Feature.VmMigration:
          return VmMigration;

        case Feature.MoveStorage:
          return MoveStorage;
          
        case Feature.MoveWizard:
          return MoveWizard;

        case Feature.SetIpAddress:
          return SetIpAddress;
          
        case Feature.CheckFreeSpace:
          return CheckFreeSpace;

        case Feature.AddVmToCluster:
          return AddVmToCluster;
        
        case Feature.RemoveVmFromCluster:
          return RemoveVmFromCluster;
        
        case Feature.UpdateVmFromCluster:
          return UpdateVmFromCluster;
        
        case Feature.CloneAndExport:
          return CloneAndExport;
        
        case Feature.VmFilter:
          return VmFilter;

        case Feature.VirtualTransferDisk:
          return VirtualTransferDisk;
          
        case Feature.ShowVirtualDisks:
          return ShowVirtualDisks;
          
        case Feature.FileManager:
          return FileManager;
          
        case Feature.EnableRemoteManagement:
          return EnableRemoteManagement;

        case Feature.HostOperations:
          return HostOperations;
          
        case Feature.TaskList:
          return TaskList;
          
        case Feature.WindowsvNext:
          return WindowsvNext;

        // Handles any value with no case above, including values such as (Feature)999 that are not
        // enum members.
        default:
          return ThisFeature;
      }
    }
  }
}
