// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): the grouped view of the grid's items, with its CollectionChanged public.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridCollectionView : ListCollectionView
    {
        public DataGridCollectionView(IList list)
            : base(list)
        {
        }

        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { ((INotifyCollectionChanged)this).CollectionChanged += value; }
            remove { ((INotifyCollectionChanged)this).CollectionChanged -= value; }
        }
    }
}
