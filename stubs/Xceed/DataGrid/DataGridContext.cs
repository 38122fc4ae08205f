// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): the grid a row or header belongs to, and its groups.
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridContext
    {
        internal DataGridContext(DataGridControl dataGridControl)
        {
            DataGridControl = dataGridControl;
        }

        public DataGridControl DataGridControl { get; private set; }

        /// <summary>The item shown by a row, or for a group header the group's first item.</summary>
        public object GetItemFromContainer(DependencyObject container)
        {
            object context = (container as FrameworkElement)?.DataContext;
            var group = context as CollectionViewGroup;
            if (group != null)
            {
                return group.Items.FirstOrDefault(item => !(item is CollectionViewGroup));
            }
            return context;
        }

        /// <summary>The top-level group that holds the item.</summary>
        public CollectionViewGroup GetParentGroupFromItem(object item)
        {
            var view = DataGridControl.ItemsSource as ICollectionView;
            if (view == null || view.Groups == null)
            {
                return null;
            }
            // With nested groups the item sits in a subgroup, so this gives null; Xceed returns
            // its innermost group.
            return view.Groups.OfType<CollectionViewGroup>().FirstOrDefault(group => group.Items.Contains(item));
        }

        public bool IsGroupExpanded(CollectionViewGroup group)
        {
            return DataGridControl.IsGroupExpanded(group);
        }

        public void ToggleGroupExpansion(CollectionViewGroup group)
        {
            if (DataGridControl.IsGroupExpanded(group))
            {
                DataGridControl.CollapseGroup(group);
            }
            else
            {
                DataGridControl.ExpandGroup(group);
            }
        }
    }
}
