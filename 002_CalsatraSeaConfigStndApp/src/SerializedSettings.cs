using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Collections.Specialized;

namespace Calsatra.SeaConfig.StndApp
{
    /// <summary>
    /// Used to save some custom user settings that weren't added to the WPF settings project or beneficial to have in WPF settings.
    /// Upon SC closing, make sure to call GetFromWpfSettings to save all user settings into a dictionary.
    /// Upon SC opening, call SendToWpfSettings to save all user settings.
    /// </summary>
    static class SerializedSettings
    {
        static readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Get user settings from WPF settings and save them to a file - i.e. so user settings are saved between versions
        /// </summary>
        public static void GetFromWpfSettings(string wpfSettingsFileName)
        {
            // Each value is stored as its own JSON text inside a string-to-string JSON object. For
            // example, true becomes "true" and the string abc becomes "\"abc\"". SendToWpfSettings
            // relies on this when it decodes each value a second time.
            IDictionary<string, string> customUserSettings = new Dictionary<string, string>();
            try
            {
                foreach (SettingsPropertyValue setting in Properties.Settings.Default.PropertyValues)
                {
                    // This setting is never written to the file, and it is skipped when reading
                    // back as well.
                    if (setting.Name != nameof(Properties.Settings.Default.IsStandAloneInstallation))
                    {
                        customUserSettings[setting.Name] = JsonConvert.SerializeObject(setting.PropertyValue);
                    }
                }

                // Overwrites the whole file. On any failure the error is only logged, so an older
                // file may remain.
                File.WriteAllText(wpfSettingsFileName, JsonConvert.SerializeObject(customUserSettings));
            }
            catch (Exception e)
            {
                log.Error($"Error in {nameof(SerializedSettings)} when getting settings from WPF: {e.Message}");
            }
        }
        
        /// <summary>
        /// Get user settings saved in a file and send them to WPF settings (but won't save user settings in WPF until program is closed)
        /// </summary>
        public static void SendToWpfSettings(string wpfSettingsFileName)
        {
            // A missing file is not an error; the WPF settings keep their current values.
            if (!File.Exists(wpfSettingsFileName))
            {
                log.Info("No serialized settings file found. Skipping WPF setting update.");
                return;
            }

            try
            {
                // reading the file to deserialize the settings dictionary
                IDictionary<string, string> customUserSettings = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(wpfSettingsFileName));

                // A file containing just null deserializes to null. The loop then throws, the
                // outer catch logs it, and nothing is saved.
                foreach (KeyValuePair<string, string> pair in customUserSettings)
                {
                    // Keys with no matching setting are ignored.
                    foreach (SettingsPropertyValue setting in Properties.Settings.Default.PropertyValues)
                    {
                        if (setting.Name == pair.Key)
                        {
                            if (setting.Name == nameof(Properties.Settings.Default.IsStandAloneInstallation))
                            {
                                //IsStandAloneInstallation will be set in Core
                                continue;
                            }
                            // Each setting is converted on its own, so one bad value is logged and
                            // the others are still applied.
                            try
                            {
                                // The target type decides how the stored JSON text is decoded.
                                // Only Font, StringCollection and bool get their own branch.
                                Type newType = setting.Property.PropertyType;
                                if (newType == typeof(Font))
                                {
                                    Font convertedValue =
                                    JsonConvert.DeserializeObject<Font>(pair.Value);
                                    setting.PropertyValue = convertedValue;
                                }
                                else if (newType == typeof(StringCollection))
                                {
                                    StringCollection convertedValue =
                                    JsonConvert.DeserializeObject<StringCollection>(pair.Value);
                                    setting.PropertyValue = convertedValue;
                                }
                                else if (newType == typeof(bool))
                                {
                                    bool convertedValue =
                                    JsonConvert.DeserializeObject<bool>(pair.Value);
                                    setting.PropertyValue = convertedValue;
                                }
                                else 
                                {
                                    // Assume string value
                                    string convertedValue =
                                    JsonConvert.DeserializeObject<string>(pair.Value);
                                    setting.PropertyValue = convertedValue;
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error($"Error when sending {setting.Name} to WPF: ${ex.Message}");
                            }
                        }
                    }
                }

                // Save user settings in WPF but won't show in SC until closing and reopening SC
                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                log.Error($"Error when sending settings to WPF failed: ${e.Message}");
            }
        }
    }
}
