/*
 * Code-behind that turns radio-button and spinner events into changes on the ApplicationViewModel
 * held in DataContext. The Concurrent handlers rebuild the Application flag set from the clicked
 * button's Tag and, when it differs, regenerate ApplicationPlan through ToPlan before assigning
 * Application. The alternating handlers and Spinner_OnSpin keep one shared AlternatingRatio in
 * step with per-mode stored ratios and with the text shown in three ButtonSpinners. The suspend
 * field stops the Checked handlers from acting while another one is mid-update, and stepIn makes
 * the first alternating check keep the view model's current ratio.
 */
using Calsatra.Core.Common;
using Calsatra.SeaConfig.Core.DeployWizardModel;
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;
using Application = Calsatra.SeaConfig.Core.DeployWizardModel.Application;

namespace Calsatra.SeaConfig.StndApp.WizardContentControl
{
    /// <summary>
    /// Interaction logic for ApplicationControl.xaml
    /// </summary>
    public partial class ApplicationControl : UserControl
    {
        private int ratioOptionIndex;
        /// <summary>
        /// Returns the ratioOptions entry at ratioOptionIndex, so that index must stay between 0
        /// and 19.
        /// </summary>
        public string RatioOption
        {
            get { return ratioOptions[ratioOptionIndex]; }
        }

        /// <summary>
        /// Array of options of ratio alternating profiles.
        /// </summary>
        private string[] ratioOptions = {
                                            " 1 : 1  ",
                                            " 2 : 1  ",
                                            " 3 : 1  ",
                                            " 4 : 1  ",
                                            " 5 : 1  ",
                                            " 6 : 1  ",
                                            " 7 : 1  ",
                                            " 8 : 1  ",
                                            " 9 : 1  ",
                                            "10 : 1  ",
                                            "11 : 1  ",
                                            "12 : 1  ",
                                            "13 : 1  ",
                                            "14 : 1  ",
                                            "15 : 1  ",
                                            "16 : 1  ",
                                            "17 : 1  ",
                                            "18 : 1  ",
                                            "19 : 1  ",
                                            "20 : 1  " };

        /// <summary>
        /// Set at the start of each Checked handler and cleared at its end; any Checked handler
        /// entered while it is true returns at once, so changes made to the view model during one
        /// update cannot start a second one.
        /// </summary>
        private bool suspend;
        /// <summary>
        /// True until the first ToggleButton_Alternating_OnChecked call; that first call only
        /// refreshes the spinners and does not overwrite vm.AlternatingRatio from a stored per-mode
        /// ratio.
        /// </summary>
        private bool stepIn = true;

        public ApplicationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the shared AlternatingRatio into the stored ratio of every mode flag present in
        /// vm.Application. The checks are independent ifs, so an Application with several of these
        /// flags gets the same ratio written to several stored fields.
        /// </summary>
        private void UpdateRatio()
        {
            if (DataContext == null) return;
            var vm = DataContext as ApplicationViewModel;
            if (vm == null) return;
        
            if (vm.Application.HasFlag(Application.AvgFine))
            {
                vm.AlternatingRatioAvgFine = vm.AlternatingRatio;
            }

            if (vm.Application.HasFlag(Application.BurstVerticalBeam))
            {
                vm.AlternatingRatioAvgBurstVBeam = vm.AlternatingRatio;
            }

            if (vm.Application.HasFlag(Application.ExtBurstHR))
            {
                vm.AlternatingRatioAvgBurstVBeamHr = vm.AlternatingRatio;
            }

            if (vm.Application.HasFlag(Application.BurstTide))
            {
                vm.AlternatingRatioAvgTide = vm.AlternatingRatio;
            }
        }

        /// <summary>
        /// Shows vm.AlternatingRatio on the three spinners by mapping ratio n to ratioOptions[n -
        /// 1], e.g. ratio 4 shows " 4 : 1  ". It requires each radio button's parent DockPanel to
        /// hold its ButtonSpinner as the second child and requires AlternatingRatio to be between 1
        /// and 20.
        /// </summary>
        private void UpdateSpinner()
        {
            if (DataContext == null) return;
            var vm = DataContext as ApplicationViewModel;
            if (vm == null) return;
            
            var dockPanel = RadioButtonAvgFine.Parent as DockPanel;
            if (dockPanel != null)
            {
                var spinner = dockPanel.Children[1] as ButtonSpinner;
                if (spinner != null)
                {
                    spinner.Content = ratioOptions[vm.AlternatingRatio - 1];
                }
            }

            dockPanel = RadioButtonAvgBurstVBeam.Parent as DockPanel;
            if (dockPanel != null)
            {
                var spinner = dockPanel.Children[1] as ButtonSpinner;
                if (spinner != null)
                {
                    spinner.Content = ratioOptions[vm.AlternatingRatio - 1];
                }
            }

            dockPanel = RadioButtonAvgTide.Parent as DockPanel;
            if (dockPanel != null)
            {
                var spinner = dockPanel.Children[1] as ButtonSpinner;
                if (spinner != null)
                {
                    spinner.Content = ratioOptions[vm.AlternatingRatio - 1];
                }
            }
        }



