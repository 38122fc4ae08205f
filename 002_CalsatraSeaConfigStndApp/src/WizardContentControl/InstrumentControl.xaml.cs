/*
 * Keeps the instrument-type radio buttons under InstrumentTypePanel in step with
 * InstrumentViewModel.InstrumentTypeEx. When the data context changes, each button is checked when
 * its Tag equals the view model's value, and is enabled only while the view model is offline. A
 * button the user checks writes its Tag back. The updating flag is set around the sync loop so
 * that the Checked events the loop raises don't write back into the view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calsatra.SeaConfig.Core.DeployWizardModel;

namespace Calsatra.SeaConfig.StndApp.WizardContentControl
{
    /// <summary>
    /// The wizard's instrument page. The type buttons carry InstrumentViewModel.InstrumentTypeEx values
    /// ("Signature500", "Signature500,DW", "Signature100,LADCP", ...).
    /// </summary>
    public partial class InstrumentControl : UserControl
    {
        /// <summary>
        /// Set only while the data-context sync loop runs.
        /// </summary>
        private bool updating;

        public InstrumentControl()
        {
            InitializeComponent();
        }

        private InstrumentViewModel ViewModel => DataContext as InstrumentViewModel;

        private System.Collections.Generic.IEnumerable<RadioButton> TypeButtons => InstrumentTypePanel.Children.OfType<RadioButton>();

        /// <summary>Online: only the connected instrument's type is shown.</summary>
        public void HideUnselectedInstrument()
        {
            foreach (var button in TypeButtons)
            {
                // Buttons whose IsChecked is false or null are collapsed, so this relies on the
                // sync having checked the current type first.
                button.Visibility = button.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void InstrumentControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            updating = true;
            foreach (var button in TypeButtons)
            {
                button.IsChecked = (string)button.Tag == ViewModel.InstrumentTypeEx;
                button.IsEnabled = ViewModel.IsOffline;
            }
            updating = false;
        }

        private void RadioButton_InstrumentType_OnChecked(object sender, RoutedEventArgs e)
        {
            if (!updating && ViewModel != null && ViewModel.InstrumentTypeEx != (string)((RadioButton)sender).Tag)
            {
                ViewModel.InstrumentTypeEx = (string)((RadioButton)sender).Tag;
            }
        }
    }
}
