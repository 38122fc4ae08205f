/*
 * Modal dialog for editing the user data folder and the tooltip preference. The constructor seeds
 * both values, and each property setter raises PropertyChanged so bound controls stay in step. The
 * folder can be typed or chosen with a folder picker. OK creates the folder and sets DialogResult
 * to true, while Cancel closes without it. The chosen values are left in the two properties for
 * the opener to read.
 */
#region Namespaces
using Microsoft.WindowsAPICodePack.Dialogs;

using Calsatra.Windows.Common;

using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

#endregion Namespaces

namespace Calsatra.SeaConfig.StndApp
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    public partial class PreferencesWindow : Window, INotifyPropertyChanged
    {
        #region Instance Fields

        private string _userDataFolder;
        private bool _enableTooltips;

        #endregion Instance Fields

        #region Constructors

        public PreferencesWindow(string userDataFolder, bool enableTooltips)
        {
            // The XAML must be loaded before the tooltip property, data context and bound
            // properties are set on it.
            InitializeComponent();

            // bind tooltips to the window
            SetValue(ToolTipBehavior.ToolTipEnabledProperty, enableTooltips);
            // Set before the properties are assigned, so the change notifications below already
            // reach the bindings.
            DataContext = this;

            UserDataFolder = userDataFolder;
            EnableTooltips = enableTooltips;
        }

        #endregion Constructors

        #region Instance Properties

        public string UserDataFolder
        {
            get => _userDataFolder;
            set
            {
                _userDataFolder = value;
                OnPropertyChanged(nameof(UserDataFolder));
            }
        }

        public bool EnableTooltips
        {
            get => _enableTooltips;
            set
            {
                _enableTooltips = value;
                // Also writes the attached tooltip property, so toggling the setting turns
                // tooltips on or off in this dialog at once.
                SetValue(ToolTipBehavior.ToolTipEnabledProperty, _enableTooltips);
                OnPropertyChanged(nameof(EnableTooltips));
            }
        }

        #endregion Instance Properties

        #region Window Event Handlers

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            // Creates every missing directory along the path and does nothing if the folder
            // already exists. If it throws, DialogResult is never set to true.
            Directory.CreateDirectory(UserDataFolder);

            // A true DialogResult is what makes ShowDialog report acceptance; Cancel leaves it
            // unset.
            DialogResult = true;
            Close();
        }

        #endregion Window Event Handlers

        #region Folder Selector Button Handlers

        /// <summary>
        /// The picker opens at the current folder. Cancelling it leaves UserDataFolder unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog
            {
                InitialDirectory = UserDataFolder,
                IsFolderPicker = true
            };
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                UserDataFolder = dialog.FileName;
            }
        }

        #endregion Folder Selector Button Handlers

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged Members

        #region Instance Methods

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }

        #endregion Instance Methods

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }
    }
}
