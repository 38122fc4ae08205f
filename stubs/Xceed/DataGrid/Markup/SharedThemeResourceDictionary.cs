// Stand-in for Xceed.Wpf.DataGrid (not served by the registry): the base of a grid theme's markup dictionary (008's); a theme gives its assembly's base URI, made by CreateBaseUri.
using System;
using System.Reflection;
using System.Windows;

namespace Xceed.Wpf.DataGrid.Markup
{
    public abstract class SharedThemeResourceDictionary : ResourceDictionary
    {
        protected abstract Uri GetBaseUri();

        // "/<assembly name>;component/", the pack form 008 and 009 name their XAML by
        protected Uri CreateBaseUri(Assembly assembly)
        {
            return new Uri("/" + assembly.GetName().Name + ";component/", UriKind.Relative);
        }
    }
}
