using System;

namespace LorreTro.Manager.Tools
{
    /// <summary>
    /// Contains information about known action names of corresponding galtavex.Manager plugins.
    /// </summary>
    public static class PluginActionName
    {
        //--------------------------

        /// <summary>
        /// Action to add context menu for VM.
        /// </summary>
        public const string VmContextMenu = "VmContextMenu";

        //--------------------------

        /// <summary>
        /// Action to create VM.
        /// </summary>
        public const string CreateVM = "CreateVM";

        //--------------------------
        /// <summary>
        /// Action to run act like VMRC
        /// </summary>
        public const string GuestConsole = "GuestConsole";

        /// <summary>
        /// Action to run standalone RDP session
        /// </summary>
        public const string RdpConnect = "RdpConnect";

        //--------------------------

        /// <summary>
        /// Action to create VHD.
        /// </summary>
        public const string CreateVHD = "CreateVHD";

        /// <summary>
        /// Action to show dialog of creating of VHD.
        /// </summary>
        public const string ShowCreateVhdDialog = "ShowCreateVhdDialog";

        //--------------------------

        /// <summary>
        /// Action to edit VHD.
        /// </summary>
        public const string EditVHD = "EditVHD";

        //--------------------------

        /// <summary>
        /// Action to import VM.
        /// </summary>
        public const string ImportVM = "ImportVM";

        //--------------------------

        /// <summary>
        /// Action to run SAN manager.
        /// </summary>
        public const string SANManager = "SANManager";

        //--------------------------

        /// <summary>
        /// Action to Show dialog of editing of VHD.
        /// </summary>
        public const string ShowEditVhdDialog = "ShowEditVhdDialog";

        //--------------------------

        /// <summary>
        /// Action to Show dialog of inspecting of VHD.
        /// </summary>
        public const string ShowInspectVhdDialog = "ShowInspectVhdDialog";

        //--------------------------

        /// <summary>
        /// Action to Show dialog of disk advanced features.
        /// </summary>
        public const string ShowDiskAdvancedFeaturesDialog = "ShowDiskAdvancedFeaturesDialog";

        //--------------------------
        /// <summary>
        /// Action to execute VM action
        /// </summary>
        public const string ExecVmAction = "ExecVmAction";

        //--------------------------

        /// <summary>
        /// Action to call SelectIsoTemplateDlg
        /// </summary>
        public const string SelectIsoTemplate = "SelectIsoTemplate";

        //--------------------------

        /// <summary>
        /// Action to call rename VM common control
        /// </summary>
        public const string RenameObject = "RenameObject";

        //--------------------------

        /// <summary>
        /// Action to call Edit VM Template Dialog common control
        /// </summary>
        public const string EditVmTemplateDialog = "EditVmTemplateDialog";


    }
}
