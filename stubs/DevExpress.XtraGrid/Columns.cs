// Stands in for DevExpress.XtraGrid.Columns: a grid column (its field, caption, visibility and
// place, width, format, alignment, cell editor and options) and the view's column collection.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowFocus { get; set; } = true;
        public DefaultBoolean AllowGroup { get; set; } = DefaultBoolean.Default;
        public bool AllowIncrementalSearch { get; set; } = true;
        public DefaultBoolean AllowMerge { get; set; } = DefaultBoolean.Default;
        public bool AllowMove { get; set; } = true;
        public bool AllowShowHide { get; set; } = true;
        public bool AllowSize { get; set; } = true;
        public DefaultBoolean AllowSort { get; set; } = DefaultBoolean.Default;
        public bool FixedWidth { get; set; }
        public bool ReadOnly { get; set; }
        public bool ShowCaption { get; set; } = true;
        public bool ShowInCustomizationForm { get; set; } = true;
        public bool ShowInExpressionEditor { get; set; } = true;
        public bool TabStop { get; set; } = true;
    }

    public class OptionsColumnFilter
    {
        public bool AllowFilter { get; set; } = true;
    }

    /// <summary>
    /// A column of a grid view. FieldName is a property of the row, or a dotted path through
    /// properties (and dictionary keys); a column with an UnboundType takes its values from the
    /// view's CustomUnboundColumnData. Visible and VisibleIndex follow each other: a visible column
    /// has a place from 0 up, a hidden one -1.
    /// </summary>
    public class GridColumn : Component
    {
        private string _caption = string.Empty;
        private string _fieldName = string.Empty;
        private int _visibleIndex = -1;
        private int _width = 75;
        private RepositoryItem _columnEdit;

        public string Name { get; set; } = string.Empty;

        public string Caption
        {
            get => _caption;
            set { _caption = value ?? string.Empty; Changed(); }
        }

        public string FieldName
        {
            get => _fieldName;
            set { _fieldName = value ?? string.Empty; Changed(); }
        }

        /// <summary>The field the column sorts by when it is not FieldName.</summary>
        public string FieldNameSortGroup { get; set; } = string.Empty;

        public ColumnSortMode SortMode { get; set; } = ColumnSortMode.Default;

        public UnboundColumnType UnboundType { get; set; } = UnboundColumnType.Bound;

        public RepositoryItem ColumnEdit
        {
            get => _columnEdit;
            set { _columnEdit = value; Changed(); }
        }

        public StringAlignment ImageAlignment { get; set; } = StringAlignment.Near;

        public int ImageIndex { get; set; } = -1;

        public FormatInfo DisplayFormat { get; } = new FormatInfo();

        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();

        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();

        public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();

        public int Width
        {
            get => _width;
            set
            {
                _width = Math.Max(1, value);
                View?.OnColumnWidthChanged(this);
            }
        }

        public bool Visible
        {
            get => _visibleIndex >= 0;
            set
            {
                if (value == Visible)
                    return;
                if (View != null)
                    View.SetColumnVisibleIndex(this, value ? int.MaxValue : -1);
                else
                    _visibleIndex = value ? int.MaxValue : -1;
            }
        }

        public int VisibleIndex
        {
            get
            {
                View?.SyncDisplayOrder();
                return _visibleIndex;
            }
            set
            {
                if (View != null)
                    View.SetColumnVisibleIndex(this, value);
                else
                    _visibleIndex = value < 0 ? -1 : value;
            }
        }

        public GridView View { get; internal set; }

        internal int RawVisibleIndex
        {
            get => _visibleIndex;
            set => _visibleIndex = value;
        }

        internal void SetWidthFromTable(int width)
        {
            _width = width;
        }

        /// <summary>The header text: the caption, else the field name.</summary>
        internal string GetCaption() => string.IsNullOrEmpty(_caption) ? _fieldName : _caption;

        private void Changed()
        {
            View?.OnColumnChanged(this);
        }

        public override string ToString() => GetCaption();
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly GridView _view;

        internal GridColumnCollection(GridView view)
        {
            _view = view;
        }

        /// <summary>The column bound to the field, or null.</summary>
        public GridColumn ColumnByFieldName(string fieldName) =>
            this.FirstOrDefault(c => string.Equals(c.FieldName, fieldName, StringComparison.Ordinal));

        public void AddRange(GridColumn[] columns)
        {
            foreach (var column in columns)
                Add(column);
        }

        /// <summary>Adds a visible column bound to the field.</summary>
        internal GridColumn AddField(string fieldName)
        {
            var column = new GridColumn { FieldName = fieldName, Name = "col" + fieldName };
            Add(column);
            column.Visible = true;
            return column;
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            base.InsertItem(index, item);
            item.View = _view;
            _view.OnColumnsChanged();
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.View = null;
            _view.OnColumnsChanged();
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                item.View = null;
            base.ClearItems();
            _view.OnColumnsChanged();
        }
    }
}
