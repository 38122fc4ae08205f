/*
 * Exposes the dark theme's brushes, font family and control styles as static properties for use
 * from code. Each getter caches its value in a private static field and, while that field is null,
 * calls ExtractObjectFromResource. That helper turns a short file name into a lowercase .xaml path
 * inside the theme assembly, loads it with Application.LoadComponent, and returns the entry under
 * the given key cast to the requested type. Getters share only that helper, so the first read of
 * each property loads its XAML file again, even when another property has already read from the
 * same file.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Xceed.Wpf.Themes;

namespace Xceed.Wpf.Themes.Windows10Darkmode
{
  public static class Windows10DarkmodeResources
  {
    #region Brush Based Properties

    /// <summary>
    /// Cache for ApplicationBackgroundBrush; null means not loaded yet. A lookup that yields null
    /// leaves it null, so the next read repeats the whole load.
    /// </summary>
    private static Brush s_applicationBackgroundBrush;
    /// <summary>
    /// First read traces as Path.ChangeExtension("Resources/Brushes", "xaml") giving
    /// "Resources/Brushes.xaml", lowered to "resources/brushes.xaml", then the
    /// applicationBackgroundBrush entry is returned.
    /// </summary>
    public static Brush ApplicationBackgroundBrush
    {
      get
      {
        if( s_applicationBackgroundBrush == null )
          s_applicationBackgroundBrush = ExtractObjectFromResource<Brush>( @"Resources/Brushes", "applicationBackgroundBrush" );

        return s_applicationBackgroundBrush;
      }
    }

    private static Brush s_applicationForegroundBrush;
    /// <summary>
    /// Reads defaultForegroundBrush, the same key that HighlightForegroundBrush and
    /// ControlForegroundBrush read; each of the three has its own cache and loads the file on its
    /// own first read.
    /// </summary>
    public static Brush ApplicationForegroundBrush
    {
      get
      {
        if( s_applicationForegroundBrush == null )
          s_applicationForegroundBrush = ExtractObjectFromResource<Brush>( @"Resources/Brushes", "defaultForegroundBrush" );

        return s_applicationForegroundBrush;
      }
    }

    private static Brush s_highlightBackgroundBrush;
    /// <summary>
    /// Backed by the mouseOverBackgroundBrush entry, not by a key named after highlighting.
    /// </summary>
    public static Brush HighlightBackgroundBrush
    {
      get
      {
        if( s_highlightBackgroundBrush == null )
          s_highlightBackgroundBrush = ExtractObjectFromResource<Brush>( @"Resources/Brushes", "mouseOverBackgroundBrush" );

        return s_highlightBackgroundBrush;
      }
    }

    private static Brush s_highlightForegroundBrush;
    /// <summary>
    /// Same defaultForegroundBrush entry as ApplicationForegroundBrush, fetched through a separate
    /// load.
    /// </summary>
    public static Brush HighlightForegroundBrush
    {
      get
      {
        if( s_highlightForegroundBrush == null )
          s_highlightForegroundBrush = ExtractObjectFromResource<Brush>( @"Resources/Brushes", "defaultForegroundBrush" );

        return s_highlightForegroundBrush;
      }
    }

    private static Brush s_borderBrush;
    /// <summary>
    /// Reads the defaultBorderBrush entry from the brushes file.
    /// </summary>
    public static Brush BorderBrush
    {
      get
      {
        if( s_borderBrush == null )
          s_borderBrush = ExtractObjectFromResource<Brush>( @"Resources/Brushes", "defaultBorderBrush" );

        return s_borderBrush;
      }
    }

    private static Brush s_controlBackgroundBrush;
    /// <summary>
    /// Reads defaultBackgroundBrush, which is a different entry from the applicationBackgroundBrush
    /// key behind ApplicationBackgroundBrush.
    /// </summary>
    public static Brush ControlBackgroundBrush
    {
      get
      {
        if( s_controlBackgroundBrush == null )
          s_controlBackgroundBrush = ExtractObjectFromResource<Brush>( @"Resources/Brushes", "defaultBackgroundBrush" );

        return s_controlBackgroundBrush;
      }
    }

    private static Brush s_controlDarkBackgroundBrush;
    /// <summary>
    /// Reads the darkBackgroundBrush entry from the same brushes file.
    /// </summary>
    public static Brush ControlDarkBackgroundBrush
    {
      get
      {
        if( s_controlDarkBackgroundBrush == null )
          s_controlDarkBackgroundBrush = ExtractObjectFromResource<Brush>( @"Resources/Brushes", "darkBackgroundBrush" );

        return s_controlDarkBackgroundBrush;
      }
    }

    private static Brush s_controlForegroundBrush;
    /// <summary>
    /// Third property that reads defaultForegroundBrush.
    /// </summary>
    public static Brush ControlForegroundBrush
    {
      get
      {
        if( s_controlForegroundBrush == null )
          s_controlForegroundBrush = ExtractObjectFromResource<Brush>( @"Resources/Brushes", "defaultForegroundBrush" );

        return s_controlForegroundBrush;
      }
    }

    private static FontFamily s_fontFamily;
    /// <summary>
    /// The font comes from the brushes file too, under defaultFontFamily; if that entry is not a
    /// FontFamily, the cast in ExtractObjectFromResource throws InvalidCastException on first read.
    /// </summary>
    public static FontFamily FontFamily
    {
      get
      {
        if( s_fontFamily == null )
          s_fontFamily = ExtractObjectFromResource<FontFamily>( @"Resources/Brushes", "defaultFontFamily" );

        return s_fontFamily;
      }
    }

    #endregion Brush Based Properties 

    #region Style Based Properties

    private static Style s_buttonStyle;
    /// <summary>
    /// Style getters pass the control type as the file name, for example "Button" becomes
    /// "button.xaml" and the URI "/Xceed.Wpf.Themes.Windows10Darkmode;component/xaml/button.xaml",
    /// read under key windows10DarkmodeButton.
    /// </summary>
    public static Style ButtonStyle
    {
      get
      {
        if( s_buttonStyle == null )
          s_buttonStyle = ExtractObjectFromResource<Style>( "Button", "windows10DarkmodeButton" );

        return s_buttonStyle;
      }
    }

    private static Style s_toolbarButtonStyle;
    /// <summary>
    /// Also read from button.xaml, beside ButtonStyle. This property name does not follow the
    /// ...Style pattern of the others.
    /// </summary>
    public static Style Windows10DarkmodeToolbarButton
    {
      get
      {
        if( s_toolbarButtonStyle == null )
          s_toolbarButtonStyle = ExtractObjectFromResource<Style>( "Button", "windows10DarkmodeToolbarButton" );

        return s_toolbarButtonStyle;
      }
    }

    private static Style s_checkBoxStyle;
    /// <summary>
    /// Loads checkbox.xaml and returns windows10DarkmodeCheckBox.
    /// </summary>
    public static Style CheckBoxStyle
    {
      get
      {
        if( s_checkBoxStyle == null )
          s_checkBoxStyle = ExtractObjectFromResource<Style>( "CheckBox", "windows10DarkmodeCheckBox" );

        return s_checkBoxStyle;
      }
    }

    private static Style s_comboBoxItemStyle;
    /// <summary>
    /// The item style sits in combobox.xaml rather than in a file of its own.
    /// </summary>
    public static Style ComboBoxItemStyle
    {
      get
      {
        if( s_comboBoxItemStyle == null )
          s_comboBoxItemStyle = ExtractObjectFromResource<Style>( "ComboBox", "windows10DarkmodeComboBoxItem" );

        return s_comboBoxItemStyle;
      }
    }

    private static Style s_comboBoxStyle;
    /// <summary>
    /// Loads combobox.xaml again for its own key.
    /// </summary>
    public static Style ComboBoxStyle
    {
      get
      {
        if( s_comboBoxStyle == null )
          s_comboBoxStyle = ExtractObjectFromResource<Style>( "ComboBox", "windows10DarkmodeComboBox" );

        return s_comboBoxStyle;
      }
    }

    private static Style s_contextMenuStyle;
    public static Style ContextMenuStyle
    {
      get
      {
        if( s_contextMenuStyle == null )
          s_contextMenuStyle = ExtractObjectFromResource<Style>( "ContextMenu", "windows10DarkmodeContextMenu" );

        return s_contextMenuStyle;
      }
    }

    private static Style s_dataGridStyle;
    /// <summary>
    /// datagrid.xaml serves five properties (grid, cell, column header, row, row header), and each
    /// one loads the file on its own first read.
    /// </summary>
    public static Style DataGridStyle
    {
      get
      {
        if( s_dataGridStyle == null )
          s_dataGridStyle = ExtractObjectFromResource<Style>( "DataGrid", "windows10DarkmodeDataGrid" );

        return s_dataGridStyle;
      }
    }

    private static Style s_dataGridCellStyle;
    /// <summary>
    /// Cell style key in datagrid.xaml.
    /// </summary>
    public static Style DataGridCellStyle
    {
      get
      {
        if( s_dataGridCellStyle == null )
          s_dataGridCellStyle = ExtractObjectFromResource<Style>( "DataGrid", "windows10DarkmodeDataGridCell" );

        return s_dataGridCellStyle;
      }
    }

    private static Style s_dataGridColumnHeaderStyle;
    /// <summary>
    /// Column header style, also in datagrid.xaml.
    /// </summary>
    public static Style DataGridColumnHeaderStyle
    {
      get
      {
        if( s_dataGridColumnHeaderStyle == null )
          s_dataGridColumnHeaderStyle = ExtractObjectFromResource<Style>( "DataGrid", "windows10DarkmodeDataGridColumnHeader" );

        return s_dataGridColumnHeaderStyle;
      }
    }

    private static Style s_dataGridRowStyle;
    /// <summary>
    /// Row style from datagrid.xaml.
    /// </summary>
    public static Style DataGridRowStyle
    {
      get
      {
        if( s_dataGridRowStyle == null )
          s_dataGridRowStyle = ExtractObjectFromResource<Style>( "DataGrid", "windows10DarkmodeDataGridRow" );

        return s_dataGridRowStyle;
      }
    }

    private static Style s_dataGridRowHeaderStyle;
    /// <summary>
    /// Row header style, the last of the five datagrid.xaml readers.
    /// </summary>
    public static Style DataGridRowHeaderStyle
    {
      get
      {
        if( s_dataGridRowHeaderStyle == null )
          s_dataGridRowHeaderStyle = ExtractObjectFromResource<Style>( "DataGrid", "windows10DarkmodeDataGridRowHeader" );

        return s_dataGridRowHeaderStyle;
      }
    }

    private static Style s_expanderStyle;
    /// <summary>
    /// Loads expander.xaml.
    /// </summary>
    public static Style ExpanderStyle
    {
      get
      {
        if( s_expanderStyle == null )
          s_expanderStyle = ExtractObjectFromResource<Style>( "Expander", "windows10DarkmodeExpander" );

        return s_expanderStyle;
      }
    }

    private static Style s_gridSplitterStyle;
    /// <summary>
    /// "GridSplitter" is lowered whole, so the file read is gridsplitter.xaml.
    /// </summary>
    public static Style GridSplitterStyle
    {
      get
      {
        if( s_gridSplitterStyle == null )
          s_gridSplitterStyle = ExtractObjectFromResource<Style>( "GridSplitter", "windows10DarkmodeGridSplitter" );

        return s_gridSplitterStyle;
      }
    }

    private static Style s_gridViewColumnHeaderStyle;
    /// <summary>
    /// The GridView column header style is read from listview.xaml, not from a gridview file.
    /// </summary>
    public static Style GridViewColumnHeaderStyle
    {
      get
      {
        if( s_gridViewColumnHeaderStyle == null )
          s_gridViewColumnHeaderStyle = ExtractObjectFromResource<Style>( "ListView", "windows10DarkmodeGridViewColumnHeader" );

        return s_gridViewColumnHeaderStyle;
      }
    }

    private static Style s_groupBoxStyle;
    /// <summary>
    /// Loads groupbox.xaml.
    /// </summary>
    public static Style GroupBoxStyle
    {
      get
      {
        if( s_groupBoxStyle == null )
          s_groupBoxStyle = ExtractObjectFromResource<Style>( "GroupBox", "windows10DarkmodeGroupBox" );

        return s_groupBoxStyle;
      }
    }

    private static Style s_labelStyle;
    /// <summary>
    /// Loads label.xaml.
    /// </summary>
    public static Style LabelStyle
    {
      get
      {
        if( s_labelStyle == null )
          s_labelStyle = ExtractObjectFromResource<Style>( "Label", "windows10DarkmodeLabel" );

        return s_labelStyle;
      }
    }

    private static Style s_listBoxItemStyle;
    /// <summary>
    /// Item style read from listbox.xaml.
    /// </summary>
    public static Style ListBoxItemStyle
    {
      get
      {
        if( s_listBoxItemStyle == null )
          s_listBoxItemStyle = ExtractObjectFromResource<Style>( "ListBox", "windows10DarkmodeListBoxItem" );

        return s_listBoxItemStyle;
      }
    }

    private static Style s_listBoxStyle;
    /// <summary>
    /// ListBoxStyle reads windows10DarkmodeListBox from the same listbox.xaml.
    /// </summary>
    public static Style ListBoxStyle
    {
      get
      {
        if( s_listBoxStyle == null )
          s_listBoxStyle = ExtractObjectFromResource<Style>( "ListBox", "windows10DarkmodeListBox" );

        return s_listBoxStyle;
      }
    }

    private static Style s_listViewItemStyle;
    /// <summary>
    /// listview.xaml backs three properties: GridViewColumnHeaderStyle, ListViewItemStyle and
    /// ListViewStyle.
    /// </summary>
    public static Style ListViewItemStyle
    {
      get
      {
        if( s_listViewItemStyle == null )
          s_listViewItemStyle = ExtractObjectFromResource<Style>( "ListView", "windows10DarkmodeListViewItem" );

        return s_listViewItemStyle;
      }
    }

    private static Style s_listViewStyle;
    /// <summary>
    /// Container style from listview.xaml.
    /// </summary>
    public static Style ListViewStyle
    {
      get
      {
        if( s_listViewStyle == null )
          s_listViewStyle = ExtractObjectFromResource<Style>( "ListView", "windows10DarkmodeListView" );

        return s_listViewStyle;
      }
    }

    private static Style s_menuItemStyle;
    /// <summary>
    /// MenuItem style read from menu.xaml.
    /// </summary>
    public static Style MenuItemStyle
    {
      get
      {
        if( s_menuItemStyle == null )
          s_menuItemStyle = ExtractObjectFromResource<Style>( "Menu", "windows10DarkmodeMenuItem" );

        return s_menuItemStyle;
      }
    }

    private static Style s_menuStyle;
    /// <summary>
    /// MenuStyle reads windows10DarkmodeMenu from menu.xaml.
    /// </summary>
    public static Style MenuStyle
    {
      get
      {
        if( s_menuStyle == null )
          s_menuStyle = ExtractObjectFromResource<Style>( "Menu", "windows10DarkmodeMenu" );

        return s_menuStyle;
      }
    }

    private static Style s_pageStyle;
    /// <summary>
    /// Loads page.xaml.
    /// </summary>
    public static Style PageStyle
    {
      get
      {
        if( s_pageStyle == null )
          s_pageStyle = ExtractObjectFromResource<Style>( "Page", "windows10DarkmodePage" );

        return s_pageStyle;
      }
    }

    private static Style s_passwordBoxStyle;
    /// <summary>
    /// Mixed-case names still map to one lowercase file, here passwordbox.xaml.
    /// </summary>
    public static Style PasswordBoxStyle
    {
      get
      {
        if( s_passwordBoxStyle == null )
          s_passwordBoxStyle = ExtractObjectFromResource<Style>( "PasswordBox", "windows10DarkmodePasswordBox" );

        return s_passwordBoxStyle;
      }
    }

    private static Style s_progressBarStyle;
    /// <summary>
    /// Loads progressbar.xaml.
    /// </summary>
    public static Style ProgressBarStyle
    {
      get
      {
        if( s_progressBarStyle == null )
          s_progressBarStyle = ExtractObjectFromResource<Style>( "ProgressBar", "windows10DarkmodeProgressBar" );

        return s_progressBarStyle;
      }
    }

    private static Style s_radioButtonStyle;
    /// <summary>
    /// Loads radiobutton.xaml.
    /// </summary>
    public static Style RadioButtonStyle
    {
      get
      {
        if( s_radioButtonStyle == null )
          s_radioButtonStyle = ExtractObjectFromResource<Style>( "RadioButton", "windows10DarkmodeRadioButton" );

        return s_radioButtonStyle;
      }
    }

    private static Style s_repeatButtonStyle;
    /// <summary>
    /// Loads repeatbutton.xaml, a file separate from button.xaml.
    /// </summary>
    public static Style RepeatButtonStyle
    {
      get
      {
        if( s_repeatButtonStyle == null )
          s_repeatButtonStyle = ExtractObjectFromResource<Style>( "RepeatButton", "windows10DarkmodeRepeatButton" );

        return s_repeatButtonStyle;
      }
    }

    private static Style s_resizeGripStyle;
    /// <summary>
    /// Loads resizegrip.xaml.
    /// </summary>
    public static Style ResizeGripStyle
    {
      get
      {
        if( s_resizeGripStyle == null )
          s_resizeGripStyle = ExtractObjectFromResource<Style>( "ResizeGrip", "windows10DarkmodeResizeGrip" );

        return s_resizeGripStyle;
      }
    }

    private static Style s_richTextBoxStyle;
    /// <summary>
    /// Loads richtextbox.xaml.
    /// </summary>
    public static Style RichTextBoxStyle
    {
      get
      {
        if( s_richTextBoxStyle == null )
          s_richTextBoxStyle = ExtractObjectFromResource<Style>( "RichTextBox", "windows10DarkmodeRichTextBox" );

        return s_richTextBoxStyle;
      }
    }

    private static Style s_scrollBarStyle;
    /// <summary>
    /// scrollbar.xaml and scrollviewer.xaml are separate files.
    /// </summary>
    public static Style ScrollBarStyle
    {
      get
      {
        if( s_scrollBarStyle == null )
          s_scrollBarStyle = ExtractObjectFromResource<Style>( "ScrollBar", "windows10DarkmodeScrollBar" );

        return s_scrollBarStyle;
      }
    }

    private static Style s_scrollViewerStyle;
    /// <summary>
    /// Loads scrollviewer.xaml.
    /// </summary>
    public static Style ScrollViewerStyle
    {
      get
      {
        if( s_scrollViewerStyle == null )
          s_scrollViewerStyle = ExtractObjectFromResource<Style>( "ScrollViewer", "windows10DarkmodeScrollViewer" );

        return s_scrollViewerStyle;
      }
    }

    private static Style s_sliderStyle;
    /// <summary>
    /// Loads slider.xaml.
    /// </summary>
    public static Style SliderStyle
    {
      get
      {
        if( s_sliderStyle == null )
          s_sliderStyle = ExtractObjectFromResource<Style>( "Slider", "windows10DarkmodeSlider" );

        return s_sliderStyle;
      }
    }

    private static Style s_statusBarStyle;
    /// <summary>
    /// Loads statusbar.xaml.
    /// </summary>
    public static Style StatusBarStyle
    {
      get
      {
        if( s_statusBarStyle == null )
          s_statusBarStyle = ExtractObjectFromResource<Style>( "StatusBar", "windows10DarkmodeStatusBar" );

        return s_statusBarStyle;
      }
    }

    private static Style s_tabControlStyle;
    /// <summary>
    /// tabcontrol.xaml backs both this property and TabItemStyle.
    /// </summary>
    public static Style TabControlStyle
    {
      get
      {
        if( s_tabControlStyle == null )
          s_tabControlStyle = ExtractObjectFromResource<Style>( "TabControl", "windows10DarkmodeTabControl" );

        return s_tabControlStyle;
      }
    }

    private static Style s_tabItemStyle;
    /// <summary>
    /// Tab item style from tabcontrol.xaml.
    /// </summary>
    public static Style TabItemStyle
    {
      get
      {
        if( s_tabItemStyle == null )
          s_tabItemStyle = ExtractObjectFromResource<Style>( "TabControl", "windows10DarkmodeTabItem" );

        return s_tabItemStyle;
      }
    }

    private static Style s_textBoxStyle;
    /// <summary>
    /// Loads textbox.xaml.
    /// </summary>
    public static Style TextBoxStyle
    {
      get
      {
        if( s_textBoxStyle == null )
          s_textBoxStyle = ExtractObjectFromResource<Style>( "TextBox", "windows10DarkmodeTextBox" );

        return s_textBoxStyle;
      }
    }

    private static Style s_toggleButtonStyle;
    /// <summary>
    /// Loads togglebutton.xaml.
    /// </summary>
    public static Style ToggleButtonStyle
    {
      get
      {
        if( s_toggleButtonStyle == null )
          s_toggleButtonStyle = ExtractObjectFromResource<Style>( "ToggleButton", "windows10DarkmodeToggleButton" );

        return s_toggleButtonStyle;
      }
    }

    private static Style s_toolBarStyle;
    /// <summary>
    /// Reads toolbar.xaml. Windows10DarkmodeToolbarButton, by contrast, comes from button.xaml.
    /// </summary>
    public static Style ToolBarStyle
    {
      get
      {
        if( s_toolBarStyle == null )
          s_toolBarStyle = ExtractObjectFromResource<Style>( "ToolBar", "windows10DarkmodeToolBar" );

        return s_toolBarStyle;
      }
    }

    private static Style s_toolTipStyle;
    /// <summary>
    /// Loads tooltip.xaml.
    /// </summary>
    public static Style ToolTipStyle
    {
      get
      {
        if( s_toolTipStyle == null )
          s_toolTipStyle = ExtractObjectFromResource<Style>( "ToolTip", "windows10DarkmodeToolTip" );

        return s_toolTipStyle;
      }
    }

    private static Style s_treeViewItemStyle;
    /// <summary>
    /// Item style read from treeview.xaml.
    /// </summary>
    public static Style TreeViewItemStyle
    {
      get
      {
        if( s_treeViewItemStyle == null )
          s_treeViewItemStyle = ExtractObjectFromResource<Style>( "TreeView", "windows10DarkmodeTreeViewItem" );

        return s_treeViewItemStyle;
      }
    }

    private static Style s_treeViewStyle;
    /// <summary>
    /// Tree style from the same treeview.xaml.
    /// </summary>
    public static Style TreeViewStyle
    {
      get
      {
        if( s_treeViewStyle == null )
          s_treeViewStyle = ExtractObjectFromResource<Style>( "TreeView", "windows10DarkmodeTreeView" );

        return s_treeViewStyle;
      }
    }

    private static Style s_windowStyle;
    /// <summary>
    /// Reads windows10DarkmodeWindow from window.xaml.
    /// </summary>
    public static Style WindowStyle
    {
      get
      {
        if( s_windowStyle == null )
          s_windowStyle = ExtractObjectFromResource<Style>( "Window", "windows10DarkmodeWindow" );

        return s_windowStyle;
      }
    }
    #endregion Style Based Properties

    #region Support Code

    /// <summary>
    /// Shared by every getter: it builds the resource path, loads the dictionary and returns one
    /// entry. Nothing is cached here, and every call loads and parses the file again.
    /// </summary>
    static private T ExtractObjectFromResource<T>( string xamlResourceDictionaryFileName, string objectKeyName )
    {
      // ChangeExtension replaces any existing extension, so "Button.txt" would also become
      // "button.xaml". ToLower applies to the folder part as well, as in "Resources/Brushes" to
      // "resources/brushes.xaml".
      string fileName = Path.ChangeExtension( xamlResourceDictionaryFileName, "xaml" ).ToLower();

      // The URI is relative and resolved against the application. The as cast yields null when the
      // loaded root element is not a ResourceDictionary.
      ResourceDictionary themeResourceDictionary = Application.LoadComponent( new Uri( @"/Xceed.Wpf.Themes.Windows10Darkmode;component/xaml/" + fileName, UriKind.Relative ) ) as ResourceDictionary;

      // A non-dictionary root becomes an ArgumentException that names the original, unlowered file
      // argument.
      if( themeResourceDictionary == null )
      {
        throw new ArgumentException( xamlResourceDictionaryFileName + " does not represent an existing or valid ResourceDictionary xaml file.", "xamlResourceDictionaryFileName" );
      }

      // A missing key makes the indexer return null, which casts to null for these reference
      // types, so the calling getter returns null and retries on the next read. An entry of
      // another type throws InvalidCastException.
      return ( T ) themeResourceDictionary[ objectKeyName ];
    }

    #endregion Support Code
  }
}
