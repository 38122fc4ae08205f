// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): groups the rows by one property of the items.
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridGroupDescription : PropertyGroupDescription
    {
    }
}
