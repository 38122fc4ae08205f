/*
 * Declares a dark-mode grid theme that targets TableView and TableflowView.
 */
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid.Themes
{
  [TargetView( typeof( TableView ) ) ]
  [TargetView( typeof( TableflowView ) ) ]
  public class Windows10DarkmodeTheme : Theme
  {
     public Windows10DarkmodeTheme() { }
  }
}
