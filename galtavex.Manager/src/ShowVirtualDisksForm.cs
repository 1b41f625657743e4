/*
 * Lists the virtual disks of every VM on one host in a grid, and fills in each disk's used size as
 * it arrives. Load fetches the VM list, then runs one task per VM. Each task reads that VM's disk
 * paths and VHD info, adds one row per disk and tags the row with its VMInfo and
 * VirtualHardDiskInfo. CellPainting and the edit and inspect handlers read that tag back. A
 * watermarked search box filters rows by cell text, with _userTyped and _suppressTextChanged tying
 * its Enter, Leave and TextChanged handlers together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Properties;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.Manager.Plugins;
using log4net;
#pragma warning disable 1591

namespace LorreTro.Manager
{
    /// <summary>
    /// Lists the virtual disks of every VM on one host and hands edit and inspect of the selected
    /// disk to the plugin.
    /// </summary>
    public class ShowVirtualDisksForm : Form
    {
        private readonly Host _host;
        private readonly IHyperVManager _hyperVManager;
        private readonly IPlugin _hyperVPlugin;
        private readonly Bitmap _virtualDiskBitmap;

        private Font _normalFont;
        private Font _watermarkFont;
        private Color _normalForeColor;
        private Color _watermarkForeColor;
        /// <summary>
        /// True only while the search box holds non-whitespace text typed by the user. It decides
        /// whether FilterRow filters at all and whether Leave restores the watermark.
        /// </summary>
        private bool _userTyped;
        /// <summary>
        /// Set only around the handlers' own Text assignments, so searchTb_TextChanged ignores
        /// those changes.
        /// </summary>
        private bool _suppressTextChanged;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Button editButton;
        private Button inspectButton;
        private TextBox searchTb;
        private DataGridView virtualDisksList;
        private DataGridViewTextBoxColumn virtualDiskColumn;
        private DataGridViewTextBoxColumn virtualMachineColumn;
        private DataGridViewTextBoxColumn pathColumn;
        private DataGridViewTextBoxColumn typeColumn;
        private DataGridViewTextBoxColumn sizeColumn;
        private ContextMenuStrip virtualDisksCtxMenuStrip;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem inspectToolStripMenuItem;
        private StatusStrip statusStrip1;
        private ToolStripProgressBar loadingStatusPb;
        private ToolStripStatusLabel loadingStatusLabel;
        /// <summary>
        /// Owns the context menu strip, which is created with this container, so Dispose releases
        /// it.
        /// </summary>
        private IContainer components = null;

        public ShowVirtualDisksForm(Host host, IHyperVManager hyperVManager, IPlugin hyperVPlugin)
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it reads the designer-set font of searchTb.
            InitializeSearchTextBoxInteractivity();

            // MakeTransparent changes this bitmap in place, and every row's disk icon is drawn
            // from it.
            _virtualDiskBitmap = Resources.hd;
            // White becomes transparent so the icon blends with the selection highlight.
            _virtualDiskBitmap.MakeTransparent(Color.White);

            _host = host;
            _hyperVManager = hyperVManager;
            _hyperVPlugin = hyperVPlugin;
        }

        /// <summary>
        /// The status bar shows "Loading..." with a marquee until every per-VM task has finished,
        /// and then switches to "Ready".
        /// </summary>
        private async void ShowVirtualDisksForm_Load(object sender, EventArgs e)
        {
            Text = $@"Virtual Disks on '{_host}'";

            // The VM list must be complete before any disk lookup starts, since each VM's task
            // needs its VmId.
            var virtualMachineList = await _hyperVManager.ListAllVmInfoAsync(_host);

            // Each VM's disks load in parallel, so rows appear in the order they finish.
            // Continuations resume on the UI thread, which is where the rows are added.
            var loadVmStorageTasks = virtualMachineList.VmInfoList.Select(GetStoragePathsForVm).ToList();

            // A VM whose path lookup throws ends its task normally, so one failing VM does not
            // stop the others from being listed.
            await Task.WhenAll(loadVmStorageTasks);

            loadingStatusLabel.Text = @"Ready";
            loadingStatusPb.Visible = false;
        }

        /// <summary>
        /// For one VM, reads the disk paths, then handles the disks one after another. Each disk
        /// adds a row and starts its size lookup without waiting for it.
        /// </summary>
        private async Task GetStoragePathsForVm(VMInfo vmInfo)
        {
            IReadOnlyList<string> vhdsPaths;
            try
            {
                // GetVirtualDiskPaths is synchronous, so Task.Run keeps it off the UI thread while
                // the form stays responsive.
                vhdsPaths = await Task.Run(() => _hyperVManager.GetVirtualDiskPaths(_host, vmInfo.VmId));
            }
            catch (Exception ex)
            {
                // A VM whose disk paths cannot be read is logged and skipped.
                Log.WarnFormat("GetVirtualDiskPaths failed: {0}", ex.Message);
                Log.WarnFormat("Virtual machine: '{0}' ignored.", vmInfo.VmName);
                return;
            }
            foreach (var vhdPath in vhdsPaths)
            {
                try
                {
                    // Task.Run unwraps the task returned by GetVhdInfoAsync, so vhdInfo is the
                    // finished VirtualHardDiskInfo and not a task.
                    var vhdInfo =
                        await Task.Run(
                            () => _hyperVManager.GetVhdInfoAsync(_host, vhdPath));

                    // The Size cell first shows only the maximum size, until
                    // PopulateVirtualDiskSize replaces it.
                    var rowIndex = virtualDisksList.Rows.Add(vhdInfo.ElementName,
                        vmInfo.VmName,
                        vhdInfo.Path,
                        DiskTypeToString(vhdInfo),
                        vhdInfo.MaxInternalSize.ToPrettySize(0));

                    // A row added while a search is active is filtered straight away.
                    virtualDisksList.Rows[rowIndex].Visible =
                        FilterRow(virtualDisksList.Rows[rowIndex], searchTb.Text);

                    // Tag must be set before the next await, because CellPainting casts it on
                    // every repaint and a row still without a Tag would fail there.
                    virtualDisksList.Rows[rowIndex].Tag = new object[] {vmInfo, vhdInfo};

                    // Not awaited, so the next disk's info is read while this disk's size is still
                    // being fetched. The Size cell is updated whenever the lookup completes.
                    PopulateVirtualDiskSize(vmInfo.Host, vhdInfo.Path, rowIndex, vhdInfo.MaxInternalSize);
                }
                catch (HyperVException ex)
                {
                    // A disk whose info cannot be read is logged and skipped, and the remaining
                    // disks are still listed.
                    Log.WarnFormat("GetVhdInfoAsync failed: {0}", ex.Message);
                    Log.WarnFormat("Virtual disk: '{0}' ignored.", vhdPath);
                }
            }
        }

        /// <summary>
        /// Writes "used of maximum" text into the Size cell of row listIndex, the index that
        /// Rows.Add returned for this disk.
        /// </summary>
        private async Task PopulateVirtualDiskSize(Host host, string virtualDiskFileName, int listIndex, ulong maxInternalSize)
        {
            // Task.Run unwraps GetFileSizeAsync, and sizeOnDisk is the file size as returned for
            // the disk path on that host.
            var sizeOnDisk = await Task.Run(() => _hyperVManager.GetFileSizeAsync(host, virtualDiskFileName));

            // The text becomes, for example, "3 GB used of 40 GB".
            virtualDisksList.Rows[listIndex].Cells[sizeColumn.Index].Value =
                string.Format(CultureInfo.InvariantCulture, 
                    "{0} used of {1}", sizeOnDisk.ToPrettySize(0), maxInternalSize.ToPrettySize(0));
        }

        /// <summary>
        /// Gives the Type column its text. The two known disk types get readable names.
        /// </summary>
        private static string DiskTypeToString(VirtualHardDiskInfo vhdInfo)
        {
            switch (vhdInfo.DiskType)
            {
                case VirtualHardDiskType.DynamicallyExpanding:
                    return "Dynamically expanding";
                case VirtualHardDiskType.FixedSize:
                    return "Fixed-sized";
                default:
                    // Any other disk type shows its enum name.
                    return vhdInfo.DiskType.ToString();
            }
        }

        private void InitializeSearchTextBoxInteractivity()
        {
            // The watermark uses the designer's italic font, and typed text uses a regular copy of
            // it.
            _watermarkFont = searchTb.Font;
            // This regular font is a new object owned by the form and released in Dispose along
            // with _watermarkFont.
            _normalFont = new Font(_watermarkFont, FontStyle.Regular);

            // System colors follow the user's theme: gray for the watermark, normal window text
            // for typed input.
            _watermarkForeColor = SystemColors.GrayText;
            _normalForeColor = SystemColors.WindowText;
        }

        /// <summary>
        /// On focus, a box that still shows the watermark is cleared and switched to the regular
        /// look. Text the user typed earlier is left as it is.
        /// </summary>
        private void searchTb_Enter(object sender, EventArgs e)
        {
            if (_userTyped)
                return;

            searchTb.Font = _normalFont;
            searchTb.ForeColor = _normalForeColor;
            // The flag keeps this programmatic change from clearing _userTyped and re-running the
            // filter.
            _suppressTextChanged = true;
            searchTb.Text = @"";
            _suppressTextChanged = false;
        }

        /// <summary>
        /// Each real edit recomputes _userTyped before filtering, because FilterRow reads that
        /// flag.
        /// </summary>
        private void searchTb_TextChanged(object sender, EventArgs e)
        {
            if (_suppressTextChanged)
                return;

            // Whitespace-only input counts as not typed, so leaving the box brings the watermark
            // back.
            _userTyped = !string.IsNullOrWhiteSpace(searchTb.Text);
            searchTb_DoSearch();
        }

        /// <summary>
        /// On leaving, an empty or whitespace-only box gets the italic gray "Search..." watermark
        /// back. Typed text stays, together with its filter.
        /// </summary>
        private void searchTb_Leave(object sender, EventArgs e)
        {
            if (_userTyped)
                return;

            searchTb.Font = _watermarkFont;
            searchTb.ForeColor = _watermarkForeColor;
            // Without the flag, "Search..." would count as typed text and hide every row that does
            // not contain it.
            _suppressTextChanged = true;
            searchTb.Text = @"Search...";
            _suppressTextChanged = false;
        }

        /// <summary>
        /// Re-filters every row on each keystroke, so rows hidden earlier reappear once they match
        /// again.
        /// </summary>
        private void searchTb_DoSearch()
        {
            var searchTerm = searchTb.Text;

            // Go through all rows and apply filter.
            foreach (var rv in virtualDisksList.Rows.Cast<DataGridViewRow>())
                rv.Visible = FilterRow(rv, searchTerm);
        }

        private bool FilterRow(DataGridViewRow dataGridRow, string searchTerm)
        {
            // While the box is empty or shows the watermark, every row stays visible. Otherwise a
            // row stays visible when any cell contains the term, ignoring case. For example,
            // "vhdx" matches a path ending in ".vhdx".
            return _userTyped != true ||
                   dataGridRow.Cells.Cast<DataGridViewCell>()
                       .Any(cell => cell.Value.ToString().IndexOf(searchTerm, StringComparison.CurrentCultureIgnoreCase) != -1);
        }

        #region Edit button
        /// <summary>
        /// Also handles the context menu's Edit item. The right-click in CellMouseDown selects the
        /// row before the menu opens.
        /// </summary>
        private async void editButton_Click(object sender, EventArgs e)
        {
            // Single() relies on MultiSelect being false and on the button being enabled only when
            // exactly one row is selected.
            var selectedRow = virtualDisksList.SelectedRows.Cast<DataGridViewRow>().Single();
            // The tag holds the VMInfo at index 0 and the VirtualHardDiskInfo at index 1, as
            // stored when the row was added.
            var selectedRowTag = (object[])selectedRow.Tag;
            var selectedVmInfo = (VMInfo)selectedRowTag[0];
            var selectedVmvhdInfo = (VirtualHardDiskInfo)selectedRowTag[1];

            // The plugin receives the host, the disk path and this form as the owner window.
            await (Task<object>)_hyperVPlugin.ProcessActionAsync("ShowEditVhdDialog",
                Tuple.Create(selectedVmInfo.Host, selectedVmvhdInfo.Path, (IWin32Window)this));
        }
        #endregion

        #region Inspect button
        /// <summary>
        /// Same flow as editButton_Click, but asks the plugin for "ShowInspectVhdDialog". It also
        /// serves the context menu's Inspect item.
        /// </summary>
        private async void inspectButton_Click(object sender, EventArgs e)
        {
            var selectedRow = virtualDisksList.SelectedRows.Cast<DataGridViewRow>().Single();
            var selectedRowTag = (object[])selectedRow.Tag;
            var selectedVmInfo = (VMInfo)selectedRowTag[0];
            var selectedVmvhdInfo = (VirtualHardDiskInfo)selectedRowTag[1];

            await (Task<object>)_hyperVPlugin.ProcessActionAsync("ShowInspectVhdDialog",
                Tuple.Create(selectedVmInfo.Host, selectedVmvhdInfo.Path, (IWin32Window)this));
        }
        #endregion

        /// <summary>
        /// Enables both buttons only when exactly one row is selected, which is what Single() in
        /// the click handlers expects.
        /// </summary>
        private void virtualDisksList_SelectionChanged(object sender, EventArgs e)
        {
            editButton.Enabled = virtualDisksList.SelectedRows.Count == 1;
            inspectButton.Enabled = virtualDisksList.SelectedRows.Count == 1;
        }

        // Paints the embedded imagery for:
        //  - VM icon
        //  - VHD icon.
        private void virtualDisksList_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // The header row has no Tag, so painting falls back to the default there.
            if (e.RowIndex < 0)
            {
                // Ignore column header row
                e.Handled = false;
                return;
            }

            // Every data row carries a {VMInfo, VirtualHardDiskInfo} pair in its Tag, set when the
            // row is added.
            var tag = (object[])virtualDisksList.Rows[e.RowIndex].Tag;
            // The VM image is looked up for every data cell, including cells in columns that draw
            // no icon.
            var vmInfo = (VMInfo)tag[0];

            var vmImage = Images.GetSharedImage(vmInfo.GetVmImageKey());

            // Only the first two columns get an icon. All other cells fall through with Handled
            // left unchanged and are painted by the grid as usual.
            if (e.RowIndex >= 0 && e.ColumnIndex == virtualDiskColumn.Index)
            {
                // Paint a VHD icon into the column of choice
                e.PaintBackground(e.ClipBounds, true);
                e.PaintContent(e.ClipBounds);
                // The 16x16 icon sits at x+3, inside the 20-pixel left padding given to this
                // column.
                e.Graphics.DrawImage(_virtualDiskBitmap, e.CellBounds.X + 3, e.CellBounds.Y, 16, 16);
                // Background and content are already painted above, so Handled stops the grid from
                // painting the cell again over the icon.
                e.Handled = true;
            }
            else if (e.RowIndex >= 0 && e.ColumnIndex == virtualMachineColumn.Index)
            {
                // Paint a VM icon into the column of choice
                e.PaintBackground(e.ClipBounds, true);
                e.PaintContent(e.ClipBounds);
                // The VM icon uses the same 3-pixel offset and 16x16 size, inside this column's
                // 20-pixel padding.
                e.Graphics.DrawImage(vmImage, e.CellBounds.X + 3, e.CellBounds.Y, 16, 16);
                e.Handled = true;
            }

        }

        private void virtualDisksList_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A right-click selects the row first, so the context menu commands act on the clicked
            // row.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
                virtualDisksList.Rows[e.RowIndex].Selected = true;
        }

        #region Protected Methods
        /// <summary>
        /// Both search fonts are released on every Dispose call, before the container with the
        /// context menu and the base form are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _normalFont.Dispose();
            _watermarkFont.Dispose();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Designer layout. Both buttons start disabled. The menu items reuse the button handlers,
        /// and the row template attaches the context menu to every row. Disk and VM columns have
        /// 20-pixel left padding for the painted icons. The marquee bar runs until Load hides it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var columnHeadersCellStyle = new DataGridViewCellStyle();
            var virtualDiskCellStyle = new DataGridViewCellStyle();
            var virtualMachineCellStyle = new DataGridViewCellStyle();
            this.editButton = new Button();
            this.inspectButton = new Button();
            this.searchTb = new TextBox();
            this.virtualDisksList = new DataGridView();
            this.virtualDiskColumn = new DataGridViewTextBoxColumn();
            this.virtualMachineColumn = new DataGridViewTextBoxColumn();
            this.pathColumn = new DataGridViewTextBoxColumn();
            this.typeColumn = new DataGridViewTextBoxColumn();
            this.sizeColumn = new DataGridViewTextBoxColumn();
            this.virtualDisksCtxMenuStrip = new ContextMenuStrip(this.components);
            this.editToolStripMenuItem = new ToolStripMenuItem();
            this.inspectToolStripMenuItem = new ToolStripMenuItem();
            this.statusStrip1 = new StatusStrip();
            this.loadingStatusPb = new ToolStripProgressBar();
            this.loadingStatusLabel = new ToolStripStatusLabel();
            ((ISupportInitialize)(this.virtualDisksList)).BeginInit();
            this.virtualDisksCtxMenuStrip.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // editButton
            // 
            this.editButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.editButton.Enabled = false;
            this.editButton.Location = new Point(862, 358);
            this.editButton.Name = "editButton";
            this.editButton.Size = new Size(75, 23);
            this.editButton.TabIndex = 2;
            this.editButton.Text = "Edit...";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new EventHandler(this.editButton_Click);
            // 
            // inspectButton
            // 
            this.inspectButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.inspectButton.Enabled = false;
            this.inspectButton.Location = new Point(943, 358);
            this.inspectButton.Name = "inspectButton";
            this.inspectButton.Size = new Size(75, 23);
            this.inspectButton.TabIndex = 3;
            this.inspectButton.Text = "Inspect...";
            this.inspectButton.UseVisualStyleBackColor = true;
            this.inspectButton.Click += new EventHandler(this.inspectButton_Click);
            // 
            // searchTb
            // 
            this.searchTb.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.searchTb.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Italic, GraphicsUnit.Point, ((byte)(204)));
            this.searchTb.ForeColor = SystemColors.GrayText;
            this.searchTb.Location = new Point(8, 8);
            this.searchTb.Name = "searchTb";
            this.searchTb.Size = new Size(1010, 20);
            this.searchTb.TabIndex = 1;
            this.searchTb.Text = "Search...";
            this.searchTb.TextChanged += new EventHandler(this.searchTb_TextChanged);
            this.searchTb.Enter += new EventHandler(this.searchTb_Enter);
            this.searchTb.Leave += new EventHandler(this.searchTb_Leave);
            // 
            // virtualDisksList
            // 
            this.virtualDisksList.AllowUserToAddRows = false;
            this.virtualDisksList.AllowUserToResizeRows = false;
            this.virtualDisksList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.virtualDisksList.BackgroundColor = SystemColors.Window;
            this.virtualDisksList.CellBorderStyle = DataGridViewCellBorderStyle.None;
            this.virtualDisksList.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            columnHeadersCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            columnHeadersCellStyle.BackColor = SystemColors.Control;
            columnHeadersCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            columnHeadersCellStyle.ForeColor = SystemColors.WindowText;
            columnHeadersCellStyle.Padding = new Padding(27, 0, 0, 0);
            columnHeadersCellStyle.SelectionBackColor = SystemColors.Highlight;
            columnHeadersCellStyle.SelectionForeColor = SystemColors.HighlightText;
            columnHeadersCellStyle.WrapMode = DataGridViewTriState.True;
            this.virtualDisksList.ColumnHeadersDefaultCellStyle = columnHeadersCellStyle;
            this.virtualDisksList.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.virtualDisksList.Columns.AddRange(new DataGridViewColumn[] {
                this.virtualDiskColumn,
                this.virtualMachineColumn,
                this.pathColumn,
                this.typeColumn,
                this.sizeColumn});
            this.virtualDisksList.Location = new Point(8, 31);
            this.virtualDisksList.MultiSelect = false;
            this.virtualDisksList.Name = "virtualDisksList";
            this.virtualDisksList.ReadOnly = true;
            this.virtualDisksList.RowHeadersVisible = false;
            this.virtualDisksList.RowTemplate.ContextMenuStrip = this.virtualDisksCtxMenuStrip;
            this.virtualDisksList.RowTemplate.Height = 17;
            this.virtualDisksList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.virtualDisksList.Size = new Size(1010, 321);
            this.virtualDisksList.TabIndex = 0;
            this.virtualDisksList.CellMouseDown += new DataGridViewCellMouseEventHandler(this.virtualDisksList_CellMouseDown);
            this.virtualDisksList.CellPainting += new DataGridViewCellPaintingEventHandler(this.virtualDisksList_CellPainting);
            this.virtualDisksList.SelectionChanged += new EventHandler(this.virtualDisksList_SelectionChanged);
            // 
            // virtualDiskColumn
            // 
            virtualDiskCellStyle.Padding = new Padding(20, 0, 0, 0);
            this.virtualDiskColumn.DefaultCellStyle = virtualDiskCellStyle;
            this.virtualDiskColumn.HeaderText = "Virtual Disk";
            this.virtualDiskColumn.Name = "virtualDiskColumn";
            this.virtualDiskColumn.ReadOnly = true;
            this.virtualDiskColumn.Width = 182;
            // 
            // virtualMachineColumn
            // 
            virtualMachineCellStyle.Padding = new Padding(20, 0, 0, 0);
            this.virtualMachineColumn.DefaultCellStyle = virtualMachineCellStyle;
            this.virtualMachineColumn.HeaderText = "Virtual Machine";
            this.virtualMachineColumn.Name = "virtualMachineColumn";
            this.virtualMachineColumn.ReadOnly = true;
            this.virtualMachineColumn.Width = 150;
            // 
            // pathColumn
            // 
            this.pathColumn.HeaderText = "Path";
            this.pathColumn.Name = "pathColumn";
            this.pathColumn.ReadOnly = true;
            this.pathColumn.Width = 367;
            // 
            // typeColumn
            // 
            this.typeColumn.HeaderText = "Type";
            this.typeColumn.Name = "typeColumn";
            this.typeColumn.ReadOnly = true;
            this.typeColumn.Width = 128;
            // 
            // sizeColumn
            // 
            this.sizeColumn.HeaderText = "Size";
            this.sizeColumn.Name = "sizeColumn";
            this.sizeColumn.ReadOnly = true;
            this.sizeColumn.Width = 150;
            // 
            // virtualDisksCtxMenuStrip
            // 
            this.virtualDisksCtxMenuStrip.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.virtualDisksCtxMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.editToolStripMenuItem,
                this.inspectToolStripMenuItem});
            this.virtualDisksCtxMenuStrip.Name = "virtualDisksCtxMenuStrip";
            this.virtualDisksCtxMenuStrip.Size = new Size(119, 48);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new Size(118, 22);
            this.editToolStripMenuItem.Text = "Edit...";
            this.editToolStripMenuItem.Click += new EventHandler(this.editButton_Click);
            // 
            // inspectToolStripMenuItem
            // 
            this.inspectToolStripMenuItem.Name = "inspectToolStripMenuItem";
            this.inspectToolStripMenuItem.Size = new Size(118, 22);
            this.inspectToolStripMenuItem.Text = "Inspect...";
            this.inspectToolStripMenuItem.Click += new EventHandler(this.inspectButton_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
                this.loadingStatusLabel,
                this.loadingStatusPb});
            this.statusStrip1.Location = new Point(0, 388);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(1026, 22);
            this.statusStrip1.TabIndex = 5;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // loadingStatusPb
            // 
            this.loadingStatusPb.Name = "loadingStatusPb";
            this.loadingStatusPb.Size = new Size(100, 16);
            this.loadingStatusPb.Style = ProgressBarStyle.Marquee;
            // 
            // loadingStatusLabel
            // 
            this.loadingStatusLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.loadingStatusLabel.Name = "loadingStatusLabel";
            this.loadingStatusLabel.Size = new Size(54, 17);
            this.loadingStatusLabel.Text = "Loading...";
            // 
            // ShowVirtualDisksForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1026, 410);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.virtualDisksList);
            this.Controls.Add(this.searchTb);
            this.Controls.Add(this.inspectButton);
            this.Controls.Add(this.editButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(640, 350);
            this.Name = "ShowVirtualDisksForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Virtual Disks on '[Host]'";
            this.Load += new EventHandler(this.ShowVirtualDisksForm_Load);
            ((ISupportInitialize)(this.virtualDisksList)).EndInit();
            this.virtualDisksCtxMenuStrip.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
