// Stand-in for Xceed's WPF themes (Xceed.Wpf.Themes, not served by the registry): whether a theme styles the controls implicitly (by type) or only through its keyed styles.
namespace Xceed.Wpf.Themes
{
    public enum StyleUsageMode
    {
        Implicit,
        Explicit
    }
}
