using System.Collections.Specialized;
using Calsatra.SeaConfig.Core;
using Calsatra.SeaConfig.StndApp.Properties;

namespace Calsatra.SeaConfig.StndApp
{
    /// <summary>
    /// The part of the program's start that needs no WPF (App.OnStartup calls it): the saved user settings and what
    /// the core context takes from them.
    /// </summary>
    static class AppStartup
    {
        /// <summary>
        /// Restores the settings saved in the user data folder, then hands the context the record flags, the last
        /// serial port and baud rate, the terminal font (when one was picked) and the connection and command histories.
        /// The histories are the settings' own collections, so what the windows add is saved with the settings when the
        /// program closes.
        /// </summary>
        public static void LoadSettings(CoreContext context)
        {
            // SendToWpfSettings only overwrites the values already loaded; reading one setting loads them all
            _ = Settings.Default.SerialPort;
            // Must run before the values below are copied, or the context gets the defaults
            // instead of the saved values.
            SerializedSettings.SendToWpfSettings(context.WpfSettingsFilePath);

            context.RecordData = Settings.Default.RecordData;
            context.RecordOnlineData = Settings.Default.RecordOnlineData;
            context.EchoSounderCalibrationData = Settings.Default.EchoSounderCalibrationData;
            context.SerialPort = Settings.Default.SerialPort;
            context.BaudRate = Settings.Default.BaudRate;
            // With no saved font, the context keeps its own.
            if (Settings.Default.TerminalFont != null)
            {
                context.AppStyles.TerminalFont = Settings.Default.TerminalFont;
            }
            // A missing collection is created and stored in the settings first, so the context and
            // the settings share one instance.
            context.ConnectionHistory = Settings.Default.ConnectionHistory ?? (Settings.Default.ConnectionHistory = new StringCollection());
            context.CommandHistory = Settings.Default.CommandHistory ?? (Settings.Default.CommandHistory = new StringCollection());
        }
    }
}
