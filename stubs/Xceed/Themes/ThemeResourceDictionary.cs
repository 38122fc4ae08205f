// Stand-in for Xceed's WPF themes (Xceed.Wpf.Themes, not served by the registry): the theme dictionaries SeaConfig can merge; they hold no styles.
using System.Windows;
using System.Windows.Media;

namespace Xceed.Wpf.Themes
{
    public class ThemeResourceDictionary : ResourceDictionary
    {
        public string LicenseKey { get; set; }
    }
}

namespace Xceed.Wpf.Themes.Metro
{
    public abstract class MetroThemeResourceDictionaryBase : Xceed.Wpf.Themes.ThemeResourceDictionary
    {
        public Brush AccentBrush { get; set; }
    }
}
