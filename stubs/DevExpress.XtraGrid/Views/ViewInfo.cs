// Stands in for DevExpress.XtraGrid.Views.Grid.ViewInfo: what lies at a point of a grid.
using System.Drawing;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public enum GridHitTest
    {
        None,
        Row,
        RowCell,
        RowIndicator,
        Column,
        EmptyRow
    }

    public class GridHitInfo
    {
        internal GridHitInfo(Point hitPoint, GridHitTest hitTest, int rowHandle, GridColumn column)
        {
            HitPoint = hitPoint;
            HitTest = hitTest;
            RowHandle = rowHandle;
            Column = column;
        }

        /// <summary>The point asked about, in the GridControl's coordinates.</summary>
        public Point HitPoint { get; }

        public GridHitTest HitTest { get; }

        public int RowHandle { get; }

        public GridColumn Column { get; }

        /// <summary>True on a row of data: a cell, the row's indicator or the row itself.</summary>
        public bool InDataRow => RowHandle >= 0 &&
                                 (HitTest == GridHitTest.Row || HitTest == GridHitTest.RowCell || HitTest == GridHitTest.RowIndicator);
    }
}
