/*
 * Edits the power level of either a ProfileConfig or a BurstConfig, depending on which constructor
 * was used. It adds an Off switch that represents off as a level of -100 and remembers the
 * previous level so it can be restored.
 */
using Calsatra.Driver.AD2CP.DataModel;
using System;

namespace Calsatra.SeaConfig.Core.ViewModel
{
    public class PowerLevelViewModel : BaseViewModel
    {
        #region models
        /// <summary>
        /// The constructors set one of these and leave the other null. If null was passed in, both
        /// accessors throw ArgumentNullException.
        /// </summary>
        private readonly ProfileConfig model;
        private readonly BurstConfig burstConfig;
        #endregion

        #region ctor
        public PowerLevelViewModel(ProfileConfig model)
            : base()
        {
            this.model = model;
        }

        public PowerLevelViewModel(BurstConfig model)
            : base()
        {
            burstConfig = model;
        }
        #endregion

        #region Accessors
        public double Value
        {
            get
            {
                // The ProfileConfig is checked first; the BurstConfig is used only when no
                // ProfileConfig was given.
                if (model != null)
                    return model.PowerLevel;
                else if (burstConfig != null)
                    return burstConfig.PowerLevel;
                else
                    throw new ArgumentNullException("No value associate with Powerlevel");
            }
            set
            {
                // The value goes through int before float, so the fraction is cut toward zero:
                // 12.7 becomes 12 and -3.9 becomes -3.
                if (model != null)
                    model.PowerLevel = (float)(int)value;
                else if (burstConfig != null)
                    burstConfig.PowerLevel = (float)(int)value;
                else
                    throw new ArgumentNullException("No value associate with Powerlevel");
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        /// <summary>
        /// Holds the level from before switching off. It starts at 0, so clearing Off without ever
        /// setting it writes 0.
        /// </summary>
        private double lastValue;

        public bool Off
        {
            get
            {
                if (Value == -100)
                    return true;
                return false;
            }
            set
            {
                // Both branches go through Value, so the model write and the broadcast happen
                // there. Setting Off saves the current level first, and clearing it restores the
                // saved level truncated to int.
                if (value)
                {
                    lastValue = Value;
                    Value = -100;
                }
                else
                   Value = (int)lastValue;
            }
        }
        #endregion

        public override void MessageNotification(string message, object source, object args)
        {
            if(message == "UpdateViewModel")
            {
                OnPropertyChanged("Value");
                OnPropertyChanged("Off");
            }
        }
    }
}
