/*
 * Code-behind for a window that shows an AppDeployConfigSummaryUserControl by default, exposes the
 * hosted content so callers can swap it, and closes the window through its close command binding.
 */
using System.Windows;
using System.Windows.Input;

namespace Calsatra.SeaConfig.ViewControls
{
    public partial class AppDeployConfigSummaryWindow
    {
        public AppDeployConfigSummaryWindow() 
        {
            InitializeComponent();
            configSummaryDataTable.Content = new AppDeployConfigSummaryUserControl();
        }

        /// <summary>
        /// Reads and replaces the content of configSummaryDataTable, so setting it discards the
        /// summary control the constructor placed there.
        /// </summary>
        public object ConfigSummaryDataTable
        {
            get { return configSummaryDataTable.Content; }
            set { configSummaryDataTable.Content = value; }
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = true;
        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e) => SystemCommands.CloseWindow(this);
    }
}
