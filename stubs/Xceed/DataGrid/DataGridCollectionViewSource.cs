// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): a collection view source whose view is a DataGridCollectionView.
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridCollectionViewSource : CollectionViewSource
    {
        public DataGridCollectionViewSource()
        {
            CollectionViewType = typeof(DataGridCollectionView);
        }
    }
}
