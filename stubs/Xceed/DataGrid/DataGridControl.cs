// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): a read-only grid over a WPF ListView: one column per shown
// Column (Title or FieldName as header), rows grouped as the view groups them, groups expanded or collapsed by code.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Xceed.Wpf.DataGrid.Views;
using ViewBase = Xceed.Wpf.DataGrid.Views.ViewBase;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridControl : ItemsControl
    {
        /// <summary>
        /// The ReadOnly flag is only stored. The grid never edits anyway, whereas Xceed's grid
        /// allows cell editing unless ReadOnly is set.
        /// </summary>
        public static readonly DependencyProperty ReadOnlyProperty =
            DependencyProperty.Register("ReadOnly", typeof(bool), typeof(DataGridControl), new PropertyMetadata(false));

        /// <summary>
        /// AutoCreateColumns is only stored, so only the entries in Columns are shown. Xceed's
        /// grid, with its default of true, creates a column for each property of the items.
        /// </summary>
        public static readonly DependencyProperty AutoCreateColumnsProperty =
            DependencyProperty.Register("AutoCreateColumns", typeof(bool), typeof(DataGridControl), new PropertyMetadata(true));

        /// <summary>
        /// The View is only stored and does not change the layout. Xceed's grid lays out its rows
        /// according to the view it is given.
        /// </summary>
        public static readonly DependencyProperty ViewProperty =
            DependencyProperty.Register("View", typeof(ViewBase), typeof(DataGridControl), new PropertyMetadata(null));

        private const string ListPart = "PART_List";
        private const string ItemsPart = "PART_Items";

        private readonly Dictionary<object, bool> expandedGroups = new Dictionary<object, bool>();
        private ListView list;

        public DataGridControl()
        {
            Columns = new ColumnCollection();
            Columns.CollectionChanged += OnColumnsChanged;

            var listFactory = new FrameworkElementFactory(typeof(ListView), ListPart);
            listFactory.SetBinding(ItemsSourceProperty, new Binding("ItemsSource") { RelativeSource = RelativeSource.TemplatedParent });
            Template = new ControlTemplate(typeof(DataGridControl)) { VisualTree = listFactory };
        }

        public event EventHandler ItemsSourceChangeCompleted;

        public ColumnCollection Columns { get; }

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public bool AutoCreateColumns
        {
            get { return (bool)GetValue(AutoCreateColumnsProperty); }
            set { SetValue(AutoCreateColumnsProperty, value); }
        }

        public ViewBase View
        {
            get { return (ViewBase)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        public static DataGridContext GetDataGridContext(DependencyObject obj)
        {
            for (DependencyObject current = obj; current != null; current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current))
            {
                var grid = current as DataGridControl;
                if (grid != null)
                {
                    return new DataGridContext(grid);
                }
            }
            return null;
        }

        public bool ExpandGroup(CollectionViewGroup group)
        {
            return SetExpanded(group, true);
        }

        public bool CollapseGroup(CollectionViewGroup group)
        {
            return SetExpanded(group, false);
        }

        internal bool IsGroupExpanded(CollectionViewGroup group)
        {
            bool expanded;
            return group == null || !expandedGroups.TryGetValue(group.Name ?? "", out expanded) || expanded;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            list = GetTemplateChild(ListPart) as ListView;
            if (list == null)
            {
                return;
            }
            list.GroupStyle.Add(CreateGroupStyle());
            list.ItemContainerGenerator.StatusChanged += (s, e) => ShowGroups();
            BuildColumns();
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ItemsSourceChangeCompleted?.Invoke(this, EventArgs.Empty);
        }

        private bool SetExpanded(CollectionViewGroup group, bool expanded)
        {
            if (group == null)
            {
                return false;
            }
            expandedGroups[group.Name ?? ""] = expanded;
            ShowGroups();
            return true;
        }

        // Shows or hides the rows of each generated group.
        private void ShowGroups()
        {
            if (list == null || list.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return;
            }
            foreach (var group in list.Items.Groups?.OfType<CollectionViewGroup>() ?? Enumerable.Empty<CollectionViewGroup>())
            {
                var container = list.ItemContainerGenerator.ContainerFromItem(group) as GroupItem;
                if (container == null)
                {
                    continue;
                }
                container.ApplyTemplate();
                var items = container.Template?.FindName(ItemsPart, container) as UIElement;
                if (items != null)
                {
                    items.Visibility = IsGroupExpanded(group) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private GroupStyle CreateGroupStyle()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            var header = new FrameworkElementFactory(typeof(GroupHeaderControl));
            header.SetBinding(ContentControl.ContentProperty, new Binding("Name"));
            header.SetValue(FontWeightProperty, FontWeights.Bold);
            panel.AppendChild(header);
            panel.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter), ItemsPart));

            var containerStyle = new Style(typeof(GroupItem));
            containerStyle.Setters.Add(new Setter(TemplateProperty, new ControlTemplate(typeof(GroupItem)) { VisualTree = panel }));
            return new GroupStyle { ContainerStyle = containerStyle };
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ColumnBase column in e.NewItems)
                {
                    column.PropertyChanged += OnColumnPropertyChanged;
                }
            }
            BuildColumns();
        }

        private void OnColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BuildColumns();
        }

        private void BuildColumns()
        {
            if (list == null)
            {
                return;
            }
            var gridView = new GridView { AllowsColumnReorder = false };
            foreach (var column in Columns.Where(c => c.Visible))
            {
                gridView.Columns.Add(new GridViewColumn
                {
                    Header = column.Title ?? column.FieldName,
                    DisplayMemberBinding = new Binding(column.FieldName)
                });
            }
            list.View = gridView;
        }
    }
}
