// Stands in for DevExpress.XtraGrid.Views.Grid.GridView: the rows of the GridControl's DataSource in
// a DataGridView. A row handle is the row's place on screen (after sorting and the find panel's
// filter); the list source index is its place in the DataSource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle
    {
        CellFocus,
        RowFocus,
        RowFullFocus,
        None
    }

    public class GridOptionsBehavior
    {
        public bool AutoExpandAllGroups { get; set; }

        /// <summary>Kept; the stand-in's cells are never edited in place.</summary>
        public bool Editable { get; set; } = true;

        public bool ReadOnly { get; set; }
    }

    public class GridOptionsSelection
    {
        private bool _multiSelect;

        internal event EventHandler Changed;

        public bool MultiSelect
        {
            get => _multiSelect;
            set { _multiSelect = value; Changed?.Invoke(this, EventArgs.Empty); }
        }
    }

    public class GridOptionsView
    {
        private bool _showIndicator = true;
        private bool _columnAutoWidth = true;

        internal event EventHandler Changed;

        /// <summary>Kept; the stand-in does not group rows.</summary>
        public bool ShowGroupPanel { get; set; } = true;

        /// <summary>Shows the row headers at the left.</summary>
        public bool ShowIndicator
        {
            get => _showIndicator;
            set { _showIndicator = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>Stretches the columns (all but fixed-width ones) to fill the grid's width.</summary>
        public bool ColumnAutoWidth
        {
            get => _columnAutoWidth;
            set { _columnAutoWidth = value; Changed?.Invoke(this, EventArgs.Empty); }
        }
    }

    /// <summary>Lets the handler choose the editor that shows one cell.</summary>
    public class CustomRowCellEditEventArgs : EventArgs
    {
        public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, object cellValue, RepositoryItem repositoryItem)
        {
            RowHandle = rowHandle;
            Column = column;
            CellValue = cellValue;
            RepositoryItem = repositoryItem;
        }

        public int RowHandle { get; }

        public GridColumn Column { get; }

        public object CellValue { get; }

        public RepositoryItem RepositoryItem { get; set; }
    }

    public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);

    public class GridView : BaseView
    {
        private sealed class RowEntry
        {
            public int Source;
            public object Row;
            public object[] Values;
            public string[] Texts;
        }

        /// <summary>The DataGridView the rows are shown in; Enter goes to the view's KeyDown rather than moving down.</summary>
        private sealed class GridTable : DataGridView
        {
            internal Action<KeyEventArgs> EnterKey;

            public GridTable()
            {
                DoubleBuffered = true;
            }

            protected override bool ProcessDialogKey(Keys keyData)
            {
                if ((keyData & Keys.KeyCode) == Keys.Enter)
                {
                    EnterKey?.Invoke(new KeyEventArgs(keyData));
                    return true;
                }
                return base.ProcessDialogKey(keyData);
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter)
                {
                    EnterKey?.Invoke(e);
                    e.Handled = true;
                    return;
                }
                base.OnKeyDown(e);
            }
        }

        private readonly GridTable _table;
        private readonly Panel _findPanel;
        private readonly TextBox _findBox;
        private GridControl _host;
        private IList _list = new ArrayList();
        private object _boundList;
        private List<RowEntry> _rows = new List<RowEntry>();
        private Dictionary<int, int> _handleBySource = new Dictionary<int, int>();
        private int _focusedHandle = GridControl.InvalidRowHandle;
        private GridColumn _sortColumn;
        private ListSortDirection _sortDirection = ListSortDirection.Ascending;
        private int _initCount;
        private int _updateCount;
        private bool _columnsDirty = true;
        private bool _rowsDirty;
        private bool _refreshing;
        private bool _syncingTable;
        private bool _suppressFocusEvents;
        private bool _findPanelOpened;

        public GridView()
        {
            Columns = new GridColumnCollection(this);
            OptionsFind.Changed += (s, e) => UpdateFindPanel();
            OptionsSelection.Changed += (s, e) => _table.MultiSelect = OptionsSelection.MultiSelect;
            OptionsView.Changed += (s, e) => OnColumnsChanged();

            _table = new GridTable
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                AllowUserToOrderColumns = true,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                BackgroundColor = SystemColors.Window,
                BorderStyle = BorderStyle.None,
                RowHeadersWidth = 24,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None,
            };
            _table.CurrentCellChanged += Table_CurrentCellChanged;
            _table.ColumnHeaderMouseClick += Table_ColumnHeaderMouseClick;
            _table.ColumnWidthChanged += Table_ColumnWidthChanged;
            _table.CellPainting += Table_CellPainting;
            _table.CellMouseDown += (s, e) => Table_CellButton(e, false);
            _table.CellMouseClick += (s, e) => Table_CellButton(e, true);
            _table.KeyDown += Table_KeyDown;
            _table.EnterKey = e => KeyDown?.Invoke(this, e);
            _table.MouseDown += (s, e) => MouseDown?.Invoke(this,
                new MouseEventArgs(e.Button, e.Clicks, e.X + _table.Left, e.Y + _table.Top, e.Delta));
            _table.DoubleClick += (s, e) => DoubleClick?.Invoke(this, e);

            _findPanel = new Panel { Dock = DockStyle.Top, Height = 30, Visible = false };
            var findLabel = new Label { Text = "Find", AutoSize = true, Location = new Point(6, 8) };
            _findBox = new TextBox { Location = new Point(44, 4), Width = 220 };
            var clearButton = new Button { Text = "Clear", Location = new Point(270, 3), Width = 60, Height = 23 };
            _findBox.TextChanged += (s, e) => RefreshRows();
            _findBox.KeyDown += FindBox_KeyDown;
            clearButton.Click += (s, e) => _findBox.Text = string.Empty;
            _findPanel.Controls.AddRange(new Control[] { findLabel, _findBox, clearButton });
        }

        public GridColumnCollection Columns { get; }

        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();

        public ColumnViewOptionsFind OptionsFind { get; } = new ColumnViewOptionsFind();

        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();

        public GridOptionsView OptionsView { get; } = new GridOptionsView();

        /// <summary>Kept; the focused row is always drawn as a selected full row.</summary>
        public DrawFocusRectStyle FocusRectStyle { get; set; } = DrawFocusRectStyle.CellFocus;

        public event FocusedRowChangedEventHandler FocusedRowChanged;

        public event CustomColumnDataEventHandler CustomUnboundColumnData;

        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;

        public event CustomRowCellEditEventHandler CustomRowCellEdit;

        /// <summary>A key pressed in the grid; Enter comes here too instead of moving down a row.</summary>
        public event KeyEventHandler KeyDown;

        /// <summary>A mouse press in the grid, at a point of the GridControl (as CalcHitInfo takes it).</summary>
        public event MouseEventHandler MouseDown;

        public event EventHandler DoubleClick;

        public int FocusedRowHandle
        {
            get => _focusedHandle;
            set
            {
                int previous = _focusedHandle;
                _suppressFocusEvents = true;
                try
                {
                    if (IsValidHandle(value))
                    {
                        MoveTableFocus(value);
                        if (_table.Rows.Count > value)
                        {
                            _table.ClearSelection();
                            _table.Rows[value].Selected = true;
                        }
                        _focusedHandle = value;
                    }
                    else
                    {
                        if (_table.Rows.Count > 0)
                        {
                            _table.CurrentCell = null;
                            _table.ClearSelection();
                        }
                        _focusedHandle = GridControl.InvalidRowHandle;
                    }
                }
                finally
                {
                    _suppressFocusEvents = false;
                }
                if (previous != _focusedHandle)
                    FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, _focusedHandle));
            }
        }

        public int SelectedRowsCount => GetSelectedRows().Length;

        /// <summary>The handles of the selected rows, in screen order.</summary>
        public int[] GetSelectedRows()
        {
            if (_table.Rows.Count == _rows.Count && _table.Columns.Count > 0)
                return _table.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i).ToArray();
            return IsValidHandle(_focusedHandle) ? new[] { _focusedHandle } : new int[0];
        }

        /// <summary>The row object at a handle, or null for a handle of no row.</summary>
        public object GetRow(int rowHandle) => IsValidHandle(rowHandle) ? _rows[rowHandle].Row : null;

        public object GetFocusedRow() => GetRow(_focusedHandle);

        /// <summary>The handle of the row at a place of the DataSource, or InvalidRowHandle when it is not shown.</summary>
        public int GetRowHandle(int dataSourceIndex) =>
            _handleBySource.TryGetValue(dataSourceIndex, out int handle) ? handle : GridControl.InvalidRowHandle;

        /// <summary>The handle of the first row whose field holds the value, or InvalidRowHandle.</summary>
        public int LocateByValue(string fieldName, object val)
        {
            var column = Columns.ColumnByFieldName(fieldName);
            int index = column == null ? -1 : Columns.IndexOf(column);
            for (int handle = 0; handle < _rows.Count; handle++)
            {
                object value = index >= 0 ? _rows[handle].Values[index] : GetFieldValue(_rows[handle].Row, fieldName);
                if (Equals(value, val))
                    return handle;
            }
            return GridControl.InvalidRowHandle;
        }

        /// <summary>Removes the row from the DataSource (a list that can shrink) and shows the rest.</summary>
        public void DeleteRow(int rowHandle)
        {
            if (!IsValidHandle(rowHandle) || _list.IsReadOnly || _list.IsFixedSize)
                return;
            _list.RemoveAt(_rows[rowHandle].Source);
            RefreshRows();
        }

        public void SelectAll()
        {
            if (OptionsSelection.MultiSelect && _table.Rows.Count > 0)
                _table.SelectAll();
        }

        /// <summary>Reads the DataSource again and redraws every row.</summary>
        public void RefreshData() => RefreshRows();

        public void BeginDataUpdate() => _updateCount++;

        public void EndDataUpdate()
        {
            if (_updateCount > 0 && --_updateCount == 0)
                RefreshRows();
        }

        public void BeginSort() => BeginDataUpdate();

        public void EndSort() => EndDataUpdate();

        /// <summary>What lies at a point of the GridControl.</summary>
        public GridHitInfo CalcHitInfo(Point pt)
        {
            var local = new Point(pt.X - _table.Left, pt.Y - _table.Top);
            if (!_table.Visible || local.X < 0 || local.Y < 0 || local.X >= _table.Width || local.Y >= _table.Height)
                return new GridHitInfo(pt, GridHitTest.None, GridControl.InvalidRowHandle, null);
            var hit = _table.HitTest(local.X, local.Y);
            switch (hit.Type)
            {
                case DataGridViewHitTestType.Cell:
                    return new GridHitInfo(pt, GridHitTest.RowCell, hit.RowIndex, ColumnAt(hit.ColumnIndex));
                case DataGridViewHitTestType.RowHeader:
                    return new GridHitInfo(pt, GridHitTest.RowIndicator, hit.RowIndex, null);
                case DataGridViewHitTestType.ColumnHeader:
                    return new GridHitInfo(pt, GridHitTest.Column, GridControl.InvalidRowHandle, ColumnAt(hit.ColumnIndex));
            }
            for (int i = 0; i < _table.Rows.Count; i++)
            {
                var bounds = _table.GetRowDisplayRectangle(i, false);
                if (bounds.Height > 0 && local.Y >= bounds.Top && local.Y < bounds.Bottom)
                    return new GridHitInfo(pt, GridHitTest.Row, i, null);
            }
            return new GridHitInfo(pt, GridHitTest.EmptyRow, GridControl.InvalidRowHandle, null);
        }

        public override void BeginInit() => _initCount++;

        public override void EndInit()
        {
            if (_initCount > 0 && --_initCount == 0)
                RefreshRows();
        }

        public override void SaveLayoutToXml(string xmlFile)
        {
            SyncDisplayOrder();
            var root = new XElement("GridViewLayout", new XAttribute("name", Name ?? string.Empty));
            foreach (var column in Columns)
            {
                var element = new XElement("Column",
                    new XAttribute("name", column.Name ?? string.Empty),
                    new XAttribute("fieldName", column.FieldName),
                    new XAttribute("visibleIndex", column.RawVisibleIndex),
                    new XAttribute("width", column.Width));
                if (column == _sortColumn)
                    element.Add(new XAttribute("sortOrder", _sortDirection == ListSortDirection.Ascending ? "Ascending" : "Descending"));
                root.Add(element);
            }
            new XDocument(root).Save(xmlFile);
        }

        public override void RestoreLayoutFromXml(string xmlFile)
        {
            var root = XDocument.Load(xmlFile).Root;
            if (root == null)
                return;
            BeginDataUpdate();
            try
            {
                var placed = new List<KeyValuePair<GridColumn, int>>();
                foreach (var element in root.Elements("Column"))
                {
                    string name = (string)element.Attribute("name");
                    string fieldName = (string)element.Attribute("fieldName");
                    var column = Columns.FirstOrDefault(c => !string.IsNullOrEmpty(name) && c.Name == name)
                                 ?? Columns.FirstOrDefault(c => string.IsNullOrEmpty(name) && c.FieldName == fieldName);
                    if (column == null)
                        continue;
                    if (int.TryParse((string)element.Attribute("width"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int width) && width > 0)
                        column.SetWidthFromTable(width);
                    int.TryParse((string)element.Attribute("visibleIndex"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int visibleIndex);
                    column.RawVisibleIndex = -1;
                    if (visibleIndex >= 0)
                        placed.Add(new KeyValuePair<GridColumn, int>(column, visibleIndex));
                    string sortOrder = (string)element.Attribute("sortOrder");
                    if (sortOrder != null)
                    {
                        _sortColumn = column;
                        _sortDirection = sortOrder == "Descending" ? ListSortDirection.Descending : ListSortDirection.Ascending;
                    }
                }
                foreach (var pair in placed.OrderBy(p => p.Value))
                    SetColumnVisibleIndex(pair.Key, pair.Value);
                NormalizeVisibleIndexes();
                _columnsDirty = true;
            }
            finally
            {
                EndDataUpdate();
            }
        }

        internal override void AttachTo(GridControl control)
        {
            _host = control;
            control.Controls.Add(_table);
            control.Controls.Add(_findPanel);
            UpdateFindPanel();
            OnDataSourceChanged();
        }

        internal override void DetachFrom(GridControl control)
        {
            control.Controls.Remove(_findPanel);
            control.Controls.Remove(_table);
            if (_host == control)
                _host = null;
            Bind(null);
        }

        internal override void OnDataSourceChanged()
        {
            Bind(_host?.DataSource);
            if (Columns.Count == 0)
                PopulateColumns();
            RefreshRows();
        }

        internal override void ForceInitializeCore() => RefreshRows();

        internal void OnColumnsChanged()
        {
            NormalizeVisibleIndexes();
            _columnsDirty = true;
            RefreshRows();
        }

        internal void OnColumnChanged(GridColumn column)
        {
            _columnsDirty = true;
            RefreshRows();
        }

        internal void OnColumnWidthChanged(GridColumn column)
        {
            if (_syncingTable)
                return;
            _columnsDirty = true;
            RefreshRows();
        }

        /// <summary>Places the column at the index among the visible columns (moving the others on), or hides it (-1).</summary>
        internal void SetColumnVisibleIndex(GridColumn column, int index)
        {
            SyncDisplayOrder();
            var ordered = VisibleColumns().Where(c => c != column).ToList();
            column.RawVisibleIndex = -1;
            if (index >= 0)
                ordered.Insert(Math.Min(index, ordered.Count), column);
            for (int i = 0; i < ordered.Count; i++)
                ordered[i].RawVisibleIndex = i;
            _columnsDirty = true;
            RefreshRows();
        }

        /// <summary>Reads back the column order the user dragged the headers into.</summary>
        internal void SyncDisplayOrder()
        {
            if (_syncingTable || _columnsDirty)
                return;
            foreach (DataGridViewColumn tableColumn in _table.Columns)
                if (tableColumn.Tag is GridColumn column && column.View == this)
                    column.RawVisibleIndex = tableColumn.DisplayIndex;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Bind(null);
                _table.Dispose();
                _findPanel.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool IsBusy => _initCount > 0 || _updateCount > 0 || (_host?.IsInitializing ?? false);

        private bool IsValidHandle(int handle) => handle >= 0 && handle < _rows.Count;

        private GridColumn ColumnAt(int tableColumnIndex) =>
            tableColumnIndex >= 0 && tableColumnIndex < _table.Columns.Count ? _table.Columns[tableColumnIndex].Tag as GridColumn : null;

        private IEnumerable<GridColumn> VisibleColumns() =>
            Columns.Where(c => c.RawVisibleIndex >= 0).OrderBy(c => c.RawVisibleIndex).ThenBy(c => Columns.IndexOf(c));

        private void NormalizeVisibleIndexes()
        {
            int i = 0;
            foreach (var column in VisibleColumns().ToList())
                column.RawVisibleIndex = i++;
        }

        private bool FindPanelVisible => OptionsFind.AllowFindPanel && (OptionsFind.AlwaysVisible || _findPanelOpened);

        private void UpdateFindPanel()
        {
            bool visible = FindPanelVisible;
            _findPanel.Visible = visible;
            if (!visible && _findBox.Text.Length > 0)
                _findBox.Text = string.Empty;
        }

        private void FindBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape)
                return;
            _findBox.Text = string.Empty;
            if (!OptionsFind.AlwaysVisible)
            {
                _findPanelOpened = false;
                UpdateFindPanel();
                _table.Focus();
            }
            e.Handled = true;
        }

        private void Table_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.F && OptionsFind.AllowFindPanel)
            {
                _findPanelOpened = true;
                UpdateFindPanel();
                _findBox.Focus();
                e.Handled = true;
                return;
            }
            KeyDown?.Invoke(this, e);
        }

        private void Bind(object source)
        {
            if (_boundList is IBindingList bindingList)
                bindingList.ListChanged -= List_Changed;
            if (_boundList is INotifyCollectionChanged notifying)
                notifying.CollectionChanged -= List_Changed;
            _boundList = null;

            switch (source)
            {
                case null:
                    _list = new ArrayList();
                    break;
                case IListSource listSource:
                    _list = listSource.GetList() ?? new ArrayList();
                    break;
                case IList list:
                    _list = list;
                    break;
                case IEnumerable enumerable when !(source is string):
                    _list = new ArrayList(enumerable.Cast<object>().ToList());
                    break;
                default:
                    _list = new ArrayList { source };
                    break;
            }

            if (_list is IBindingList newBindingList)
            {
                newBindingList.ListChanged += List_Changed;
                _boundList = _list;
            }
            else if (_list is INotifyCollectionChanged newNotifying)
            {
                newNotifying.CollectionChanged += List_Changed;
                _boundList = _list;
            }
        }

        private void List_Changed(object sender, EventArgs e) => RefreshRows();

        /// <summary>Makes a column for each property of the rows, as when a grid with no columns is bound.</summary>
        private void PopulateColumns()
        {
            PropertyDescriptorCollection properties = null;
            if (_list is ITypedList typedList)
                properties = typedList.GetItemProperties(null);
            else
            {
                var itemType = _list.GetType().GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
                    .Select(i => i.GetGenericArguments()[0]).FirstOrDefault()
                    ?? (_list.GetType().IsArray ? _list.GetType().GetElementType() : null);
                if (itemType != null && itemType != typeof(object))
                    properties = TypeDescriptor.GetProperties(itemType);
                else if (_list.Count > 0 && _list[0] != null)
                    properties = TypeDescriptor.GetProperties(_list[0]);
            }
            if (properties == null || properties.Count == 0)
                return;
            BeginDataUpdate();
            try
            {
                foreach (PropertyDescriptor property in properties)
                    if (property.IsBrowsable)
                        Columns.AddField(property.Name).Caption = property.DisplayName;
            }
            finally
            {
                _updateCount--;
            }
        }

        /// <summary>
        /// Reads every row again: values (unbound ones through CustomUnboundColumnData), the find
        /// panel's filter, the sorting, then the display texts (through CustomColumnDisplayText)
        /// into the table. The selected and focused rows stay on the same row objects.
        /// </summary>
        private void RefreshRows()
        {
            if (_table.IsHandleCreated && _table.InvokeRequired)
            {
                // A refresh asked for from another thread runs on the grid's own thread.
                _table.BeginInvoke(new MethodInvoker(RefreshRows));
                return;
            }
            if (IsBusy || _refreshing)
            {
                _rowsDirty = true;
                return;
            }
            _refreshing = true;
            int previousFocus = _focusedHandle;
            object focusedRow = GetRow(_focusedHandle);
            bool focusChanged;
            try
            {
                _rowsDirty = false;
                var selectedRows = GetSelectedRows().Select(GetRow).Where(r => r != null).ToList();
                if (_columnsDirty)
                    RebuildColumns();

                var columns = Columns.ToArray();
                var entries = new List<RowEntry>(_list.Count);
                for (int source = 0; source < _list.Count; source++)
                {
                    object row = _list[source];
                    var entry = new RowEntry { Source = source, Row = row, Values = new object[columns.Length], Texts = new string[columns.Length] };
                    for (int i = 0; i < columns.Length; i++)
                    {
                        entry.Values[i] = GetColumnValue(columns[i], source, row);
                        entry.Texts[i] = columns[i].DisplayFormat.GetDisplayText(entry.Values[i]);
                    }
                    entries.Add(entry);
                }

                string findText = FindPanelVisible ? _findBox.Text.Trim() : string.Empty;
                if (findText.Length > 0)
                {
                    var findIndexes = FindColumns().Select(c => Array.IndexOf(columns, c)).Where(i => i >= 0).ToArray();
                    entries = entries.Where(e => findIndexes.Any(i => e.Texts[i].IndexOf(findText, StringComparison.CurrentCultureIgnoreCase) >= 0)).ToList();
                }

                if (_sortColumn != null && _sortColumn.View == this)
                {
                    int index = Array.IndexOf(columns, _sortColumn);
                    Func<RowEntry, object> key;
                    if (_sortColumn.SortMode == ColumnSortMode.DisplayText)
                        key = e => e.Texts[index];
                    else if (!string.IsNullOrEmpty(_sortColumn.FieldNameSortGroup))
                        key = e => GetFieldValue(e.Row, _sortColumn.FieldNameSortGroup);
                    else
                        key = e => e.Values[index];
                    entries = (_sortDirection == ListSortDirection.Ascending
                        ? entries.OrderBy(key, ValueComparer.Instance)
                        : entries.OrderByDescending(key, ValueComparer.Instance)).ToList();
                }

                _rows = entries;
                _handleBySource = new Dictionary<int, int>(entries.Count);
                for (int handle = 0; handle < entries.Count; handle++)
                    _handleBySource[entries[handle].Source] = handle;

                FillTable(columns);
                RestoreSelection(selectedRows, focusedRow, previousFocus);
                focusChanged = previousFocus != _focusedHandle || !ReferenceEquals(focusedRow, GetRow(_focusedHandle));
            }
            finally
            {
                _refreshing = false;
            }
            if (focusChanged)
                FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previousFocus, _focusedHandle));
            if (_rowsDirty)
                RefreshRows();
        }

        private IEnumerable<GridColumn> FindColumns()
        {
            string spec = OptionsFind.FindFilterColumns;
            if (string.IsNullOrEmpty(spec) || spec.Trim() == "*")
                return VisibleColumns();
            var names = spec.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            return Columns.Where(c => names.Contains(c.FieldName));
        }

        private object GetColumnValue(GridColumn column, int source, object row)
        {
            if (column.UnboundType != UnboundColumnType.Bound)
            {
                var e = new CustomColumnDataEventArgs(column, source, row, null, true);
                CustomUnboundColumnData?.Invoke(this, e);
                return e.Value;
            }
            return GetFieldValue(row, column.FieldName);
        }

        /// <summary>The value at a field name, or a dotted path through properties and dictionary keys; null when absent.</summary>
        internal static object GetFieldValue(object row, string path)
        {
            if (row == null || string.IsNullOrEmpty(path))
                return null;
            object current = row;
            foreach (string part in path.Split('.'))
            {
                if (current == null)
                    return null;
                try
                {
                    var property = TypeDescriptor.GetProperties(current).Find(part, false);
                    if (property != null)
                        current = property.GetValue(current);
                    else if (current is IDictionary dictionary)
                        current = dictionary.Contains(part) ? dictionary[part] : null;
                    else
                    {
                        var field = current.GetType().GetField(part);
                        current = field?.GetValue(current);
                    }
                }
                catch (Exception ex) when (!(ex is OutOfMemoryException || ex is StackOverflowException))
                {
                    // A property that throws shows as an empty cell.
                    return null;
                }
            }
            return current;
        }

        private void RebuildColumns()
        {
            _columnsDirty = false;
            _syncingTable = true;
            try
            {
                _table.Rows.Clear();
                _table.Columns.Clear();
                _table.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
                foreach (var column in VisibleColumns())
                {
                    var tableColumn = new DataGridViewTextBoxColumn
                    {
                        Name = string.IsNullOrEmpty(column.Name) ? column.FieldName : column.Name,
                        HeaderText = column.OptionsColumn.ShowCaption ? column.GetCaption() : string.Empty,
                        Tag = column,
                        ReadOnly = true,
                        Width = column.Width,
                        MinimumWidth = Math.Min(column.Width, 10),
                        SortMode = column.OptionsColumn.AllowSort == DefaultBoolean.False
                            ? DataGridViewColumnSortMode.NotSortable
                            : DataGridViewColumnSortMode.Programmatic,
                        Resizable = column.OptionsColumn.AllowSize && !column.OptionsColumn.FixedWidth
                            ? DataGridViewTriState.True
                            : DataGridViewTriState.False,
                    };
                    if (column.AppearanceCell.Options.UseTextOptions)
                        tableColumn.DefaultCellStyle.Alignment = ToAlignment(column.AppearanceCell.TextOptions.HAlignment);
                    if (OptionsView.ColumnAutoWidth && !column.OptionsColumn.FixedWidth)
                    {
                        tableColumn.FillWeight = Math.Max(1, Math.Min(column.Width, 60000));
                        tableColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                    }
                    else
                        tableColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    _table.Columns.Add(tableColumn);
                }
                _table.RowHeadersVisible = OptionsView.ShowIndicator;
                _table.MultiSelect = OptionsSelection.MultiSelect;
            }
            finally
            {
                _syncingTable = false;
            }
        }

        private static DataGridViewContentAlignment ToAlignment(HorzAlignment alignment)
        {
            switch (alignment)
            {
                case HorzAlignment.Center: return DataGridViewContentAlignment.MiddleCenter;
                case HorzAlignment.Far: return DataGridViewContentAlignment.MiddleRight;
                default: return DataGridViewContentAlignment.MiddleLeft;
            }
        }

        private void FillTable(GridColumn[] columns)
        {
            _syncingTable = true;
            _suppressFocusEvents = true;
            try
            {
                int tableColumns = _table.Columns.Count;
                if (_table.Rows.Count != _rows.Count)
                {
                    _table.Rows.Clear();
                    if (_rows.Count > 0 && tableColumns > 0)
                        _table.Rows.Add(_rows.Count);
                }
                if (tableColumns == 0)
                    return;
                var indexes = new int[tableColumns];
                for (int j = 0; j < tableColumns; j++)
                    indexes[j] = Array.IndexOf(columns, (GridColumn)_table.Columns[j].Tag);
                for (int handle = 0; handle < _rows.Count; handle++)
                {
                    var entry = _rows[handle];
                    var cells = _table.Rows[handle].Cells;
                    for (int j = 0; j < tableColumns; j++)
                    {
                        int i = indexes[j];
                        string text = entry.Texts[i];
                        if (CustomColumnDisplayText != null)
                        {
                            var e = new CustomColumnDisplayTextEventArgs(columns[i], entry.Source, entry.Values[i], text);
                            CustomColumnDisplayText(this, e);
                            text = e.DisplayText ?? string.Empty;
                        }
                        cells[j].Value = text;
                        cells[j].Tag = entry.Values[i];
                    }
                }
                foreach (DataGridViewColumn tableColumn in _table.Columns)
                    tableColumn.HeaderCell.SortGlyphDirection = tableColumn.Tag == _sortColumn
                        ? (_sortDirection == ListSortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending)
                        : SortOrder.None;
            }
            finally
            {
                _syncingTable = false;
                _suppressFocusEvents = false;
            }
        }

        private int HandleOf(object row)
        {
            for (int handle = 0; handle < _rows.Count; handle++)
                if (ReferenceEquals(_rows[handle].Row, row))
                    return handle;
            for (int handle = 0; handle < _rows.Count; handle++)
                if (Equals(_rows[handle].Row, row))
                    return handle;
            return -1;
        }

        private void RestoreSelection(List<object> selectedRows, object focusedRow, int previousFocus)
        {
            int focus = GridControl.InvalidRowHandle;
            if (_rows.Count > 0)
            {
                focus = focusedRow != null ? HandleOf(focusedRow) : -1;
                if (focus < 0)
                    focus = previousFocus >= 0 ? Math.Min(previousFocus, _rows.Count - 1) : 0;
            }
            _suppressFocusEvents = true;
            try
            {
                if (_table.Rows.Count > 0)
                {
                    if (focus >= 0)
                        MoveTableFocus(focus);
                    _table.ClearSelection();
                    foreach (var row in selectedRows)
                    {
                        int handle = HandleOf(row);
                        if (handle >= 0 && (handle == focus || OptionsSelection.MultiSelect))
                            _table.Rows[handle].Selected = true;
                    }
                    if (focus >= 0 && _table.SelectedRows.Count == 0)
                        _table.Rows[focus].Selected = true;
                }
                _focusedHandle = focus;
            }
            finally
            {
                _suppressFocusEvents = false;
            }
        }

        private void MoveTableFocus(int handle)
        {
            if (handle < 0 || handle >= _table.Rows.Count || _table.Columns.Count == 0)
                return;
            var cell = _table.CurrentCell;
            if (cell == null || cell.RowIndex != handle)
                _table.CurrentCell = _table.Rows[handle].Cells[cell?.ColumnIndex ?? 0];
        }

        private void Table_CurrentCellChanged(object sender, EventArgs e)
        {
            if (_suppressFocusEvents || _refreshing)
                return;
            int handle = _table.CurrentCell?.RowIndex ?? GridControl.InvalidRowHandle;
            if (handle < 0)
                handle = GridControl.InvalidRowHandle;
            if (handle == _focusedHandle)
                return;
            int previous = _focusedHandle;
            _focusedHandle = handle;
            // A click or key moves the table's current cell before the table selects its row; the
            // view tells of the move once that input is handled, so the row is selected by then.
            MethodInvoker raise = () =>
            {
                if (_focusedHandle == handle)
                    FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, handle));
            };
            if (_table.IsHandleCreated)
                _table.BeginInvoke(raise);
            else
                raise();
        }

        private void Table_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !(ColumnAt(e.ColumnIndex) is GridColumn column))
                return;
            if (column.OptionsColumn.AllowSort == DefaultBoolean.False)
                return;
            if (_sortColumn == column)
                _sortDirection = _sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            else
            {
                _sortColumn = column;
                _sortDirection = ListSortDirection.Ascending;
            }
            RefreshRows();
        }

        private void Table_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (!_syncingTable && e.Column.Tag is GridColumn column)
                column.SetWidthFromTable(e.Column.Width);
        }

        private RepositoryItem GetCellEdit(int handle, GridColumn column)
        {
            var item = column.ColumnEdit;
            if (CustomRowCellEdit != null && IsValidHandle(handle))
            {
                int index = Columns.IndexOf(column);
                var e = new CustomRowCellEditEventArgs(handle, column, index >= 0 ? _rows[handle].Values[index] : null, item);
                CustomRowCellEdit(this, e);
                item = e.RepositoryItem;
            }
            return item;
        }

        private void Table_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || _syncingTable || !(ColumnAt(e.ColumnIndex) is GridColumn column))
                return;
            var item = GetCellEdit(e.RowIndex, column);
            if (item == null || !item.PaintsCell)
                return;
            e.Paint(e.ClipBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border | DataGridViewPaintParts.SelectionBackground);
            bool selected = (e.State & DataGridViewElementStates.Selected) != 0;
            var style = e.CellStyle;
            object value = _table.Rows[e.RowIndex].Cells[e.ColumnIndex].Tag;
            item.DrawCell(e.Graphics, e.CellBounds, value, e.Value as string, style.Font ?? _table.Font,
                selected ? style.SelectionForeColor : style.ForeColor);
            e.Handled = true;
        }

        private void Table_CellButton(DataGridViewCellMouseEventArgs e, bool click)
        {
            if (e.Button != MouseButtons.Left || e.RowIndex < 0 || e.ColumnIndex < 0 || !(ColumnAt(e.ColumnIndex) is GridColumn column))
                return;
            if (!(GetCellEdit(e.RowIndex, column) is RepositoryItemButtonEdit buttonEdit))
                return;
            var bounds = _table.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
            var point = new Point(bounds.X + e.X, bounds.Y + e.Y);
            var font = _table.Columns[e.ColumnIndex].InheritedStyle.Font ?? _table.Font;
            foreach (var pair in buttonEdit.LayoutButtons(bounds, font))
            {
                if (!pair.Value.Contains(point))
                    continue;
                if (click)
                    buttonEdit.RaiseButtonClick(pair.Key);
                else
                    buttonEdit.RaiseButtonPressed(pair.Key);
                return;
            }
        }

        /// <summary>Orders values of one column: empty first, then by their own order, else by text.</summary>
        private sealed class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                bool xEmpty = x == null || x is DBNull;
                bool yEmpty = y == null || y is DBNull;
                if (xEmpty || yEmpty)
                    return xEmpty == yEmpty ? 0 : xEmpty ? -1 : 1;
                if (x.GetType() == y.GetType() && x is IComparable comparable)
                    return comparable.CompareTo(y);
                if (IsNumber(x) && IsNumber(y))
                    return Convert.ToDouble(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(y, CultureInfo.InvariantCulture));
                return string.Compare(Convert.ToString(x, CultureInfo.CurrentCulture), Convert.ToString(y, CultureInfo.CurrentCulture), StringComparison.CurrentCulture);
            }

            private static bool IsNumber(object value) =>
                value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal;
        }
    }
}
