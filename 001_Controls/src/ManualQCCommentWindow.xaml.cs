/*
 * Dialog that shows the selected time range as day/month/year times and collects a comment. OK
 * requires non-empty text, stores it in Comment and closes with DialogResult true, while Cancel
 * closes with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Calsatra.SeaReport.Flow.Controls
{
    /// <summary>
    /// Interaction logic for ManualQCCommentWindow.xaml
    /// </summary>
    public partial class ManualQCCommentWindow : Window
    {
        public ManualQCCommentWindow(DateTime startTime, DateTime endTime)
        {
            InitializeComponent();

            startFrom_tbl.Text = string.Format( "From: {0:dd/MM/yyyy HH:mm:ss}",startTime);
            toEnd_tbl.Text = string.Format("To:     {0:dd/MM/yyyy HH:mm:ss}",endTime);
        }

        public string Comment { get; set; }

        private void ok_btn_click(object sender , RoutedEventArgs e)
        {
            if(string.IsNullOrEmpty(comment_tb.Text))
            {
                MessageBox.Show("Comment must not be empty");
                return;
            }

            // Comment is set only on this path, so callers should read it only after a true dialog
            // result.
            Comment = comment_tb.Text;
            this.DialogResult = true;
            this.Close();
        }

        private void cancel_btn_click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();

        }
    }
}
