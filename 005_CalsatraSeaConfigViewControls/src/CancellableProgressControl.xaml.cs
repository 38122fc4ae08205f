using System;
using System.Threading;
using System.Windows.Controls;
using System.ComponentModel;

namespace Calsatra.SeaConfig.ViewControls
{
    /// <summary>
    ///     Represents a UserControl that provides a progress bar and cancel button.
    /// </summary>
    public partial class CancellableProgressControl : UserControl, INotifyPropertyChanged
    {
        private bool progressIsIndeterminate;
        private double progressValue;
        private string progressDescription = "";
        private string baseProgressDescription = "";

        private bool cancelStage;

        /// <summary>
        /// Replaced after every cancel and on Reset. A token handed out earlier keeps its cancelled
        /// state, while later callers of GetCancellationToken get an uncancelled one.
        /// </summary>
        private CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

        /// <summary>Initializes a new instance of the <see cref="CancellableProgressControl"/> class.</summary>
        public CancellableProgressControl()
        {
            this.InitializeComponent();
            // The XAML bindings resolve against this control's own properties.
            this.DataContext = this;
        }

        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises the PropertyChanged event.</summary>
        /// <param name="propertyName">The property name.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///     Enables marquee animation for the progress bar.
        /// </summary>
        /// <param name="progressDescription">The description of progress.</param>
        public void SetMarqueeStyle(string progressDescription = null)
        {
            if (progressDescription != null)
            {
                this.ProgressDescription = progressDescription;
                // Kept as the prefix for later Update calls that pass no description.
                this.baseProgressDescription = progressDescription;
            }
            this.ProgressIsIndeterminate = true;
        }

        /// <summary>
        ///     Updates the current progress and progress description.
        /// </summary>
        /// <param name="progress">The progress in percent.</param>
        /// <param name="progressDescription">The description of progress.</param>
        public void Update(double progress, string progressDescription = null)
        {
            // While the cancel stage is shown, progress updates are ignored, so "Cancelling..."
            // stays visible until Reset clears CancelStage.
            if (!CancelStage)
            {
                if (progressDescription != null)
                {
                    // A non-null description becomes the prefix for every later call that passes
                    // null.
                    this.baseProgressDescription = progressDescription;
                }

                // The bar value is truncated and clamped to 0..100, while the text keeps the raw
                // value with two decimals. For example, 42.97 gives bar 42 and "Saving 42.97%",
                // and 123.4 gives bar 100 and "Saving 123.40%".
                this.ProgressValue = Math.Max(Math.Min((int)progress, 100), 0);
                this.ProgressDescription = string.Format("{0} {1:0.00}%", this.baseProgressDescription, progress);
                this.ProgressIsIndeterminate = false;
            }
        }

        /// <summary>Gets or sets a value indicating whether the progress bar is in marquee mode or not.</summary>
        public bool ProgressIsIndeterminate
        {
            get { return this.progressIsIndeterminate; }
            set
            {
                this.progressIsIndeterminate = value;
                OnPropertyChanged("ProgressIsIndeterminate");
            }
        }

        /// <summary>Gets or sets the current progress value.</summary>
        public double ProgressValue
        {
            get { return this.progressValue; }
            set
            {
                this.progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        /// <summary>Gets or sets the progress description.</summary>
        public string ProgressDescription
        {
            get { return this.progressDescription; }
            set
            {
                this.progressDescription = value;
                OnPropertyChanged("ProgressDescription");
            }
        }

        /// <summary>Gets or sets a value indicating whether showing the cancellation stage or not.</summary>
        public bool CancelStage
        {
            get { return this.cancelStage; }
            set
            {
                this.cancelStage = value;
                OnPropertyChanged("CancelStage");
            }
        }

        /// <summary>Gets a cancel token which can be used to check if the user has canceled an operation.</summary>
        /// <returns>A cancel token to use for notification about cancellation requests.</returns>
        public CancellationToken GetCancellationToken()
        {
            // Returns the current source's token. Callers must fetch it again after a cancel or
            // Reset to get the new source's token.
            return this.cancelTokenSource.Token;
        }

        /// <summary>Resets the state of the CancellableProgressControl.</summary>
        public void Reset()
        {
            this.CancelStage = false;
            // A fresh source lets the next operation start uncancelled. Tokens obtained before
            // this call are not affected.
            this.cancelTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        ///     Cancel button's click handler.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Event Arguments</param>
        private void ButtonBase_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cancel must come before the source is swapped. Otherwise holders of the current
            // token would never see the request.
            this.cancelTokenSource.Cancel();
            this.ProgressDescription = "Cancelling...";
            this.CancelStage = true;
            this.cancelTokenSource = new CancellationTokenSource();
        }
    }
}
