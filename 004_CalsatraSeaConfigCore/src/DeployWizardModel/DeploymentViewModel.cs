/*
 * Lets the deploy wizard edit the deployment name and comment, both stored in the app-based deploy
 * config. Each setter writes through and then notifies colleagues with "ModeParameterChanged".
 * MessageNotification raises changes for both properties so that bindings read them again.
 */
using Calsatra.AD2CP.Shared;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.SeaConfig.Core.DeployWizardModel;
using Calsatra.Windows.PerformanceEstimator;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Media;
using System.Runtime.CompilerServices;
using System.Windows;
using AD2CPDataModel = Calsatra.Driver.AD2CP.DataModel;
using CollectionChangedEventArgs = System.Collections.Specialized.NotifyCollectionChangedEventArgs;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public class DeploymentViewModel : ContentViewModel
    {
        AppBasedDeployConfig appBasedConfig;
        public DeploymentViewModel(AppBasedDeployConfig appBasedConfig)
        {
            this.appBasedConfig = appBasedConfig;
        }

        [Description("Specifies the name used to identify\r\nthe recorded data file(s).")]
        public string DeployName
        {
            get { return appBasedConfig.DeploymentName; }
            set
            {
                // The name is also copied into every plan config's file name with ".ad2cp"
                // appended, so "site1" becomes "site1.ad2cp" in each plan. The loop calls Count()
                // before each pass.
                appBasedConfig.DeploymentName = value;
                for (int i = 0; i < appBasedConfig.DeploymentConfig.PlanConfig.Count(); i++)
                    appBasedConfig.DeploymentConfig.PlanConfig[i].Filename = value + ".ad2cp";
                mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        [Description("Specifies text which will be included in\r\nthe data file for the purpose of documenting\r\nthe data set.")]
        public string Comment
        {
            get { return appBasedConfig.Comment; }
            set
            {
                appBasedConfig.Comment = value;
                mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        /// <summary>
        /// Ignores its arguments and refreshes both bound properties on any message.
        /// </summary>
        public override void MessageNotification(string message, object source, object args)
        {
            OnPropertyChanged(nameof(DeployName));
            OnPropertyChanged(nameof(Comment));
        }
    }
}
