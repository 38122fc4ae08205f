/*
 * Code-behind for an about dialog that binds to itself to show the installation kind and version,
 * and whose clickable text blocks open external targets through the Windows shell. One handler
 * opens the application's log folder.
 */
#region Namespaces

using Calsatra.Windows.Common;

using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

#endregion Namespaces

namespace Calsatra.SeaConfig.StndApp
{
    #region Class: AboutWindow

    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        #region Instance Properties

        public bool IsStandAloneInstallation => Properties.Settings.Default.IsStandAloneInstallation;

        public static string Version =>
            $"{(Properties.Settings.Default.IsStandAloneInstallation ? @"Stand Alone" : @"Microsoft Store" )} v{AssemblyInfo.Version.Major}.{AssemblyInfo.Version.Minor}.{AssemblyInfo.Version.Build}";

        #endregion Instance Properties

        #region Constructors

        public AboutWindow()
        {
            InitializeComponent();

            // Makes this window the binding source, so the XAML can read IsStandAloneInstallation
            // and Version directly.
            DataContext = this;
        }

        #endregion Constructors

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The close command is always enabled.
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void TextBlock_SDonStore_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // UseShellExecute lets the shell hand the URI to its registered handler instead of
            // trying to run it as an executable.
            Process.Start(new ProcessStartInfo(@"ms-windows-store://pdp/?ProductId=YOUR_STORE_PRODUCT_ID") { UseShellExecute = true });
        }

        private void TextBlock_CalsatraWeb_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(new ProcessStartInfo(@"https://www.vendor.example") { UseShellExecute = true });
        }

        private void TextBlock_CalsatraEmail_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(new ProcessStartInfo("mailto:support@vendor.example") { UseShellExecute = true });
        }

        private void TextBlock_SupportFile_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The folder path is opened through the shell, so it shows in the default file
            // browser.
            Process.Start(new ProcessStartInfo(App.CoreContext.AppLogFolderPath) { UseShellExecute = true });
        }
    }

    #endregion Class: AboutWindow
}
