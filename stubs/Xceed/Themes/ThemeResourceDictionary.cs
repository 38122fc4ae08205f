// Stand-in for Xceed's WPF themes (Xceed.Wpf.Themes, not served by the registry): the theme dictionaries SeaConfig can merge (they hold no styles), and the base of 009's, which sets its Source in UpdateResources when StyleUsageMode changes.
using System.Windows;
using System.Windows.Media;

namespace Xceed.Wpf.Themes
{
    public class ThemeResourceDictionary : ResourceDictionary
    {
        private StyleUsageMode _styleUsageMode;

        public virtual string LicenseKey { get; set; }

        public StyleUsageMode StyleUsageMode
        {
            get { return _styleUsageMode; }
            set
            {
                if (_styleUsageMode == value)
                    return;

                _styleUsageMode = value;
                this.UpdateResources();
            }
        }

        protected virtual void UpdateResources()
        {
        }
    }
}

namespace Xceed.Wpf.Themes.Metro
{
    public abstract class MetroThemeResourceDictionaryBase : Xceed.Wpf.Themes.ThemeResourceDictionary
    {
        public Brush AccentBrush { get; set; }
    }
}
