// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): the plain table view a grid theme can target.
using System.Windows;

namespace Xceed.Wpf.DataGrid.Views
{
    public class TableView : ViewBase
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TableView();
        }
    }
}
