// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): how the columns share the width of the grid.
namespace Xceed.Wpf.DataGrid.Views
{
    public enum ColumnStretchMode
    {
        None,
        All
    }
}
