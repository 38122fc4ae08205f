/*
 * Shows a dialog where the user edits a pressure offset and can tick a set-zero-pressure option.
 * The caller passes the current offset to the constructor, shows the window, and reads
 * PressureOffset and SetZeroPressure back only when the dialog result is true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Calsatra.SeaConfig.ViewControls
{
    /// <summary>
    /// Interaction logic for PressureOffsetWindow.xaml
    /// </summary>
    public partial class PressureOffsetWindow : Window
    {
        public PressureOffsetWindow(double pressureOffset)
        {
            InitializeComponent();
           
            PressureOffset = pressureOffset;
            // The "0.##" format drops trailing zeros, so 10 shows as "10" and 10.256 shows as
            // "10.26".
            txtPressureOffset.Text = PressureOffset.ToString("0.##");
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        public double PressureOffset
        {
            get;
            set;
        }

        public bool SetZeroPressure
        {
            get;
            set;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {           
            Close();
        }

        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            double val;

            // The range is inclusive, so 9 and 11 are accepted and 8.99 is rejected. Any text that
            // does not parse keeps the window open and leaves both properties unchanged.
            if (!double.TryParse(txtPressureOffset.Text, out val) || val < 9 || val > 11)
            {
                MessageBox.Show("Invalid setting. Valid range is 9 to 11", "Pressure Offset", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            PressureOffset  = val;
            SetZeroPressure = chkSetZeroPressure.IsChecked.Value;
            // Only the OK path sets DialogResult to true. Cancel and the close command leave it
            // unset, so ShowDialog returns false for those.
            DialogResult = true;
            Close();
        }
    }
}
