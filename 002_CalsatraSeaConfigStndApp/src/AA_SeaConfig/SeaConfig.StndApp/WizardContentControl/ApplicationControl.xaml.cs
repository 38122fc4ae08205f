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

        private bool suspend;
        private bool stepIn = true;

        public ApplicationControl()
        {
            InitializeComponent();
        }

        private void UpdateRatio()
        {
            if (DataContext == null) return;
            var vm = DataContext as ApplicationViewModel;
            if (vm == null) return;
        
            if (vm.Application.HasFlag((Application)2))
            {
                vm.AlternatingRatioAvgFine = vm.AlternatingRatio;
            }

            if (vm.Application.HasFlag((Application)262144))
            {
                vm.AlternatingRatioAvgBurstVBeam = vm.AlternatingRatio;
            }

            if (vm.Application.HasFlag((Application)4294967296))
            {
                vm.AlternatingRatioAvgBurstVBeamHr = vm.AlternatingRatio;
            }

            if (vm.Application.HasFlag((Application)4194304))
            {
                vm.AlternatingRatioAvgTide = vm.AlternatingRatio;
            }
        }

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

        private void Spinner_OnSpin(object sender, SpinEventArgs e)
        {
            var spinner = (ButtonSpinner)sender;
            var content = (string)spinner.Content;

            var As = DataContext as ApplicationViewModel;

            var max = 3;

            if (DataContext != null)
            {
                var vm = DataContext as ApplicationViewModel;
                if (vm.Application.HasFlag((Application)2) &&
                    vm.AlternatingApplication.HasFlag((Application)4))
                    max = 3;
                else if (vm.AlternatingApplication.HasFlag((Application)524288))
                    max = 20;
            }

            if (As != null)
                max = System.Math.Min(As.AlternatingOptions, max);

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


            if (As != null)
                As.AlternatingRatio = index + 1;

            UpdateRatio();
        }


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

            if (ApplicationConfigHelper.IsConcurrent(currentApp))
            {
                if (currentApp.HasFlag((Application)8))
                {
                    currentApp = (currentApp.RemoveFlag((Application)8)) | otherApp;
                }
                else if (currentApp.HasFlag((Application)16))
                {
                    currentApp = (currentApp.RemoveFlag((Application)16)) | otherApp;
                }
                else if (currentApp.HasFlag((Application)1))
                {
                    currentApp = (currentApp.RemoveFlag((Application)1)) | otherApp;
                }
            }
            else if (vm.InstrumentType == InstrumentType.Signature100)
            {
                currentApp = (Application)8657043456 | otherApp;
            }
            else if (vm.InstrumentType == InstrumentType.Signature250)
            {
                if (vm.HasWaveModeLicense && vm.HasWaveFirmware)
                {
                    currentApp = (Application)524288 | otherApp;
                }
                else if (vm.HasWaveModeLicense)
                {
                    currentApp = (Application)8388608 | otherApp;
                }
            }
            else
            {
                currentApp = (Application)131072 | otherApp;
            }

            
            if (currentApp != previousApp)
            {
                vm.ApplicationPlan = vm.ToPlan(currentApp, Application.None, false);
                vm.Application = currentApp;
            }

            suspend = false;
        }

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
                else if (currentApp.HasFlag((Application)262144))
                {
                    currentApp = (currentApp.RemoveFlag((Application)262144)) | otherApp;
                }
                else if (currentApp.HasFlag((Application)524288))
                {
                    currentApp = (currentApp.RemoveFlag((Application)524288)) | otherApp;
                }
                else if (currentApp.HasFlag((Application)8388608))
                {
                    currentApp = (currentApp.RemoveFlag((Application)8388608)) | otherApp;
                }
                else if (currentApp.HasFlag((Application)1048576))
                {
                    currentApp = (currentApp.RemoveFlag((Application)1048576)) | otherApp;
                }
                else if (currentApp.HasFlag((Application)2097152))
                {
                    currentApp = (currentApp.RemoveFlag((Application)2097152)) | otherApp;
                }
                else if (currentApp.HasFlag((Application)4194304))
                {
                    currentApp = (currentApp.RemoveFlag((Application)4194304)) | otherApp;
                }
                else if (currentApp.HasFlag(Application.BurstEchoSounder))
                {
                    currentApp = (currentApp.RemoveFlag(Application.BurstEchoSounder)) | otherApp;
                }

                if (currentApp != previousApp)
                {
                    currentApp = currentApp.RemoveFlag((Application)4294967296);
                    currentApp = currentApp.RemoveFlag((Application)8589934592);
                }

            }
            else
            {
                currentApp = (Application)1 | otherApp;
            }

            if (currentApp.HasFlag(Application.BurstEchoSounder))
            {
                currentApp = currentApp.AddFlag((Application)8589934592);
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
