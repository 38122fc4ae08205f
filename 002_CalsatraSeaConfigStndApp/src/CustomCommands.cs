/*
 * Holds application-wide WPF RoutedCommand instances as public static fields, so XAML and
 * code-behind can refer to the same command objects. A RoutedCommand has no handler of its own:
 * executing it raises routed events through the element tree, and a CommandBinding for that exact
 * instance does the work. The fields are mutable statics, not readonly, so assigning a new
 * instance would detach every binding, menu item or button already holding the old one.
 */
using System.Windows.Input;

namespace Calsatra.SeaConfig.StndApp
{
    public static class CustomCommands
    {
        /// <summary>
        /// Each command uses the parameterless constructor, so it has no name, no owner type and no
        /// input gestures; keyboard shortcuts must come from InputBindings or from gestures added
        /// at run time.
        /// </summary>
        public static RoutedCommand OpenDocumentFolder = new RoutedCommand();
        public static RoutedCommand OpenDeploymentDataFolder = new RoutedCommand();
        public static RoutedCommand OpenOnlineDataFolder = new RoutedCommand();
        public static RoutedCommand Preferences = new RoutedCommand();
        public static RoutedCommand Exit = new RoutedCommand();

        /// <summary>
        /// Blank lines split the fields into groups only for reading; the grouping has no effect on
        /// routing or on which binding handles a command.
        /// </summary>
        public static RoutedCommand Connect = new RoutedCommand();
        public static RoutedCommand Disconnect = new RoutedCommand();
        public static RoutedCommand Terminal = new RoutedCommand();
        public static RoutedCommand WebBrowser = new RoutedCommand();
        public static RoutedCommand NewDeployment = new RoutedCommand();
        public static RoutedCommand OpenDeployment = new RoutedCommand();
        public static RoutedCommand StartDeployment = new RoutedCommand();
        public static RoutedCommand TellTale = new RoutedCommand();
        public static RoutedCommand DataRetrieval = new RoutedCommand();
        public static RoutedCommand DataConversion = new RoutedCommand();
        public static RoutedCommand FileRepair = new RoutedCommand();
        public static RoutedCommand StartOnline = new RoutedCommand();
        public static RoutedCommand StopOnline = new RoutedCommand();
        public static RoutedCommand RecordData = new RoutedCommand();
        public static RoutedCommand RecordOnlineData = new RoutedCommand();
        public static RoutedCommand EchoSounderCalibrationData = new RoutedCommand();
        public static RoutedCommand SetNickname = new RoutedCommand();
        public static RoutedCommand CompassCalibration = new RoutedCommand();
        public static RoutedCommand FirmwareUpgrade = new RoutedCommand();
        public static RoutedCommand UploadFile = new RoutedCommand();
        public static RoutedCommand EraseRecorder = new RoutedCommand();
        public static RoutedCommand FormatRecorder = new RoutedCommand();
        public static RoutedCommand SetPressureOffset = new RoutedCommand();

        public static RoutedCommand Licenses = new RoutedCommand();
        public static RoutedCommand ShowLog = new RoutedCommand();
        public static RoutedCommand GetSupportFile = new RoutedCommand();

        /// <summary>
        /// Commands are compared by reference, so two commands like Manual and Manual55kHz are
        /// independent even though both are plain RoutedCommand objects.
        /// </summary>
        public static RoutedCommand Help = new RoutedCommand();
        public static RoutedCommand Manual = new RoutedCommand();
        public static RoutedCommand Manual55kHz = new RoutedCommand();
        public static RoutedCommand Manual2505001000kHz = new RoutedCommand();
        public static RoutedCommand ReleaseNotes = new RoutedCommand();
        public static RoutedCommand FirmwareReleaseNotes = new RoutedCommand();
        public static RoutedCommand CalsatraWebSite = new RoutedCommand();
        public static RoutedCommand AppOnStore = new RoutedCommand();
        public static RoutedCommand CheckForUpdatesSW = new RoutedCommand();
        public static RoutedCommand CheckForUpdatesFW = new RoutedCommand();
        public static RoutedCommand CheckForUpdatesAuto = new RoutedCommand();
        public static RoutedCommand Firmware55kHz = new RoutedCommand();
        public static RoutedCommand Firmware100kHz = new RoutedCommand();
        public static RoutedCommand Firmware250kHz = new RoutedCommand();
        public static RoutedCommand Firmware500kHz = new RoutedCommand();
        public static RoutedCommand Firmware1000kHz = new RoutedCommand();
        public static RoutedCommand SupportFiles = new RoutedCommand();
        public static RoutedCommand About = new RoutedCommand();
    }
}
