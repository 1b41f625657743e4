// Stands in for DevExpress.XtraGrid.GridControl: the control that shows its MainView over the
// DataSource it is given, and keeps the views and cell editors the designer gives it.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode
    {
        Default,
        Value,
        DisplayText,
        Custom
    }

    public class GridControl : Control, ISupportInitialize
    {
        /// <summary>The handle of no row.</summary>
        public const int InvalidRowHandle = int.MinValue;

        /// <summary>The handle of the automatic filter row (the stand-in shows none).</summary>
        public const int AutoFilterRowHandle = -2147483646;

        private object _dataSource;
        private BaseView _mainView;
        private int _initCount;

        public GridControl()
        {
            ViewCollection = new ViewRepositoryCollection(this);
            Size = new Size(400, 200);
        }

        public ViewRepositoryCollection ViewCollection { get; }

        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();

        /// <summary>A list (IList, IListSource such as a DataTable, or any IEnumerable) of the rows.</summary>
        public object DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                _mainView?.OnDataSourceChanged();
            }
        }

        public BaseView MainView
        {
            get => _mainView;
            set
            {
                if (ReferenceEquals(_mainView, value))
                    return;
                _mainView?.DetachFrom(this);
                _mainView = value;
                if (value == null)
                    return;
                if (!ViewCollection.Contains(value))
                    ViewCollection.Add(value);
                value.GridControl = this;
                value.AttachTo(this);
            }
        }

        internal bool IsInitializing => _initCount > 0;

        /// <summary>Builds the main view's columns and rows now rather than when first shown.</summary>
        public void ForceInitialize()
        {
            _mainView?.ForceInitializeCore();
        }

        public void BeginInit()
        {
            _initCount++;
        }

        public void EndInit()
        {
            if (_initCount > 0 && --_initCount == 0)
                _mainView?.ForceInitializeCore();
        }
    }

    public class ViewRepositoryCollection : Collection<BaseView>
    {
        private readonly GridControl _owner;

        internal ViewRepositoryCollection(GridControl owner)
        {
            _owner = owner;
        }

        public void AddRange(BaseView[] views)
        {
            foreach (var view in views)
                if (!Contains(view))
                    Add(view);
        }

        protected override void InsertItem(int index, BaseView item)
        {
            base.InsertItem(index, item);
            if (item.GridControl == null)
                item.GridControl = _owner;
        }
    }
}
