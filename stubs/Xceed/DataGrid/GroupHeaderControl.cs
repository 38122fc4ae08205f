// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): the header of a group of rows (its data context is the group).
using System.Windows.Controls;

namespace Xceed.Wpf.DataGrid
{
    public class GroupHeaderControl : ContentControl
    {
    }
}
