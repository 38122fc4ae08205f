// Stand-in for SciChart (not served by any registry): the base of the axes: the properties SeaConfig sets, no drawing of its own (the surface draws).
using System.Windows;
using System.Windows.Controls;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    public abstract class AxisCore : Control, IAxis
    {
        /// <summary>
        /// SciChart's axes default their Id to its DefaultAxisId, but this stub defaults it to
        /// null, so an axis whose Id is never set has a null Id.
        /// </summary>
        public static readonly DependencyProperty IdProperty =
            DependencyProperty.Register("Id", typeof(string), typeof(AxisCore), new PropertyMetadata(null));

        public static readonly DependencyProperty VisibleRangeProperty =
            DependencyProperty.Register("VisibleRange", typeof(IRange), typeof(AxisCore), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty GrowByProperty =
            DependencyProperty.Register("GrowBy", typeof(IRange), typeof(AxisCore), new PropertyMetadata(null));

        public static readonly DependencyProperty AutoRangeProperty =
            DependencyProperty.Register("AutoRange", typeof(AutoRange), typeof(AxisCore), new PropertyMetadata(AutoRange.Once));

        public static readonly DependencyProperty AxisAlignmentProperty =
            DependencyProperty.Register("AxisAlignment", typeof(AxisAlignment), typeof(AxisCore), new PropertyMetadata(AxisAlignment.Default));

        public static readonly DependencyProperty DrawLabelsProperty =
            DependencyProperty.Register("DrawLabels", typeof(bool), typeof(AxisCore), new PropertyMetadata(true));

        public string Id
        {
            get { return (string)GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        public IRange VisibleRange
        {
            get { return (IRange)GetValue(VisibleRangeProperty); }
            set { SetValue(VisibleRangeProperty, value); }
        }

        public IRange GrowBy
        {
            get { return (IRange)GetValue(GrowByProperty); }
            set { SetValue(GrowByProperty, value); }
        }

        public AutoRange AutoRange
        {
            get { return (AutoRange)GetValue(AutoRangeProperty); }
            set { SetValue(AutoRangeProperty, value); }
        }

        public AxisAlignment AxisAlignment
        {
            get { return (AxisAlignment)GetValue(AxisAlignmentProperty); }
            set { SetValue(AxisAlignmentProperty, value); }
        }

        public bool DrawLabels
        {
            get { return (bool)GetValue(DrawLabelsProperty); }
            set { SetValue(DrawLabelsProperty, value); }
        }
    }
}
