// Stands in for DevExpress.XtraGrid.Views.Base: the base of the grid views (its place in the
// GridControl and its layout as XML), the find panel options and the arguments of the events
// through which a view asks for unbound data and display text and tells of focus changes.
using System;
using System.ComponentModel;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
    public abstract class BaseView : Component, ISupportInitialize
    {
        private GridControl _gridControl;

        public string Name { get; set; } = string.Empty;

        public GridControl GridControl
        {
            get => _gridControl;
            set => _gridControl = value;
        }

        /// <summary>Writes the view's layout (its columns' places, widths and the sorting) to the file.</summary>
        public abstract void SaveLayoutToXml(string xmlFile);

        /// <summary>Applies a layout written by SaveLayoutToXml.</summary>
        public abstract void RestoreLayoutFromXml(string xmlFile);

        public abstract void BeginInit();

        public abstract void EndInit();

        internal abstract void AttachTo(GridControl control);

        internal abstract void DetachFrom(GridControl control);

        internal abstract void OnDataSourceChanged();

        internal abstract void ForceInitializeCore();
    }

    /// <summary>
    /// The find panel: a box above the rows whose text keeps only the rows where one of
    /// FindFilterColumns (field names separated by ';', or "*" for every column) contains it.
    /// AlwaysVisible shows it; otherwise Ctrl+F opens it while AllowFindPanel is set.
    /// </summary>
    public class ColumnViewOptionsFind
    {
        private bool _alwaysVisible;
        private bool _allowFindPanel = true;
        private bool _highlightFindResults = true;
        private string _findFilterColumns = "*";

        internal event EventHandler Changed;

        public bool AlwaysVisible
        {
            get => _alwaysVisible;
            set { _alwaysVisible = value; OnChanged(); }
        }

        public bool AllowFindPanel
        {
            get => _allowFindPanel;
            set { _allowFindPanel = value; OnChanged(); }
        }

        /// <summary>Kept; the stand-in does not highlight the text found.</summary>
        public bool HighlightFindResults
        {
            get => _highlightFindResults;
            set { _highlightFindResults = value; OnChanged(); }
        }

        public string FindFilterColumns
        {
            get => _findFilterColumns;
            set { _findFilterColumns = string.IsNullOrEmpty(value) ? "*" : value; OnChanged(); }
        }

        /// <summary>Puts every option back to its default.</summary>
        public void Reset()
        {
            _alwaysVisible = false;
            _allowFindPanel = true;
            _highlightFindResults = true;
            _findFilterColumns = "*";
            OnChanged();
        }

        private void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle;
            FocusedRowHandle = focusedRowHandle;
        }

        public int PrevFocusedRowHandle { get; }

        public int FocusedRowHandle { get; }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    /// <summary>Asks for (IsGetData) the value of an unbound column in a row.</summary>
    public class CustomColumnDataEventArgs : EventArgs
    {
        public CustomColumnDataEventArgs(GridColumn column, int listSourceRowIndex, object row, object value, bool isGetData)
        {
            Column = column;
            ListSourceRowIndex = listSourceRowIndex;
            Row = row;
            Value = value;
            IsGetData = isGetData;
        }

        public GridColumn Column { get; }

        public int ListSourceRowIndex { get; }

        public object Row { get; }

        public bool IsGetData { get; }

        public bool IsSetData => !IsGetData;

        public object Value { get; set; }
    }

    public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);

    /// <summary>Lets the handler change the text a cell shows for its value.</summary>
    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(GridColumn column, int listSourceRowIndex, object value, string displayText)
        {
            Column = column;
            ListSourceRowIndex = listSourceRowIndex;
            Value = value;
            DisplayText = displayText;
        }

        public GridColumn Column { get; }

        public int ListSourceRowIndex { get; }

        public object Value { get; }

        public string DisplayText { get; set; }
    }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
}
