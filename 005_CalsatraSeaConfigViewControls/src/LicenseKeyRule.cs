/*
 * WPF validation rule that hands the entered value to a shared static callback and reports the key
 * as invalid whenever that callback throws.
 */
using System;
using System.Windows.Controls;

namespace Calsatra.SeaConfig.ViewControls
{
    public class LicenseKeyRule : ValidationRule
    {
        public static System.Action<string> validate;
        public override ValidationResult Validate(object value, 
            System.Globalization.CultureInfo cultureInfo)
        {
            string key = value as string;
            try
            {
                // If no callback has been assigned, this call throws too, so the key is reported
                // as invalid.
                validate(key);
            }
            catch (Exception)
            {
                return new ValidationResult(false, "Invalid license key.");
            }
            return new ValidationResult(true,null);
            
        }


    }
}
