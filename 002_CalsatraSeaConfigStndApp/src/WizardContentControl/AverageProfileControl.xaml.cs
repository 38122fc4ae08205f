/*
 * Code-behind for a user control that only loads its XAML in the constructor; its Loaded handler
 * does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calsatra.SeaConfig.StndApp.WizardContentControl
{
    /// <summary>
    /// Interaction logic for AverageProfileControl.xaml
    /// </summary>
    public partial class AverageProfileControl : UserControl
    {
        public AverageProfileControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
