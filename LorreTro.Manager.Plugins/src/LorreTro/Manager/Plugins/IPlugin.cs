using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.UI;

namespace LorreTro.Manager.Plugins
{
    /// <summary>
    /// A tab of the Manager's main window. The class implementing it is a Control: MainForm puts
    /// it on its own TabPage and calls these hooks as the tree selection, the options and the hosts
    /// change.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// The tab's title; MainForm and the other plug-ins also find a plug-in by it.
        /// </summary>
        string GetName();

        /// <summary>
        /// Called once after loading, on a pool thread, with the tree, the manager and the watcher
        /// manager. A plug-in whose Init throws gets no tab.
        /// </summary>
        void Init(IObjectView view, IHyperVManager hyper, IVmUpdateManager vmUpdateManager);

        /// <summary>
        /// Called before the plug-ins are reloaded and when the Manager closes.
        /// </summary>
        void OnUnload();

        /// <summary>
        /// The user refreshed everything; called on a pool thread.
        /// </summary>
        void OnRefresh();

        /// <summary>
        /// The tree selection or the active tab changed; called on the UI thread before
        /// OnObjectChanged. isActive tells whether this plug-in's tab is the selected one.
        /// </summary>
        void BeforeObjectChanged(bool isActive);

        /// <summary>
        /// The tree selection or the active tab changed; called on a pool thread.
        /// </summary>
        void OnObjectChanged(bool isActive);

        /// <summary>
        /// The Manager is idle; called for the selected tab only, on a background thread.
        /// </summary>
        void OnIdle();

        /// <summary>
        /// The user changed the options.
        /// </summary>
        void OnOptionsChanged();

        /// <summary>
        /// Runs a named action (the names are in PluginActionName); the result is the action's
        /// outcome, or null when nothing was done.
        /// </summary>
        Task<object> ProcessActionAsync(string actionName, object context = null);

        /// <summary>
        /// Lets the plug-in add its buttons to the toolbar above the tree.
        /// </summary>
        void AddTreeToolStripButtons(ToolStrip toolStrip);

        /// <summary>
        /// A host joined (MainForm logs it as added).
        /// </summary>
        void HostJoined(Host host);

        /// <summary>
        /// A host was removed.
        /// </summary>
        void HostRemoved(Host host);
    }

    /// <summary>
    /// An action MainForm runs on every plug-in tab.
    /// </summary>
    public delegate Task TaskPluginActionDelegate(IPlugin plugin);
}
