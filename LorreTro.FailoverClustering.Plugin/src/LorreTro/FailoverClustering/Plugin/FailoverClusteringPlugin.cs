/*
 * A user-control plugin that shows the physical disks of the selected cluster and, for a chosen
 * disk, its volumes. OnObjectChanged and the Refresh button both lead to RefreshList. RefreshList
 * asks HyperVManager for the disks, adds one row per disk to the upper list and stores the disk in
 * each row's Tag. The selection handler reads that Tag to fill the lower list. When the selection
 * is not a Cluster, the lists and toolbar are hidden and only the notice label is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.UI;

using log4net;

namespace LorreTro.FailoverClustering.Plugin
{
	[PluginAppliesTo(typeof(Cluster), typeof(Cluster) )]
	public class FailoverClusteringPlugin : EmptyPlugin
	{
		/// <summary>
		/// One logger per type, shared by all instances, used by both error paths.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The child controls are null until InitializeComponent has created them, so it must run
		/// before any other member touches them.
		/// </summary>
		public FailoverClusteringPlugin()
		{
			this.InitializeComponent();
		}

		public override string GetName()
		{
			return "Failover Cluster Manager";
		}

		/// <summary>
		/// The base implementation runs before the refresh. isActive is passed on to it and is not
		/// otherwise read here.
		/// </summary>
		public override void OnObjectChanged(bool isActive)
		{
			base.OnObjectChanged(isActive);

			try
			{
				// Invoke runs the refresh on the thread that owns the control, so the lists are
				// only touched from the UI thread. A failure of the call itself is shown to the
				// user as well as logged.
				this.Invoke(new Action(RefreshList));
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, ProductInfo.GetProductTitle(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				Log.Error(ex);
			}
		}

		/// <summary>
		/// ShowControls(true) shows the toolbar and the split container and hides the notice label;
		/// false does the reverse.
		/// </summary>
		private void ShowControls( bool show )
		{
			foreach ( System.Windows.Forms.Control c in Controls )
			{
				c.Visible = show;
			}
			// The loop above also toggled this label, so it must be set afterwards to stay the
			// opposite of the other controls.
			labelNotCluster.Visible = !show;
		}

		private void RefreshList()
		{
			try
			{
				using ( new WaitCursor() )
				{
					// A null result means the current selection is not a Cluster, which leads to
					// the else branch.
					var cluster = this.View.GetSelected<Cluster>();
					if ( cluster != null )
					{
						ShowControls( true );
						// Both lists are cleared because the old disk selection, and with it its
						// volumes, no longer applies.
						this.listClusterDisks.Items.Clear();
						this.listClusterDiskVolumes.Items.Clear();

						// The disks are queried again on every refresh. Any exception here reaches
						// the catch below and leaves the lists as they were after clearing.
						var disks = this.HyperVManager.GetClusterDisks( cluster );
						foreach ( var disk in disks )
						{
							// The disk is kept in Tag so the selection handler can list its
							// volumes without querying again.
							var idx = listClusterDisks.Items.Add( new System.Windows.Forms.ListViewItem { Text = disk.ToString(), Tag = disk } );
							// Subitems are placed by the order they are added, not by their Name.
							// State, OwnerNode and Capacity therefore land under the Status,
							// OwnerNode and Capacity columns that follow Name.
							var stateCol = new System.Windows.Forms.ListViewItem.ListViewSubItem { Name = "State", Text = disk.State.ToString() };
							idx.SubItems.Add( stateCol );
							var ownerNodeCol = new System.Windows.Forms.ListViewItem.ListViewSubItem { Name = "OwnerNode", Text = disk.OwnerNode };
							idx.SubItems.Add( ownerNodeCol );
							// A capacity of zero or less is shown as "Unknown".
							var capacityCol = new System.Windows.Forms.ListViewItem.ListViewSubItem { Name = "Capacity", Text = disk.Capacity > 0 ? Extensions.ToPrettySize( disk.Capacity, 0 ) : "Unknown" };
							idx.SubItems.Add( capacityCol );
						}
					}
					else
					{
						// ShowControls(true) makes the toolbar visible again, since it is one of
						// Controls.
						this.toolStrip1.Visible = false;
						ShowControls( false );
					}
				}
			}
			catch ( Exception ex )
			{
				// Refresh errors are only logged, never shown.
				Log.Error( ex );
			}
		}

		private void toolStripButtonRefresh_Click( object sender, EventArgs e )
		{
			this.RefreshList();
		}

		private void listClusterDisks_SelectedIndexChanged( object sender, EventArgs e )
		{
			// With MultiSelect off, at most one item can be selected. When the selection becomes
			// empty, the volume list keeps its current rows.
			if ( this.listClusterDisks.SelectedItems.Count > 0 )
			{
				this.listClusterDiskVolumes.Items.Clear();

				// An item whose Tag is not a PhysicalDiskInfo leaves the volume list empty.
				var disk = this.listClusterDisks.SelectedItems[0].Tag as PhysicalDiskInfo;
				if ( disk != null )
				{
					foreach ( var volume in disk.Volumes )
					{
						var idx = this.listClusterDiskVolumes.Items.Add( new System.Windows.Forms.ListViewItem { Text = volume.ToString(), Tag = volume } );
						// Gives "Friendly (path)" when a friendly name exists, otherwise the bare
						// path. A null path becomes empty.
						var pathCol = new System.Windows.Forms.ListViewItem.ListViewSubItem { Name = "VolumePath", Text = !string.IsNullOrEmpty( volume.FriendlyVolumeName ) ? string.Format( "{0} ({1})", volume.FriendlyVolumeName, volume.Path ?? string.Empty ) : volume.Path ?? string.Empty };
						idx.SubItems.Add( pathCol );
						// The volume's sizes are in MB.
						var infoCol = new System.Windows.Forms.ListViewItem.ListViewSubItem { Name = "DiskInfo", Text = string.Format( "{0} {1} free of {2}", volume.FileSystem, (volume.FreeSpace * 1048576).ToPrettySize(0), (volume.Size * 1048576).ToPrettySize(0) ) };
						idx.SubItems.Add( infoCol );
					}
				}
			}
		}

		/// <summary>
		/// Owned components are released only on an explicit dispose, not from a finalizer.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager( typeof( FailoverClusteringPlugin ) );
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripButtonRefresh = new System.Windows.Forms.ToolStripButton();
			this.listClusterDisks = new System.Windows.Forms.ListView();
			this.DiskName = new System.Windows.Forms.ColumnHeader();
			this.Status = new System.Windows.Forms.ColumnHeader();
			this.OwnerNode = new System.Windows.Forms.ColumnHeader();
			this.Capacity = new System.Windows.Forms.ColumnHeader();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.listClusterDiskVolumes = new System.Windows.Forms.ListView();
			this.VolumeLabel = new System.Windows.Forms.ColumnHeader();
			this.VolumePath = new System.Windows.Forms.ColumnHeader();
			this.DiskInfo = new System.Windows.Forms.ColumnHeader();
			this.labelNotCluster = new System.Windows.Forms.Label();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonRefresh} );
			this.toolStrip1.Location = new System.Drawing.Point( 0, 0 );
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size( 580, 25);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolStripButtonRefresh
			// 
			this.toolStripButtonRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.toolStripButtonRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonRefresh.Name = "toolStripButtonRefresh";
			this.toolStripButtonRefresh.Size = new System.Drawing.Size( 50, 22 );
			this.toolStripButtonRefresh.Text = "Refresh";
			this.toolStripButtonRefresh.Click += new System.EventHandler( this.toolStripButtonRefresh_Click );
			// 
			// listClusterDisks
			// 
			this.listClusterDisks.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.DiskName,
            this.Status,
            this.OwnerNode,
            this.Capacity} );
			this.listClusterDisks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listClusterDisks.FullRowSelect = true;
			this.listClusterDisks.HideSelection = false;
			this.listClusterDisks.Location = new System.Drawing.Point( 0, 0 );
			this.listClusterDisks.MultiSelect = false;
			this.listClusterDisks.Name = "listClusterDisks";
			this.listClusterDisks.Size = new System.Drawing.Size( 580, 235);
			this.listClusterDisks.TabIndex = 2;
			this.listClusterDisks.UseCompatibleStateImageBehavior = false;
			this.listClusterDisks.View = System.Windows.Forms.View.Details;
			this.listClusterDisks.SelectedIndexChanged += new System.EventHandler( this.listClusterDisks_SelectedIndexChanged );
			// 
			// DiskName
			// 
			this.DiskName.Text = "Name";
			this.DiskName.Width = 180;
			// 
			// Status
			// 
			this.Status.Text = "Status";
			this.Status.Width = 100;
			// 
			// OwnerNode
			// 
			this.OwnerNode.Text = "OwnerNode";
			this.OwnerNode.Width = 160;
			// 
			// Capacity
			// 
			this.Capacity.Text = "Capacity";
			this.Capacity.Width = 100;
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point( 0, 25);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add( this.listClusterDisks );
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.AutoScroll = true;
			this.splitContainer1.Panel2.AutoScrollMinSize = new System.Drawing.Size( 500, 270);
			this.splitContainer1.Panel2.Controls.Add( this.listClusterDiskVolumes );
			this.splitContainer1.Size = new System.Drawing.Size( 580, 538);
			this.splitContainer1.SplitterDistance = 235;
			this.splitContainer1.TabIndex = 3;
			// 
			// listClusterDiskVolumes
			// 
			this.listClusterDiskVolumes.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.VolumeLabel,
            this.VolumePath,
            this.DiskInfo} );
			this.listClusterDiskVolumes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listClusterDiskVolumes.FullRowSelect = true;
			this.listClusterDiskVolumes.HideSelection = false;
			this.listClusterDiskVolumes.Location = new System.Drawing.Point( 0, 0 );
			this.listClusterDiskVolumes.MultiSelect = false;
			this.listClusterDiskVolumes.Name = "listClusterDiskVolumes";
			this.listClusterDiskVolumes.Size = new System.Drawing.Size( 580, 299);
			this.listClusterDiskVolumes.TabIndex = 0;
			this.listClusterDiskVolumes.UseCompatibleStateImageBehavior = false;
			this.listClusterDiskVolumes.View = System.Windows.Forms.View.Details;
			// 
			// VolumeLabel
			// 
			this.VolumeLabel.Text = "Volume Label";
			this.VolumeLabel.Width = 120;
			// 
			// VolumePath
			// 
			this.VolumePath.Text = "Volume Path";
			this.VolumePath.Width = 250;
			// 
			// DiskInfo
			// 
			this.DiskInfo.Text = "Disk Info";
			this.DiskInfo.Width = 180;
			// 
			// labelNotCluster
			// 
			this.labelNotCluster.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelNotCluster.Location = new System.Drawing.Point( 0, 0 );
			this.labelNotCluster.Name = "labelNotCluster";
			this.labelNotCluster.Size = new System.Drawing.Size( 580, 563);
			this.labelNotCluster.TabIndex = 11;
			this.labelNotCluster.Text = "Failover cluster plugin can be used in the context of the cluster.";
			this.labelNotCluster.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// FailoverClusteringPlugin
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.Controls.Add( this.splitContainer1 );
			this.Controls.Add( this.toolStrip1 );
			this.Controls.Add( this.labelNotCluster );
			this.Name = "FailoverClusteringPlugin";
			this.Size = new System.Drawing.Size( 580, 563);
			this.toolStrip1.ResumeLayout( false );
			this.toolStrip1.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout( false );
			this.splitContainer1.Panel2.ResumeLayout( false );
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout( false );
			this.ResumeLayout( false );
			this.PerformLayout();

		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton toolStripButtonRefresh;
		/// <summary>
		/// Each row's Tag holds the PhysicalDiskInfo it was built from.
		/// </summary>
		private System.Windows.Forms.ListView listClusterDisks;
		private System.Windows.Forms.ColumnHeader DiskName;
		private System.Windows.Forms.ColumnHeader Status;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.Label labelNotCluster;
		private System.Windows.Forms.ColumnHeader OwnerNode;
		private System.Windows.Forms.ColumnHeader Capacity;
		/// <summary>
		/// Each row's Tag holds the volume object it was built from. This list is filled only by
		/// the disk selection handler.
		/// </summary>
		private System.Windows.Forms.ListView listClusterDiskVolumes;
		private System.Windows.Forms.ColumnHeader VolumeLabel;
		private System.Windows.Forms.ColumnHeader VolumePath;
		private System.Windows.Forms.ColumnHeader DiskInfo;
		#endregion
	}
}
