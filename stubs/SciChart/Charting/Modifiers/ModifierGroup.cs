// Stand-in for SciChart (not served by any registry): a group of modifiers acting on one surface.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Markup;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting.ChartModifiers
{
    [ContentProperty("ChildModifiers")]
    public class ModifierGroup : ChartModifierBase
    {
        public ModifierGroup()
        {
            ChildModifiers = new ObservableCollection<ChartModifierBase>();
            ChildModifiers.CollectionChanged += OnChildModifiersChanged;
        }

        public ObservableCollection<ChartModifierBase> ChildModifiers { get; }

        protected override IEnumerator LogicalChildren
        {
            get { return ChildModifiers.GetEnumerator(); }
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            foreach (var modifier in ChildModifiers)
            {
                modifier.OnModifierMouseMove(e);
            }
        }

        // The children bind to the surface's data context through the logical tree.
        private void OnChildModifiersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ChartModifierBase modifier in e.OldItems)
                {
                    RemoveLogicalChild(modifier);
                }
            }
            if (e.NewItems != null)
            {
                foreach (ChartModifierBase modifier in e.NewItems)
                {
                    AddLogicalChild(modifier);
                }
            }
        }
    }
}
