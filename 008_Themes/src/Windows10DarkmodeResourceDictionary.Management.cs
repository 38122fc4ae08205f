/*
 * Points a theme resource dictionary at a component XAML file in the dark-mode theme assembly; the
 * constructor and UpdateResources both reassign Source, and LicenseKey passes through to the
 * toolkit licenser.
 */
using System;
using Xceed.Wpf.Themes;

namespace Xceed.Wpf.DataGrid.Themes
{
  public class Windows10DarkmodeResourceDictionary : ThemeResourceDictionary
  {
    public Windows10DarkmodeResourceDictionary() { this.AssignSource(); }

    public override string LicenseKey 
    {
      get {
        return Xceed.Wpf.Toolkit.Licenser.LicenseKey;
      }
      set {
        Xceed.Wpf.Toolkit.Licenser.LicenseKey = value;
      }
    }

    protected override void UpdateResources() { this.AssignSource(); }

    private void AssignSource()
    {
      String themeDFTName = "Xceed.Wpf.DataGrid.Themes.Windows10Darkmode";
      // Only Explicit selects ExplicitStyles.xaml; any other StyleUsageMode falls through to
      // ImplicitStyles.xaml.
      if( this.StyleUsageMode == StyleUsageMode.Explicit )
        this.Source = new Uri( @"/" + themeDFTName + @";component\themes/Windows10Darkmode/ExplicitStyles.xaml", UriKind.RelativeOrAbsolute );
      else
        this.Source = new Uri( @"/" + themeDFTName + @";component\themes/Windows10Darkmode/ImplicitStyles.xaml", UriKind.RelativeOrAbsolute );
    }
  }
}
