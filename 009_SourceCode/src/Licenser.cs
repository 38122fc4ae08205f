/*
 * Keeps one process-wide license key in a static field that starts empty; the setter rejects null
 * with ArgumentNullException, so reads never return null.
 */
using System;
using System.Windows;
using Xceed.Wpf.Themes;
using Xceed.Utils.Exceptions;

namespace Xceed.Wpf.Themes.Windows10Darkmode
{
  public static class Licenser
  {
    private static string _licenseKey = string.Empty;
    public static string LicenseKey
    {
      get
      {
        return _licenseKey;
      }
      set
      {
        if( value == null )
          throw new ArgumentNullException( "LicenseKey" );

        _licenseKey = value;
      }
    }
  }
}
