/*
 * A dialog that decodes a two-byte telltale code entered as two numbers, Transmit ID and Data,
 * each kept within 0 to 255. The window is its own DataContext, so its controls bind to
 * TransmitId, Data and ParseResults, and PropertyChanged fires on each accepted change.
 * TelltaleParser.ParseTelltale runs once on construction, on the Parse button, and 300 ms after
 * the last text change while both boxes are filled. A parse error shows a message box and keeps
 * the previous results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace Calsatra.SeaConfig.StndApp
{
    public partial class TellTaleWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first text change with both boxes filled, then reused; its Tick handler
        /// stops it, so each pause in typing triggers one parse.
        /// </summary>
        private DispatcherTimer _parseTimer;

        private int _transmitId;


        public int TransmitId
        {
            get => _transmitId;
            set 
            {
                // Values outside 0..255, or equal to the current value, are ignored without
                // notification; e.g. setting 300 keeps the previous TransmitId.
                if (_transmitId != value
                    && value >= 0
                    && value <= 255) //8-bit max length
                {
                    _transmitId = value;
                    OnPropertyChanged(nameof(TransmitId));
                }
            }
        }



        private int _data;
        public int Data
        {
            get => _data;
            set 
            {
                // Same 0..255 rule as TransmitId.
                if (_data != value
                    && value >= 0
                    && value <= 255) //8-bit max length
                {
                    _data = value;
                    OnPropertyChanged(nameof(Data));
                }
            }
        }


        private List<KeyValuePair<string, object>> _parseResults;
        public List<KeyValuePair<string, object>> ParseResults
        {
            get => _parseResults;
            set
            {
                _parseResults = value;
                OnPropertyChanged(nameof(ParseResults));
            }
        }


        // =========================
        // CONSTRUCTOR
        // =========================
        public TellTaleWindow()
        {
            InitializeComponent();

            this.DataContext = this; // IMPORTANT for bindings

            // Parses once with both values at 0, so the results list has content before any input.
            ParseTelltaleData();
        }

        // =========================
        // EVENTS
        // =========================
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text that does not parse as an int, so digits pass but letters or
            // a minus sign do not.
            e.Handled = !int.TryParse(e.Text, out _);
        }

        private void ParseButton_Click(object sender, RoutedEventArgs e)
        {
            ParseTelltaleData();
        }

        private void ParseTelltaleData()
        {
            try
            {
                // Reads the TransmitId and Data properties, not the text boxes.
                var result = TelltaleParser.ParseTelltale(TransmitId, Data);

                // Assigning a new list raises PropertyChanged, so bound views pick up the new
                // results.
                ParseResults = new List<KeyValuePair<string, object>>(result);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error parsing telltale: {ex.Message}",
                                "Parse Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        
        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            TelltaleParser.ParseTelltale(0x12, 0x34);
        }
        // =========================
        // PROPERTY CHANGED
        // =========================
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.TransmitIdTextBox.Text)
               || string.IsNullOrEmpty(this.DataTextBox.Text))
            {
                // No parse while either box is empty.
                return;
            }
            if (_parseTimer == null)
            {
                _parseTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(300)
                };

                _parseTimer.Tick += (s, args) =>
                {
                    _parseTimer.Stop();
                    ParseTelltaleData();
                };
            }

            // Stopping before Start restarts the 300 ms wait on every change, so parsing waits
            // until typing pauses.
            _parseTimer.Stop();
            _parseTimer.Start();
        }
    }
}
