/*
 * Wraps the measurement load value and its Auto switch from a ConfigParameterExtension, so a
 * property grid can edit both as one nested item. Writes go straight to that object and broadcast
 * "DeploymentConfigChanged", and an "UpdateViewModel" message refreshes both values.
 */
using Calsatra.SeaConfig.Core.Model;

namespace Calsatra.SeaConfig.Core.ViewModel
{
    public class MeasurementloadViewModel : BaseViewModel
    {
        #region properties

        private ConfigParameterExtension configParameterExtension;
        #endregion

        #region ctor
        public MeasurementloadViewModel(ConfigParameterExtension configParameterExtension)
            : base()
        {
            this.configParameterExtension = configParameterExtension;
        }
        #endregion


        #region accessors
        public double Value
        {
            get { return configParameterExtension.MeasurementLoad; }
            set
            {
                // Stored exactly as given. This setter neither checks a range nor looks at Auto,
                // so a value can be written while Auto is on.
                configParameterExtension.MeasurementLoad = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        public bool Auto
        {
            get { return configParameterExtension.AutoMeasurementLoad; }
            set
            {
                // Only the flag is stored; any calculation it triggers happens in whatever handles
                // the broadcast.
                configParameterExtension.AutoMeasurementLoad = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }
        #endregion

        public override void MessageNotification(string message, object source, object args)
        {
            if (message == "UpdateViewModel")
            {
                OnPropertyChanged("Value");
                OnPropertyChanged("Auto");
            }
        }
    }
}
