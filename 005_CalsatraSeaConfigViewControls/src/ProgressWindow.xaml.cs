/*
 * Shows a progress dialog that a long-running task updates through Update, SetDescription and
 * SetMarqueeStyle while the task polls CancelRequest and IsClosed. Update posts its work to the
 * window's dispatcher, so a worker thread may call it. SetDescription and SetMarqueeStyle touch
 * controls directly and must run on the UI thread. Any attempt to close the window raises
 * CancelRequest. DisableClose can veto the close, and IsClosed becomes true only once closing has
 * finished.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;


namespace Calsatra.SeaConfig.ViewControls
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window, INotifyPropertyChanged
    {

        public ProgressWindow()
        {
            InitializeComponent();
            PbStatus.Maximum = 100.0;
            PbStatus.Minimum = 0.0;
            Title = "Progress";
            DisableClose = false;
            CancelRequest = false;
            
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        public bool DisableClose { get; set; }

        public bool IsClosed { get; private set; }

        public bool CancelRequest { get; private set; }

        public void SetDescription(string progressDescription)
        {
            if (progressDescription == null)
                return;

            // Descriptions longer than 60 characters are cut to their first 60 characters.
            TB_PbText.Text = progressDescription.Length > 60 ? progressDescription.Substring(0, 60) : progressDescription;
        }

        /// <summary>
        /// This switches the bar to indeterminate mode and does not shorten the text.
        /// </summary>
        public void SetMarqueeStyle(string description)
        {
            TB_PbText.Text = description;
            PbStatus.IsIndeterminate = true;
        }

        public void Update(double progress, string progressDescription = null, string progressInfo = null)
        {
            // BeginInvoke queues the work and returns at once, so the controls may change after
            // the call has already returned.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A NaN progress value skips the whole update, including the description and info
                // text.
                if (!Double.IsNaN(progress))
                {
                    // The cast truncates before clamping to 0..100. For example, 42.7 gives 42,
                    // 150 gives 100 and -5 gives 0.
                    PbStatus.Value = Math.Max(Math.Min((int)progress, PbStatus.Maximum), 0);
                    if (progressDescription != null)
                    {
                        string trimmed = (progressDescription.Length > 60) ? progressDescription.Substring(0, 60) : progressDescription;
                        // The percentage comes from the raw progress, not the clamped bar value.
                        // For example, 42.7 prints "43%" and 150 prints "150%".
                        TB_PbText.Text = string.Format("{0}... {1:0}%", trimmed, progress);
                    }
                    if (progressInfo != null)
                    {
                        // Each info string becomes a new line of the log, and the view scrolls so
                        // the newest line is visible.
                        TB_PbInfo.Text += progressInfo + Environment.NewLine;
                        SV_PbInfo.ScrollToEnd();
                    }
                }    
            }));
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }     

        private void Button_Deploy_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            CancelRequest = true;
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // This runs for every close path, including Deploy and a close that DisableClose then
            // cancels, so CancelRequest is true after any close attempt.
            CancelRequest = true;  
            // While DisableClose is true, the buttons and the close command all fail to close the
            // window.
            e.Cancel = DisableClose;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // IsClosed is set only after the base close handling has finished.
            IsClosed = true;
        }
    }
}
