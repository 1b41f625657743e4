using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LorreTro.UI
{
    /// <summary>
    /// This owner draw control is inspired by Firefox tabbing and is capable to show innums slider elements one above other
    /// with the specified captions. Use ChangeTabCaption(...) method to indicate textual changes.
    /// </summary>
    public class SliderTabControl : UserControl
    {
        /// <summary>
        /// Free tiding id
        /// </summary>
        private int _freeIndex = 0;
        /// <summary>
        /// This is dictionary storing all the tabs
        /// </summary>
        private readonly Dictionary<int, SliderTabControlElement> _tabs = new Dictionary<int, SliderTabControlElement>();

        /// <summary>
        /// Creates new tab at the top
        /// tabCaption - name of the tab, so in case component has to be hidden an appropriate tab may appear instead of him
        /// </summary>
        public int AddTab(Control innerControl, string tabCaption)
        {
            return AddTab(innerControl, tabCaption, false);
        }

        /// <summary>
        /// Creates new tab at the top but may store pointer to adjucent slider component
        /// </summary>
        public int AddTab(Control innerControl, string tabCaption, bool separateComponent)
        {
            // When separateComponent is true, the element may keep a reference to a neighbouring
            // slider component.
            var tmpTabControlElement = new SliderTabControlElement(innerControl, tabCaption, separateComponent);
            tmpTabControlElement.Dock = DockStyle.Top;
            // Ids come from a counter that only grows and is never reset, even by ClearTabs, so a
            // removed id is never handed out again. Adding the first tab returns 0, the second
            // returns 1.
            _tabs.Add(_freeIndex, tmpTabControlElement);
            _freeIndex++;
            this.Controls.Add(tmpTabControlElement);
            // Docked controls are laid out from the highest child index down, so moving the new
            // tab to index 0 puts it below the tabs already docked to the top; without this call
            // the newest tab would appear at the top instead.
            this.Controls.SetChildIndex(tmpTabControlElement, 0);
            return _freeIndex - 1;
        }

        /// <summary>
        /// Clear all existing tabs
        /// </summary>
        public void ClearTabs()
        {
            // Only the tab elements are removed from Controls; they are not disposed here.
            foreach (var tmpTab in _tabs)
                this.Controls.Remove(tmpTab.Value);
            _tabs.Clear();
        }

        /// <summary>
        /// Removes tab by the specified ID, assigned by tab adding event
        /// </summary>
        /// <param name="id">ID counter</param>
        public void RemoveTab(int id)
        {
            // An unknown or already removed id throws KeyNotFoundException before anything is
            // changed.
            this.Controls.Remove(_tabs[id]);
            _tabs.Remove(id);
        }

        /// <summary>
        /// Update new tab caption
        /// </summary>
        public void ChangeTabCaption(int id, string newCaption)
        {
            // Like every id lookup in this class, an id that is not in the dictionary throws
            // KeyNotFoundException.
            _tabs[id].Caption = newCaption;
        }

        public void ExpandTab(int id)
        {
            _tabs[id].ExpandTab();
        }

        public void CollapseTab(int id)
        {
            _tabs[id].CollapseTab();
        }

        /// <summary>
        /// Reassigns component to expand from specified tab
        /// </summary>
        public void SetControl(int id, Control childControl)
        {
            // The element keeps its id and its place in the stack; only the inner control is
            // replaced.
            _tabs[id].ChildComponent = childControl;
        }



        
        /// <summary>
        /// Constructor
        /// </summary>
        public SliderTabControl()
        {
            InitializeComponent();
        }




        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SliderTabControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Gainsboro;
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.MinimumSize = new System.Drawing.Size(200, 50);
            this.Name = "SliderTabControl";
            this.Size = new System.Drawing.Size(196, 146);
            this.ResumeLayout(false);

        }
        #endregion


        
    }
}
