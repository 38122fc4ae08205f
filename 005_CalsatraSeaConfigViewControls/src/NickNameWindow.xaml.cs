/*
 * Edits an instrument nickname in a small dialog. The constructor puts the given name into the
 * text box. OK closes with DialogResult true, while Cancel and the close command close without
 * setting it. NickNameRule checks the entered text, rejecting names that fail the
 * letters-or-digits check, are empty, or are longer than 64 characters.
 */
using Calsatra.SeaConfig.Core.Misc;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calsatra.SeaConfig.ViewControls
{
    /// <summary>
    /// Interaction logic for NickNameWindow.xaml
    /// </summary>
    public partial class NickNameWindow : Window
    {
        private string nickName;


        public NickNameWindow(string nickNameInn)
        {
            InitializeComponent();

            DataContext = this;
            // Assigned to the field directly, so the initial name is not trimmed and raises no
            // change notification. Only the property setter trims.
            nickName = nickNameInn;

            txtNickName.Text = NickName;
        }

        #region Public properties

        public string NickName
        {
            get
            {
                return nickName;
            }

            set
            {
                // Trims every assigned value, so " Probe1 " is stored as "Probe1".
                nickName = value.Trim();
                OnPropertyChanged(nameof(NickName));
            }
        }

        #endregion


        #region event handlers

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves DialogResult unset, so the caller's ShowDialog returns false.
            this.Close();
        }


        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class NickNameRule : ValidationRule
    {
        /// <summary>
        /// The character check runs before the empty and length check, so a name that fails both
        /// shows only the letters-and-numbers message. A 65-letter name passes the first check and
        /// fails the second.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A value that is not a string becomes null, and that null is passed to FileNameHelper
            // before the empty check.
            var name = value as string;
            if (!FileNameHelper.HasOnlyLettersOrDigits(name))
            {
                return new ValidationResult(false, "The name must contain only letters and numbers.");
            }

            else if (string.IsNullOrEmpty(name) || (name.Length > 64))
            {
                return new ValidationResult(false, "The Nickname can not be empty or longer than " + 64 + " characters");
            }

            return new ValidationResult(true, null);
        }
    }
}
