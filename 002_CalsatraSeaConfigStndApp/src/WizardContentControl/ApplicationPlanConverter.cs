using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Calsatra.SeaConfig.StndApp.WizardContentControl
{
    /// <summary>
    /// ApplicationControl's plan buttons against ApplicationViewModel.ApplicationPlan ("Avg|Burst5Beams,None",
    /// "AvgFine,AvgCoarse", ...). A parameter with a comma is a whole plan: checked when the plan is it, and checking
    /// the button selects it. A parameter without one is an application of a concurrent plan (the button's Tag): checked
    /// when the plan runs it concurrently; the button's Checked handler makes the plan.
    /// </summary>
    public class ApplicationPlanConverter : IValueConverter
    {
        /// <summary>
        /// "Avg|Burst5Beams,None" with parameter "Burst5Beams" gives true. "AvgFine,AvgCoarse" with
        /// "AvgFine" gives false, because the second part is not "None".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string plan = value as string;
            string option = parameter as string;
            if (plan == null || option == null)
            {
                return false;
            }

            if (option.Contains(","))
            {
                return plan == option;
            }

            string[] split = plan.Split(',');
            string[] applications = split[0].Split('|');
            return applications.Length > 1 && split.Length > 1 && split[1] == "None" && applications.Contains(option);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking writes nothing, and buttons whose parameter has no comma never write
            // back. Checking a whole-plan button writes its parameter as the plan.
            return value is bool && (bool)value && ((string)parameter).Contains(",") ? parameter : Binding.DoNothing;
        }
    }
}
