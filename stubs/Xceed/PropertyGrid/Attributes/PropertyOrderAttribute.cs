// Stand-in for Xceed.Wpf.Toolkit (not served by the registry): the order of a property in the PropertyGrid.
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
            this.Order = order;
        }

        public int Order { get; private set; }
    }
}
