using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Itenso.Configuration;
using LorreTro.Manager.Interfaces;
using LorreTro.UI;

namespace LorreTro.Manager.Plugins
{
    /// <summary>
    /// The base of the plug-in tabs: a UserControl whose hooks do nothing until a plug-in
    /// overrides them. Init keeps the view and the manager for the plug-in.
    /// </summary>
    public abstract class EmptyPlugin : UserControl, IPlugin
    {
        protected EmptyPlugin()
        {
            Settings = new ApplicationSettings(this);
        }

        /// <summary>
        /// The plug-in's layout values kept between sessions, in a section named after its type:
        /// the plug-in adds its settings in its constructor; they are loaded when its control
        /// first loads and saved when it is unloaded.
        /// </summary>
        protected ApplicationSettings Settings { get; private set; }

        /// <summary>
        /// The Manager's tree, set by Init.
        /// </summary>
        protected IManagerObjectView View { get; private set; }

        /// <summary>
        /// The manager of the hosts, set by Init.
        /// </summary>
        protected IHyperVManager HyperVManager { get; private set; }

        public abstract string GetName();

        /// <summary>
        /// The view MainForm gives is its object tree, which is an IManagerObjectView; any other
        /// view makes Init fail, and MainForm then leaves the plug-in out.
        /// </summary>
        public virtual void Init(IObjectView view, IHyperVManager hyper, IVmUpdateManager vmUpdateManager)
        {
            View = (IManagerObjectView)view;
            HyperVManager = hyper;
        }

        /// <summary>
        /// Saves the plug-in's settings (a plug-in with none writes nothing). View and HyperVManager
        /// stay set, so a plug-in can still detach from them after calling this.
        /// </summary>
        public virtual void OnUnload()
        {
            if (Settings.Settings.Count > 0)
                Settings.Save();
        }

        public virtual void OnRefresh()
        {
        }

        public virtual void BeforeObjectChanged(bool isActive)
        {
        }

        public virtual void OnObjectChanged(bool isActive)
        {
        }

        public virtual void OnIdle()
        {
        }

        public virtual void OnOptionsChanged()
        {
        }

        public virtual Task<object> ProcessActionAsync(string actionName, object context = null)
        {
            return Task.FromResult<object>(null);
        }

        public virtual void AddTreeToolStripButtons(ToolStrip toolStrip)
        {
        }

        public virtual void HostJoined(Host host)
        {
        }

        public virtual void HostRemoved(Host host)
        {
        }

        /// <summary>
        /// Restores the plug-in's stored layout (its Settings); runs on the UI thread when the tab's
        /// control is first loaded. A plug-in that sizes its panels from the restored layout does so
        /// after calling it.
        /// </summary>
        protected virtual void LoadSettings()
        {
            Settings.Load();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadSettings();
        }

        /// <summary>
        /// The VMs the tree selection covers.
        /// </summary>
        protected Task<IReadOnlyList<VMInfo>> GetSelectedVmInfoListAsync()
        {
            return View.GetSelectedVmInfoListAsync();
        }

        /// <summary>
        /// Runs a message box call on the view's UI thread and waits for it.
        /// </summary>
        protected void ShowMessageBoxInvoke(Action showMessageBox)
        {
            if (View.InvokeRequired && View.InvokePossible)
                View.Invoke(showMessageBox);
            else
                showMessageBox();
        }

        protected void ShowMessageBox(string text, MessageBoxIcon icon)
        {
            ShowMessageBoxInvoke(() => View.ShowMessageBox(text, GetName(), MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1));
        }

        protected DialogResult ShowMessageBoxInYesNo(string text, string caption, MessageBoxIcon icon)
        {
            var result = DialogResult.None;
            ShowMessageBoxInvoke(() => result = View.ShowMessageBox(text, caption, MessageBoxButtons.YesNo, icon, MessageBoxDefaultButton.Button1));
            return result;
        }
    }
}
