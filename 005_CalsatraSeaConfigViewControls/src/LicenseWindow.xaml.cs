/*
 * WPF window that lists the licenses on an instrument and lets the user enter a new key. The
 * constructor points the shared static callback of LicenseKeyRule at this window's Validate
 * method, so checking a key means trying to add it to the instrument. The button pushes the text
 * box binding, its validation runs Validate, and a successful add reloads the grid, while a
 * failure shows up as an invalid-key error. Init must be called before use, because the list, the
 * tooltips and the log-folder link all depend on the instrument and context it stores.
 */
using Calsatra.Driver.AD2CP.BBP;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.SeaConfig.Core;
using Calsatra.Windows.Common;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calsatra.SeaConfig.ViewControls
{
    /// <summary>
    /// Interaction logic for LicenseWindow.xaml
    /// </summary>
    public partial class LicenseWindow : Window, INotifyPropertyChanged
    {
        private Driver.AD2CP.Instrument.IInstrument instrument;
        private CoreContext coreContext = null;

        /// <summary>
        /// Bound to the data grid; RefreshLicenses replaces its whole contents from the instrument
        /// rather than merging new entries in.
        /// </summary>
        public ObservableCollection<LicenseItem> LicenseItems { get; } =
            new ObservableCollection<LicenseItem>();
        public LicenseWindow()
        {
            InitializeComponent();
            DataContext = this;
            //Populate the grid with the license key items
            dataGridLicenses.ItemsSource = LicenseItems;
            //Setup the Validation callback in the ValidationRule object
            Calsatra.SeaConfig.ViewControls.LicenseKeyRule.validate = Validate;
        }

        #region Properties 
        string licenseKey = "";
        public string LicenseKey
        {
            get
            {
                return licenseKey;
            }
            set
            {
                licenseKey = value;
                OnPropertyChanged("LicenseKey");
            }
        }

        #endregion
        #region EventHandler

        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void CommandBinding_Executed_Close(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Order matters here: the instrument is stored before RefreshLicenses reads its license
        /// list, while the coreContext field is set last, so the error brushes and the log-folder
        /// link only work after Init returns.
        /// </summary>
        public void Init(Driver.AD2CP.Instrument.IInstrument instrument, CoreContext coreContext)
        {
            this.instrument = instrument;
            this.SetValue(ToolTipBehavior.ToolTipEnabledProperty, coreContext.EnableTooltips);
            RefreshLicenses();
            tbKey.Focus();
            this.coreContext = coreContext;
        }
        private void TextBlock_CalsatraWeb_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://www.vendor.example") { UseShellExecute = true });
        }
        private void TextBlock_CalsatraEmail_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(new ProcessStartInfo("mailto:support@vendor.example") { UseShellExecute = true });
        }
        private void TextBlock_SupportFile_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the application log folder path through the shell; coreContext stays null
            // until Init has finished.
            Process.Start(new ProcessStartInfo(coreContext.AppLogFolderPath) { UseShellExecute = true });
        }

        private void AddLicense(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                try
                {
                    instrument.AddLicense(tbKey.Text);
                    RefreshLicenses();
                }
                catch (BBPException ex)
                {
                    // Only an Error response marks the text box with the error brushes; other
                    // BBPException responses leave it unchanged and nothing is refreshed, and
                    // exceptions of other types are not caught here.
                    if (ex.Response == CommandResult.Error)
                    {
                        tbKey.Background = coreContext.AppStyles.ErrorBackgroundBrush;
                        tbKey.BorderBrush =  coreContext.AppStyles.ErrorBorderBrush;
                    }
                }
            }
        }

        private void RefreshLicenses()
        {
            LicenseItems.Clear();
            foreach (LicenseItem li in instrument.Licenses)
            {
                LicenseItems.Add(li);
            }
        }

        /// <summary>
        /// Provides the validate method that is registered to be called by the LicenceKeyRule class
        /// </summary>
        /// <param name="key">key to validate</param>
        private void Validate(string key)
        {
            // A null or empty key adds nothing and returns normally, so LicenseKeyRule reports it
            // as valid.
            if (!string.IsNullOrEmpty(key))
            {
                try
                {
                    instrument.AddLicense(tbKey.Text);
                    RefreshLicenses();
                }
                catch (BBPException ex)
                {
                    // Letting the exception out is what makes LicenseKeyRule return its
                    // invalid-key result; exceptions of other types also leave the try and have
                    // the same effect.
                    throw ex;
                }
            }
        }

        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Forcing the binding to update runs its validation rules, and that is what submits
            // the key to the instrument through Validate.
            tbKey.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
