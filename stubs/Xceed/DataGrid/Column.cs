// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): a column bound to one field of the items.
namespace Xceed.Wpf.DataGrid
{
    public class Column : ColumnBase
    {
    }
}
