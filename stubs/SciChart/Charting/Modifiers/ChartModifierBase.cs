// Stand-in for SciChart (not served by any registry): the base of the chart modifiers (zoom, pan, rollover, legend); they set nothing in motion here.
using System.Windows;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting.ChartModifiers
{
    public abstract class ChartModifierBase : FrameworkElement
    {
        public virtual void OnModifierMouseMove(ModifierMouseArgs e)
        {
        }
    }
}
