// Stands in for DevExpress.XtraGrid.Menu (the grid's context menu, which knows its view) and for
// the view namespaces the callers import without using anything from them.
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Menu
{
    public class GridViewMenu
    {
        public GridViewMenu(GridView view)
        {
            View = view;
        }

        public GridView View { get; }
    }
}

namespace DevExpress.XtraGrid.Views.Layout
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}

namespace DevExpress.XtraGrid.Views.Card
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}

namespace DevExpress.XtraGrid.Views.BandedGrid
{
    // The callers import this namespace but use nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}
