/*
 * Points a theme resource dictionary at one of two XAML style files in the theme assembly. The
 * constructor and every UpdateResources call run AssignSource, which picks ImplicitStyles.xaml
 * when StyleUsageMode is Implicit and ExplicitStyles.xaml for any other mode. LicenseKey reads and
 * writes go to the static Licenser, so all instances share one key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Xceed.Wpf.Themes.Windows10Darkmode
{
  public class Windows10DarkmodeResourceDictionary : ThemeResourceDictionary
  {
    public Windows10DarkmodeResourceDictionary()
    {
      this.AssignSource();
    }

    public override string LicenseKey
    {
      get { return Xceed.Wpf.Themes.Windows10Darkmode.Licenser.LicenseKey; }
      set { Xceed.Wpf.Themes.Windows10Darkmode.Licenser.LicenseKey = value; }
    }

    protected override void UpdateResources()
    {
      this.AssignSource();
    }

    private void AssignSource()
    {
      String themePrefix = "Xceed.Wpf.Themes.Windows10Darkmode";

      if( this.StyleUsageMode == StyleUsageMode.Implicit )
      {
        // The URI is "/Xceed.Wpf.Themes.Windows10Darkmode;component\Xaml/ImplicitStyles.xaml", a
        // component path resolved relative to the application.
        this.Source = new Uri( "/" + themePrefix + ";component\\Xaml/ImplicitStyles.xaml", UriKind.RelativeOrAbsolute );
      }
      else
      {
        this.Source = new Uri( "/" + themePrefix + ";component\\Xaml/ExplicitStyles.xaml", UriKind.RelativeOrAbsolute );
      }
    }
  }
}
