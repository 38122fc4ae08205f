/*
 * Wraps a value and its lower and upper limits behind delegates, so a view can bind Value, Min and
 * Max while the data lives elsewhere. Value is written without being compared with Min or Max.
 */
using System;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public class MinMaxValue<T> : WizardViewModel where T : System.IComparable<T>
    {
        Func<T> valueGet;
        Action<T> valueSet;

        Func<T> maxGet;
        Action<T> maxSet;
        Func<T> minGet;
        Action<T> minSet;
        public MinMaxValue(Func<T> valueGet, Action<T> valueSet, Func<T> minGet, Action<T> minSet, Func<T> maxGet, Action<T> maxSet)
        {
            this.valueGet = valueGet;
            this.valueSet = valueSet;
            this.minGet = minGet;
            this.minSet = minSet;
            this.maxGet = maxGet;
            this.maxSet = maxSet;
        }

        public T Min
        {
            get { return minGet(); }
            set
            {
                minSet(value);
                // Notifies with a null source, whereas Value passes this wrapper.
                mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
            }
        }
        public T Max
        {
            get { return maxGet(); }
            set
            {
                maxSet(value);
                mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
            }
        }
        public T Value
        {
            get { return valueGet(); }
            set
            {
                // An equal value is skipped, so it causes neither a write nor a notification.
                if (valueGet().Equals(value)) return;
                valueSet(value);
                mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        /// <summary>
        /// Reads all three again through their delegates, so limits backed by live queries pick up
        /// new bounds.
        /// </summary>
        public override void MessageNotification(string message, object source, object args)
        {
            OnPropertyChanged(nameof(Min));
            OnPropertyChanged(nameof(Max));
            OnPropertyChanged(nameof(Value));

        }

    }
}
