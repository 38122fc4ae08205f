// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): the base of a grid's views (a Freezable, so its bindings see the grid's data context).
using System.Windows;

namespace Xceed.Wpf.DataGrid.Views
{
    public abstract class ViewBase : Freezable
    {
    }
}
