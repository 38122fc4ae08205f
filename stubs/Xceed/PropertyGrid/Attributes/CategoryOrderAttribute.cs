// Stand-in for Xceed.Wpf.Toolkit (not served by the registry): the order of a category in the PropertyGrid.
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CategoryOrderAttribute : Attribute
    {
        public CategoryOrderAttribute(string categoryName, int order)
        {
            this.CategoryValue = categoryName;
            this.Order = order;
        }

        public string CategoryValue { get; private set; }

        public int Order { get; private set; }
    }
}
