/*
 * An About window that shows a fixed product name and the running program's version, and closes
 * with a true DialogResult when OK is clicked.
 */
using System.Reflection;
using System.Windows;

namespace Calsatra.WPFTools
{
    /// <summary>
    /// About box: product name and version of the program.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            // GetEntryAssembly is null when the process was not started by managed code, and then
            // this library's own version is shown.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            productText.Text = "SeaShow";
            versionText.Text = "Version " + assembly.GetName().Version;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
