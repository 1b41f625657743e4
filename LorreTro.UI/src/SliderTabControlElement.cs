/*
 * A collapsible WinForms panel: a clickable header with an arrow and a caption sits above a panel
 * that holds one child control. Setting ChildComponent places the child, and a null child disables
 * expanding. Clicks on the header, arrow or caption, and the public ExpandTab and CollapseTab, go
 * through InvertTabState. That method flips between Collapsed and Expanded, resizes the control,
 * then raises OnTabStateChanged. SetComponentsHeight runs on every paint and whenever
 * ComponentPanel resizes, and sets the arrow image and heights again from the current state.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using LorreTro.UI.Properties ;

namespace LorreTro.UI
{
	/// <summary>
	/// Collapsible tab element with a header and a contained control.
	/// </summary>
	class SliderTabControlElement : UserControl
	{

		#region Enum type
		/// <summary>
		/// Enumeration defines tab states.
		/// </summary>
		public enum TabExpandState : byte
		{
			/// <summary>
			/// Tab is in the expanding state.
			/// </summary>
			Expanded,
			/// <summary>
			/// Tab is in the collapsing state.
			/// </summary>
			Collapsed,
			/// <summary>
			/// Tab expanding is disabled.
			/// </summary>
			ExpandDisabled
		}
		#endregion

		#region Constants
		/// <summary>
		/// X-dimension space between panel and control borders
		/// </summary>
		const int XControlOffset=8;
		/// <summary>
		/// Y-dimension space between panel and control borders
		/// </summary>
		const int YControlOffset=8;


		/// <summary>
		/// ComponentPanel takes this height when the child docks Fill, because such a child has no
		/// height of its own to follow. The designer also uses it as the default width.
		/// </summary>
		private const int DefaultComponentTabHeight = 200;
		#endregion

		#region Variables
		/// <summary>
		/// Arrow state changed delegate
		/// </summary>
		/// <param name="arrowState">New tab state</param>
		public delegate void ArrowStateChanged(TabExpandState arrowState);

		/// <summary>
		/// Child component
		/// </summary>
		private Control _childComponent;
		#endregion

		private Panel HeaderPanel;
		private Label TabCaption;
		private Panel ArrowPanel;
		private Panel ComponentPanel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		

		#region Constructors

		/// <summary>
		/// Create a tab page without adding components.
		/// </summary>
		public SliderTabControlElement() : this(null, "")
		{
		}

		/// <summary>
		/// Create a tab page and add a contained control.
		/// </summary>
		/// <param name="component">Main control of tab</param>
		/// <param name="tabName">Name of the tab</param>
		public SliderTabControlElement(Control component, string tabName) : this(component, tabName, false)
			{
			}

		/// <summary>
		/// When true, the child sits at (8,8) inside 8 px of padding, and the expanded panel height
		/// adds 16 for the top and bottom margins.
		/// </summary>
		public bool ShowBorder = false;

		/// <summary>
		/// Create a tab page and add a contained control.
		/// </summary>
		/// <param name="component">Main control of tab</param>
		/// <param name="tabName">Name of the tab</param>
		/// <param name="separateChild">Set this parameter to "true" to add padding around contained control</param>
		public SliderTabControlElement(Control component, string tabName, bool separateChild)
		{
			// Must run first, because every later line touches panels that it creates.
			InitializeComponent();

			this.ShowBorder = separateChild;
			this.ArrowPanel.Size = new Size(14, 14);
			this.m_TabState = TabExpandState.Collapsed;
			TabCaption.Text = tabName;
			// This comes after ShowBorder is assigned because ShowComponent reads ShowBorder to
			// choose where to place the child.
			ChildComponent = component;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Set or get main owned  control.
		/// </summary>
		internal Control ChildComponent
		{
			set
			{
				_childComponent = value;
				// Assigning the child rebuilds ComponentPanel right away and resets the state to
				// Collapsed, or to ExpandDisabled when the value is null.
				ShowComponent();
			}
			get
			{
				return _childComponent;
			}
		}

		/// <summary>
		/// Set or get label caption
		/// </summary>
		public string Caption
		{
			get
			{
				return TabCaption.Text;
			}
			set
			{
				TabCaption.Text=value;
			}
		}

		#endregion

		#region Events Definition

		/// <summary>
		/// On control state changed event
		/// </summary>
		public event ArrowStateChanged OnTabStateChanged;


		#endregion

		private System.ComponentModel.IContainer components = null;

		#region Variables

		#region m_TabState

		/// <summary>
		/// Maintains actual tab state, for change state of tab use
		/// InvertTabState() method except initialization
		/// </summary>
		private TabExpandState m_TabState = TabExpandState.Collapsed;

		#endregion

		#endregion
		/// <summary>
		/// Show child component
		/// </summary>
		private void ShowComponent()
		{
			// Removes any previous child so the panel holds at most one control.
			ComponentPanel.Controls.Clear();

			if(null==_childComponent)
			{
				// With no child, SetComponentsHeight hides the arrow and InvertTabState ignores
				// clicks.
				m_TabState = TabExpandState.ExpandDisabled;
			}
			else
			{
				m_TabState = TabExpandState.Collapsed;
				if (!ShowBorder)
				{
					ComponentPanel.Controls.Add(_childComponent);
					_childComponent.Location=new Point(0,0);
					this.Height = ComponentPanel.Height + HeaderPanel.Height;
				}
				else
				{
					ComponentPanel.Controls.Add(_childComponent);
					_childComponent.Location=new Point(XControlOffset,YControlOffset);
					this.Height = ComponentPanel.Height + HeaderPanel.Height;
					// Padding of 8 matches XControlOffset and YControlOffset.
					ComponentPanel.Padding = new Padding(8);
				}
			}

			ComponentPanel.SizeChanged += new EventHandler(ComponentPanel_SizeChanged);
			if (ChildComponent != null) ChildComponent.SizeChanged += new EventHandler(ChildComponent_SizeChanged);
		}

		private void ChildComponent_SizeChanged(object sender, EventArgs e)
		{
			// Follows the child's height only while expanded. The resulting panel resize then
			// reaches SetComponentsHeight, which adds the border margin if ShowBorder is set.
			if (m_TabState == TabExpandState.Expanded) ComponentPanel.Height = ChildComponent.Height;
		}

		private void ComponentPanel_SizeChanged(object sender, EventArgs e)
		{
			this.SetComponentsHeight();
		}

		/// <summary>
		/// Raise state changed event
		/// </summary>
		private void RaiseTheOnTabStateChangedEvent()
		{

			if(null != OnTabStateChanged)
			{
				// Passes the state already updated by InvertTabState, so handlers see the new
				// state.
				OnTabStateChanged(m_TabState);
			}
		}

		/// <summary>
		/// Update component heights before painting.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// Recomputing on every paint keeps heights in step with state changes and with child
			// resizes that happened while collapsed.
			SetComponentsHeight();
			base.OnPaint(e);
		}

		private void SetComponentsHeight()
		{
			switch (m_TabState)
			{
				case TabExpandState.Collapsed:
					ArrowPanel.BackgroundImage = Resources.arrow_down;
					ArrowPanel.Visible = true;
					this.Height = HeaderPanel.Height;
					break;
				case TabExpandState.Expanded:
					ArrowPanel.BackgroundImage = Resources.arrow_up;
					ArrowPanel.Visible = true;
					if (ChildComponent.Dock == DockStyle.Fill)
					{
						ComponentPanel.Height = DefaultComponentTabHeight;
					}
					else
					{
						// The handler is detached so that setting the height here does not
						// re-enter SetComponentsHeight through ComponentPanel_SizeChanged. It is
						// reattached below.
						ComponentPanel.SizeChanged -= new EventHandler(ComponentPanel_SizeChanged);
						if (!ShowBorder)
						{
							ComponentPanel.Height = ChildComponent.Height;
						}
						else
						{
							// Example: a 100 px child with ShowBorder gives a 116 px panel.
							ComponentPanel.Height = ChildComponent.Height + 16;
						}
						ComponentPanel.SizeChanged += new EventHandler(ComponentPanel_SizeChanged);
					}

					// With a 27 px header and that 116 px panel, the control becomes 143 px tall.
					this.Height = ComponentPanel.Height + HeaderPanel.Height;
					break;
				case TabExpandState.ExpandDisabled:
					ArrowPanel.BackgroundImage = null;
					// A disabled tab shows only its header and no arrow.
					this.Height = HeaderPanel.Height;
					ArrowPanel.Visible = false;
					break;
				default:
					break;
			}
		}

		#region Events Handlers

		/// <summary>
		/// Handle Mouse Click event
		/// Invert Tab State
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HeaderPanel_Click(object sender, EventArgs e)
		{
			// change button state
			InvertTabState();
		}

		/// <summary>
		/// Invert tab state and raise events to notify other objects
		/// </summary>
		private void InvertTabState()
		{
			switch( m_TabState )
			{
				case TabExpandState.Expanded:
					m_TabState = TabExpandState.Collapsed;
					Application.UseWaitCursor = true;
					// Only the outer height shrinks, so ComponentPanel keeps its size for the next
					// expand.
					this.Height = this.HeaderPanel.Height;
					
					Application.UseWaitCursor = false;
					break;
				case TabExpandState.Collapsed:
					ComponentPanel.SizeChanged -= new EventHandler(ComponentPanel_SizeChanged);
					m_TabState = TabExpandState.Expanded;
					Application.UseWaitCursor = true;
					// The handler is detached during this assignment. When SetComponentsHeight
					// next runs, for example from OnPaint, it replaces this value using the
					// ShowBorder rule.
					ComponentPanel.Height = ChildComponent.Height + 16 + HeaderPanel.Height;
					ComponentPanel.Invalidate();
					ComponentPanel.SizeChanged += new EventHandler(ComponentPanel_SizeChanged);

					// Header height plus child height plus the 16 px margin.
					this.tableLayoutPanel1.Height = this.HeaderPanel.Height + ChildComponent.Height + 16;

					Application.UseWaitCursor = false;
					break;
				default:
					// ExpandDisabled returns here, so no state-changed event is raised.
					return;
			}
			// Raised only after the state and heights have changed.
			RaiseTheOnTabStateChangedEvent();
		}

		#endregion

		private void ArrowPanel_Click(object sender, EventArgs e)
		{
			InvertTabState();
		}

		private void TabCaption_Click(object sender, EventArgs e)
		{
			InvertTabState();
		}

		public void ExpandTab()
		{
			// Acts only from Collapsed. The call does nothing when the tab is already expanded or
			// has no child.
			if (m_TabState == TabExpandState.Collapsed && m_TabState != TabExpandState.ExpandDisabled) InvertTabState();
		}

		public void CollapseTab()
		{
			// Does nothing unless the tab is expanded.
			if (m_TabState == TabExpandState.Expanded) InvertTabState();
		}




		protected override void Dispose( bool disposing )
		{
			// Disposes the components container only when disposing managed resources and it
			// exists, then defers to the base class.
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		

		/// <summary>
		/// Builds a one-column table with two rows: the header in a fixed 27 px row and
		/// ComponentPanel in a row that fills the remaining height.
		/// </summary>
		private void InitializeComponent()
		{
			this.ComponentPanel = new System.Windows.Forms.Panel();
			this.HeaderPanel = new System.Windows.Forms.Panel();
			this.ArrowPanel = new System.Windows.Forms.Panel();
			this.TabCaption = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.HeaderPanel.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ComponentPanel
			// 
			this.ComponentPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
			this.ComponentPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.ComponentPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.ComponentPanel.Location = new System.Drawing.Point(0, 27);
			this.ComponentPanel.Margin = new System.Windows.Forms.Padding(0);
			this.ComponentPanel.Name = "ComponentPanel";
			this.ComponentPanel.Size = new System.Drawing.Size(DefaultComponentTabHeight, 0);
			this.ComponentPanel.TabIndex = 1;
			// 
			// HeaderPanel
			// 
			this.HeaderPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.HeaderPanel.BackgroundImage = global::LorreTro.UI.Properties.Resources.HeaderBackground;
			this.HeaderPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.HeaderPanel.Controls.Add(this.ArrowPanel);
			this.HeaderPanel.Controls.Add(this.TabCaption);
			this.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
			this.HeaderPanel.Margin = new System.Windows.Forms.Padding(0);
			this.HeaderPanel.MinimumSize = new System.Drawing.Size(DefaultComponentTabHeight, 25);
			this.HeaderPanel.Name = "HeaderPanel";
			this.HeaderPanel.Size = new System.Drawing.Size(DefaultComponentTabHeight, 27);
			this.HeaderPanel.TabIndex = 1;
			this.HeaderPanel.Click += new System.EventHandler(this.HeaderPanel_Click);
			// 
			// ArrowPanel
			// 
			this.ArrowPanel.BackColor = System.Drawing.Color.Transparent;
			this.ArrowPanel.Location = new System.Drawing.Point(10, 6);
			this.ArrowPanel.Name = "ArrowPanel";
			this.ArrowPanel.Size = new System.Drawing.Size(14, 14);
			this.ArrowPanel.TabIndex = 1;
			this.ArrowPanel.Click += new System.EventHandler(this.ArrowPanel_Click);
			// 
			// TabCaption
			// 
			this.TabCaption.AutoSize = true;
			this.TabCaption.BackColor = System.Drawing.Color.Transparent;
			this.TabCaption.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.TabCaption.Location = new System.Drawing.Point(33, 5);
			this.TabCaption.Name = "TabCaption";
			this.TabCaption.Size = new System.Drawing.Size(50, 13);
			this.TabCaption.TabIndex = 0;
			this.TabCaption.Text = "Caption";
			this.TabCaption.Click += new System.EventHandler(this.TabCaption_Click);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.HeaderPanel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.ComponentPanel, 0, 1);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(DefaultComponentTabHeight, 41);
			this.tableLayoutPanel1.TabIndex = 2;
			// 
			// SliderTabControlElement
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.MinimumSize = new System.Drawing.Size(DefaultComponentTabHeight, 26);
			this.Name = "SliderTabControlElement";
			this.Size = new System.Drawing.Size(DefaultComponentTabHeight, 41);
			this.Tag = "m_AdrdNavigationControl";
			this.HeaderPanel.ResumeLayout(false);
			this.HeaderPanel.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// Get current tab state
		/// </summary>
		public TabExpandState ArrowState
		{
			get
			{
				// Read-only to callers. The state changes only through ShowComponent and
				// InvertTabState.
				return m_TabState;
			}
			private set
			{
				m_TabState = value;
			}
		}
	}
}