        private void ApplicationControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Derives the new ratio from the spinner's current text rather than from the view model:
        /// the text is looked up in ratioOptions, stepped by one and wrapped into 0..max-1. Example
        /// with max 3: " 3 : 1  " is index 2, Increase gives 3, which wraps to 0, so the spinner
        /// shows " 1 : 1  " and AlternatingRatio becomes 1.
        /// </summary>
        private void Spinner_OnSpin(object sender, SpinEventArgs e)
        {
            var spinner = (ButtonSpinner)sender;
            var content = (string)spinner.Content;

            var viewModel = DataContext as ApplicationViewModel;

            // The upper bound defaults to 3 and is raised to 20 only when the alternating
            // application has BurstWaves and the AvgFine/AvgCoarse pair does not apply.
            var max = 3;

            if (DataContext != null)
            {
                var vm = DataContext as ApplicationViewModel;
                if (vm.Application.HasFlag(Application.AvgFine) &&
                    vm.AlternatingApplication.HasFlag(Application.AvgCoarse))
                    max = 3;
                else if (vm.AlternatingApplication.HasFlag(Application.BurstWaves))
                    max = 20;
            }

            if (viewModel != null)
                max = System.Math.Min(viewModel.AlternatingOptions, max);

            // Text not found in ratioOptions gives -1, so Increase lands on index 0 and Decrease
            // wraps to max - 1.
            var index = System.Array.IndexOf(ratioOptions, content);

            if (e.Direction == SpinDirection.Increase)
                index++;
            else
                index--; 

            if (index < 0)
                index = max - 1;
            else if (index >= max)
                index = 0;

            spinner.Content = ratioOptions[index];


            if (viewModel != null)
                viewModel.AlternatingRatio = index + 1;

            // Runs after AlternatingRatio is set so the new value is stored for each active mode.
            UpdateRatio();
        }


        /// <summary>
        /// After the first call, loads the stored ratio that matches the checked radio button into
        /// AlternatingRatio, then redraws all three spinners from it.
        /// </summary>
        private void ToggleButton_Alternating_OnChecked(object sender, RoutedEventArgs e)
        {
            if (DataContext == null) return;
            var vm = DataContext as ApplicationViewModel;
            if (vm == null) return;
            var radioButton = sender as RadioButton;
            if (radioButton == null) return;

            if (suspend) return;

            suspend = true;

            if (!stepIn)
            {
                // Matching relies on the exact x:Name strings; a button with any other name leaves
                // AlternatingRatio unchanged.
                if (radioButton.Name == "RadioButtonAvgFine")
                    vm.AlternatingRatio = vm.AlternatingRatioAvgFine;

                if (radioButton.Name == "RadioButtonAvgBurstVBeam")
                    vm.AlternatingRatio = vm.AlternatingRatioAvgBurstVBeam;

                if (radioButton.Name == "RadioButtonAvgTide")
                    vm.AlternatingRatio = vm.AlternatingRatioAvgTide;
            }

            stepIn = false;

            UpdateSpinner();

            suspend = false;
        }

        private void ToggleButton_Alternating_OnUnchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Builds a new Application from the Tag of the checked radio button, which Enum.Parse
        /// reads as an Application member name. If an alternating application was active, it is
        /// cleared and the new set starts from the Tag value alone.
        /// </summary>
        private void AverageProfile_Concurrent_OnChecked(object sender, RoutedEventArgs e)
        {
            if (DataContext == null) return;
            var vm = DataContext as ApplicationViewModel;
            if (vm == null) return;
            var radioButton = sender as RadioButton;
            if (radioButton == null) return;

            if (suspend) return;

            suspend = true;


            var previousApp = vm.Application;
            var currentApp = vm.Application;
            var otherApp = (Application)System.Enum.Parse(typeof(Application), ((RadioButton)sender).Tag.ToString());

            if (vm.AlternatingApplication != Application.None)
            {
                vm.AlternatingApplication = Application.None;

                currentApp = otherApp;
            }

            // In a concurrent set, only the first of AvgIce, AvgIceThick or Avg found in this
            // order is replaced by the Tag value; the other flags stay.
            if (ApplicationConfigHelper.IsConcurrent(currentApp))
            {
                if (currentApp.HasFlag(Application.AvgIce))
                {
                    currentApp = (currentApp.RemoveFlag(Application.AvgIce)) | otherApp;
                }
                else if (currentApp.HasFlag(Application.AvgIceThick))
                {
                    currentApp = (currentApp.RemoveFlag(Application.AvgIceThick)) | otherApp;
                }
                else if (currentApp.HasFlag(Application.Avg))
                {
                    currentApp = (currentApp.RemoveFlag(Application.Avg)) | otherApp;
                }
            }
            else if (vm.InstrumentType == InstrumentType.Signature100)
            {
                currentApp = Application.BurstEchoSounder | Application.ExtBurstEchoSounder | otherApp;
            }
            else if (vm.InstrumentType == InstrumentType.Signature250)
            {
                if (vm.HasWaveModeLicense && vm.HasWaveFirmware)
                {
                    currentApp = Application.BurstWaves | otherApp;
                }
                else if (vm.HasWaveModeLicense)
                {
                    currentApp = Application.BurstWaveHeight | otherApp;
                }
            }
            else
            {
                currentApp = Application.Burst5Beams | otherApp;
            }

            
            // The plan is rebuilt and assigned before Application, so it already matches when
            // Application changes; nothing is written when the flags are unchanged.
            if (currentApp != previousApp)
            {
                vm.ApplicationPlan = vm.ToPlan(currentApp, Application.None, false);
                vm.Application = currentApp;
            }

            suspend = false;
        }

