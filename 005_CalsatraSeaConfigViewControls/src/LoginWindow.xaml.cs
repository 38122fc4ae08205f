/*
 * Modal sign-in dialog: the constructor fills in the username and an optional message, and the
 * password starts blank. Only OK copies the entered username and password into the public
 * properties and sets DialogResult to true. Cancel or the close command ends the dialog without a
 * true result, so callers should read the properties only after a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Calsatra.SeaConfig.ViewControls
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow(string username, string message = "")
        {
            InitializeComponent();
            // Username keeps the value passed in until OK replaces it with the edited text.
            Username = username;
            textUsername.Text = Username;
            textMessage.Text = message;
            Password = "";
            watermarkPassword.Text = Password;
        }
        #region Properties 
        public string Username
        {
            get;
            set;
        }
        public string Password
        {
            get;
            set;
        }

        #endregion
        #region EventHandler

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            Username = textUsername.Text;
            Password = watermarkPassword.Password;
            this.DialogResult = true;
            this.Close();
        }

        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void CommandBinding_Executed_Close(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }
        #endregion
    }
}
