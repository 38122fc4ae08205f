// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): a view a grid theme fits (repeatable).
using System;

namespace Xceed.Wpf.DataGrid.Views
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TargetViewAttribute : Attribute
    {
        public TargetViewAttribute(Type viewType)
        {
            this.ViewType = viewType;
        }

        public Type ViewType { get; private set; }
    }
}