        /// <summary>
        /// Replaces one flag of the concurrent set with the checked button's Tag value.
        /// AlternatingApplication is cleared each time the handler gets past its guards, even when
        /// Application ends up unchanged.
        /// </summary>
        private void TurbOrWaves_Concurrent_OnChecked(object sender, RoutedEventArgs e)
        {
            if (DataContext == null) return;
            var vm = DataContext as ApplicationViewModel;
            if (vm == null) return;
            if ((sender as RadioButton) == null) return;

            if (suspend) return;

            suspend = true;

            var previousApp = vm.Application;
            var currentApp = vm.Application;
            var otherApp = (Application)System.Enum.Parse(typeof(Application), ((RadioButton)sender).Tag.ToString());
            
            vm.AlternatingApplication = Application.None;

            // Only the first flag found in this order is swapped; if the swap changed the set,
            // both extension flags are stripped so they do not stay attached to a mode they no
            // longer belong to.
            if (ApplicationConfigHelper.IsConcurrent(currentApp))
            {
                if (currentApp.HasFlag(Application.Burst4Beams))
                {
                    currentApp = (currentApp.RemoveFlag(Application.Burst4Beams)) | otherApp;
                }
                else if (currentApp.HasFlag(Application.Burst5Beams))
                {
                    currentApp = (currentApp.RemoveFlag(Application.Burst5Beams)) | otherApp;
                }
                else if (currentApp.HasFlag(Application.BurstVerticalBeam))
                {
                    currentApp = (currentApp.RemoveFlag(Application.BurstVerticalBeam)) | otherApp;
                }
                else if (currentApp.HasFlag(Application.BurstWaves))
                {
                    currentApp = (currentApp.RemoveFlag(Application.BurstWaves)) | otherApp;
                }
                else if (currentApp.HasFlag(Application.BurstWaveHeight))
                {
                    currentApp = (currentApp.RemoveFlag(Application.BurstWaveHeight)) | otherApp;
                }
                else if (currentApp.HasFlag(Application.BurstWaves5Beams))
                {
                    currentApp = (currentApp.RemoveFlag(Application.BurstWaves5Beams)) | otherApp;
                }
                else if (currentApp.HasFlag(Application.BurstIceThickness))
                {
                    currentApp = (currentApp.RemoveFlag(Application.BurstIceThickness)) | otherApp;
                }
                else if (currentApp.HasFlag(Application.BurstTide))
                {
                    currentApp = (currentApp.RemoveFlag(Application.BurstTide)) | otherApp;
                }
                else if (currentApp.HasFlag(Application.BurstEchoSounder))
                {
                    currentApp = (currentApp.RemoveFlag(Application.BurstEchoSounder)) | otherApp;
                }

                if (currentApp != previousApp)
                {
                    currentApp = currentApp.RemoveFlag(Application.ExtBurstHR);
                    currentApp = currentApp.RemoveFlag(Application.ExtBurstEchoSounder);
                }

            }
            else
            {
                // When the set is not concurrent, the Tag value is paired with Avg.
                currentApp = Application.Avg | otherApp;
            }

            // Any result containing BurstEchoSounder gets ExtBurstEchoSounder added back,
            // including one where it was just stripped. For example, Avg | Burst5Beams with Tag
            // BurstEchoSounder becomes Avg | BurstEchoSounder, then Avg | BurstEchoSounder |
            // ExtBurstEchoSounder.
            if (currentApp.HasFlag(Application.BurstEchoSounder))
            {
                currentApp = currentApp.AddFlag(Application.ExtBurstEchoSounder);
            }

            if (currentApp != previousApp)
            {
                vm.ApplicationPlan = vm.ToPlan(currentApp, Application.None, false);
                vm.Application = currentApp;
            }

            suspend = false;
        }
    }
}
