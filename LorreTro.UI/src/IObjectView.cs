using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LorreTro.UI
{
    /// <summary>
    /// How the view's selection is to be read (LorreTro.HyperVManager.Plugin reads it from
    /// <see cref="IObjectView.SelectionType"/>).
    /// </summary>
    public enum HostSelectionMode
    {
        STANDARD_HOST_LIST_VIEW,
        VMS
    }

    /// <summary>
    /// The object tree as the plug-ins see it (galtavex.Manager's ObjectTreeView implements it).
    /// Members typed by the Manager model (hosts, VM infos, VM list events) are not declared here,
    /// since this library sits below that model.
    /// </summary>
    public interface IObjectView
    {
        /// <summary>Tag of the selected node, or null.</summary>
        object SelectedObject { get; }

        TreeNode SelectedNode { get; }

        HostSelectionMode SelectionType { get; }

        bool InvokeRequired { get; }

        /// <summary>The view has a handle and is not disposed, so Invoke can run.</summary>
        bool InvokePossible { get; }

        object Invoke(Delegate d);

        /// <summary>The selected object as T, or null when it is not a T.</summary>
        T GetSelected<T>() where T : class;

        /// <summary>Refreshes the hosts that the current selection covers.</summary>
        void UpdateSelectedHosts();

        /// <summary>Runs a named action of the named plug-in.</summary>
        Task<object> ProcessActionAsync(string pluginName, string actionName, object context = null);

        DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);

        /// <summary>Saves the layout of a plug-in's control under a name prefix.</summary>
        void ControlSaveLayout(Control control, string prefixName);

        void ControlRestoreLayout(Control control, string prefixName);
    }
}
