// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): the table view of a grid; ColumnStretchMode All shares the width among the shown columns.
using System.Windows;

namespace Xceed.Wpf.DataGrid.Views
{
    public class TableflowView : ViewBase
    {
        public static readonly DependencyProperty ColumnStretchModeProperty =
            DependencyProperty.Register("ColumnStretchMode", typeof(ColumnStretchMode), typeof(TableflowView), new PropertyMetadata(ColumnStretchMode.None));

        public ColumnStretchMode ColumnStretchMode
        {
            get { return (ColumnStretchMode)GetValue(ColumnStretchModeProperty); }
            set { SetValue(ColumnStretchModeProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TableflowView();
        }
    }
}
