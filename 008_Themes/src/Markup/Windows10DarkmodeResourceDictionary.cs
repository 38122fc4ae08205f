/*
 * Supplies the base URI for the dark-mode grid theme's shared resources, built once from the
 * assembly holding this type and cached in a static field.
 */
using System;
using System.ComponentModel;
using Xceed.Wpf.DataGrid.Markup;

namespace Xceed.Wpf.DataGrid.Themes.Markup
{
  [EditorBrowsable( EditorBrowsableState.Never )]
  [Browsable( false )]
  public sealed class Windows10DarkmodeThemeResourceDictionary : SharedThemeResourceDictionary
  {
    #region base Members

    protected override Uri GetBaseUri()
    {
      if( s_baseUri == null )
      {
        Uri baseUri = this.CreateBaseUri( this.GetType().Assembly );
        // If two threads race here, only the first URI stored is kept, and both return that stored
        // value.
        System.Threading.Interlocked.CompareExchange( ref s_baseUri, baseUri, null );
      }

      return s_baseUri;
    }
    #endregion

    #region Static Fields

    static Uri s_baseUri;

    #endregion
  }


}
