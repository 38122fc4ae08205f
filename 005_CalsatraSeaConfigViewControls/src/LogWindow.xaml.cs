/*
 * WPF window that downloads the instrument's logs, shows each one as text in its own tab, and lets
 * the user add a comment to the deployment log. Init stores the instrument and whether the system
 * logs are wanted; both are read when the content first renders, so Init must come before the
 * window is shown. Each log is downloaded to a temporary file and then read line by line into a
 * text box. Failures are logged and reported with a busy message instead of being thrown.
 */
using Common.Logging;
using Calsatra.Driver.AD2CP.BBP;
using Calsatra.Driver.AD2CP.Instrument;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calsatra.SeaConfig.ViewControls
{
    /// <summary>
    /// Interaction logic for LogWindow.xaml
    /// </summary>
    public partial class LogWindow : Window
    {
        private IInstrument instrument;
        /// <summary>
        /// When false, the System and SEC tabs are removed and those two logs are never downloaded.
        /// </summary>
        private bool sysLog;
        private readonly ILog log = LogManager.GetLogger(typeof(LogWindow));


        public LogWindow()
        {
            InitializeComponent();
            this.StateChanged += new System.EventHandler(this.MainWindowStateChangeRaised);
        }

        #region EventHandler

        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void CommandBinding_Executed_Minimize(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }
        private void CommandBinding_Executed_Maximize(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }
        private void CommandBinding_Executed_Restore(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }
        private void CommandBinding_Executed_Close(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }
        /// <summary>
        /// A maximized window gets an 8-unit border and shows Restore in place of Maximize; any
        /// other state removes the border and shows Maximize again.
        /// </summary>
        private void MainWindowStateChangeRaised(object sender, EventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                this.MainWindowBorder.BorderThickness = new System.Windows.Thickness(8);
                this.RestoreButton.Visibility = System.Windows.Visibility.Visible;
                this.MaximizeButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.MainWindowBorder.BorderThickness = new System.Windows.Thickness(0);
                this.RestoreButton.Visibility = System.Windows.Visibility.Collapsed;
                this.MaximizeButton.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #endregion
        #region Methods

        public void Init(IInstrument instrument, bool sysLog)
        {
            this.instrument = instrument;
            this.sysLog = sysLog;
        }

        public  void DisplayBBPLog(IInstrument instrument, LogType logType, TextBox displayControl)
        {
            displayControl.Clear();

            // GetTempFileName creates the file straight away, so the reading step below still runs
            // after a failed download and shows whatever the file holds.
            string tempFileAbsolute = System.IO.Path.GetTempFileName();

            //Choose dump option
            try
            {
                instrument.DownloadLog(logType, tempFileAbsolute);
            }
            catch (TimeoutException ex)
            {
                // A timeout shows two message boxes, first the exception text and then the busy
                // message, and is logged only at debug level; any other error is logged as an
                // error.
                MessageBox.Show(ex.Message);
                log.Debug("Unable to download dump Log", ex);
                MessageBox.Show("The Instrument is busy. Please try again later.");
            }
            catch (Exception ex)
            {
                log.Error("Unable to download dump Log", ex);
                MessageBox.Show("The instrument is busy. Please try again later.");
            }

            using (System.IO.StreamReader sr = new StreamReader(tempFileAbsolute, System.Text.Encoding.ASCII))
            {
                // Peek returns -1 at the end of the stream; a newline is appended after every
                // line, so an empty file leaves the box empty and any other file ends with a
                // trailing newline.
                while (sr.Peek() > -1)
                {
                    displayControl.AppendText(sr.ReadLine());
                    displayControl.AppendText(Environment.NewLine);
                }
            }
        }


        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                // An empty comment does nothing; the comment is cleared only if the write and the
                // reload do not throw, so after a failure the text stays for another try.
                if (!String.IsNullOrEmpty(Comment.Text))
                {
                    instrument.WriteLog(LogType.Deployment, Comment.Text);
                    DisplayBBPLog(instrument, LogType.Deployment, txtDeployment);
                    Comment.Text = String.Empty;
                }
            }
            catch (Exception ex)
            {
                log.Error("Unable to write deployment Log", ex);
                MessageBox.Show("The instrument is busy. Please try again later.");
            }
            finally
            {
                // Resetting the cursor in finally restores the normal cursor even when the write
                // throws.
                Mouse.OverrideCursor = null;
            }
        }

        private void Comment_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter is marked as handled so the key press goes no further; the comment is sent
            // only by the button.
            if(e.Key == Key.Enter)
            {
                // DO nothing
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs after the first render, so the window is already visible, with a wait cursor, while
        /// the logs download.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            if (!sysLog)
            {
                // The tabs are removed from the control, not just hidden, when system logs are not
                // wanted.
                tabControl.Items.Remove(tabSystem);
                tabControl.Items.Remove(tabSEC);

            }
            DisplayBBPLog(instrument, LogType.Instrument, txtInstrument);
            DisplayBBPLog(instrument, LogType.Deployment, txtDeployment);
            if (sysLog)
            {
                DisplayBBPLog(instrument, LogType.System, txtSystem);

                //Produce the input parameter to the file for Security log dump
                //Since it is a binary file we need create a random Name.

                string tempFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
                // The SEC log uses a random name from GetRandomFileName, which does not create a
                // file, and it is read only if the download succeeds; a failure skips the read
                // completely.
                try
                {
                    instrument.DownloadLog(LogType.Sec, tempFile);

                    using (System.IO.StreamReader sr = new StreamReader(tempFile, System.Text.Encoding.ASCII))
                    {
                        while (sr.Peek() > -1)
                        {
                            txtSEC.AppendText(sr.ReadLine());
                            txtSEC.AppendText(Environment.NewLine);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Unable to download security Log", ex);
                    MessageBox.Show("The instrument is busy. Please try again later.");
                }
            }
            Mouse.OverrideCursor = null;
        }

     }
}
