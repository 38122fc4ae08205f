// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): the columns of a grid.
using System.Collections.ObjectModel;

namespace Xceed.Wpf.DataGrid
{
    public class ColumnCollection : ObservableCollection<ColumnBase>
    {
    }
}
