// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): the base of a grid theme (008's); TargetViewAttribute names the views it fits.
namespace Xceed.Wpf.DataGrid.Views
{
    public abstract class Theme
    {
    }
}
