/*
 * Holds view-layer helpers: a deploy-config subclass that copies an existing config's settings and
 * carries an extra summary for JSON output, a WPF validation rule for deployment names, and a set
 * of routed commands. The rule reads two static counters shared by every instance, so their
 * current values shape each validation.
 */
using System;
using Calsatra.SeaConfig.Core.DeployWizardModel;
using Newtonsoft.Json;
using Calsatra.SeaConfig.Core.Misc;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Input;

namespace Calsatra.SeaConfig.ViewControls
{
    public class SerializableDeployConfigSummary : AppBasedDeployConfig
    {
        public SerializableDeployConfigSummary()
        { }

        /// <summary>
        /// Only the listed properties are carried over; any other base property keeps whatever the
        /// parameterless base constructor sets.
        /// </summary>
        public SerializableDeployConfigSummary(AppBasedDeployConfig appBasedDeployConfig) : base()
        {
            this.AlternatingRatio = appBasedDeployConfig.AlternatingRatio;
            this.ApplicationConfig = appBasedDeployConfig.ApplicationConfig;
            this.BatteryCombo = appBasedDeployConfig.BatteryCombo;
            this.Comment = appBasedDeployConfig.Comment;
            this.DeploymentConfig = appBasedDeployConfig.DeploymentConfig;
            this.DeploymentConfigExtensions = appBasedDeployConfig.DeploymentConfigExtensions;
            this.DeploymentDays = appBasedDeployConfig.DeploymentDays;
            this.DeploymentName = appBasedDeployConfig.DeploymentName;
            this.InstrumentId = appBasedDeployConfig.InstrumentId;
            this.Source = appBasedDeployConfig.Source;
            this.AhrsInstalled = appBasedDeployConfig.AhrsInstalled;
            this.Version = appBasedDeployConfig.Version;
            this.RecorderItem = appBasedDeployConfig.RecorderItem;
        }

        /// <summary>
        /// Not set by either constructor, so it stays null until assigned; it is written to JSON
        /// under the name DeploySummary.
        /// </summary>
        [JsonProperty("DeploySummary")]
        public ExportObject DeploySummary { get; set; }
    }

    /// <summary>
    /// Validation rule to for instrument configurations (region: Deployment config)
    /// </summary>
    public class DeploymentNameRule : ValidationRule
    {
        /// <summary>
        /// Static, so one value is shared by all rule instances and feeds every generated file
        /// name.
        /// </summary>
        public static int deployCount;
        public static int serialNumber;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var name = value as String;

            // Builds the full file name around the entered name so the pattern check sees the
            // final name, not just the user's part.
            var fn = FileNameHelper.GenerateDeploymentFileName(name, DeploymentNameRule.deployCount, DeploymentNameRule.serialNumber, false);

            bool isMatch = FileNameHelper.MatchFileNamePattern(fn);

            if (!isMatch)
            {
                return new ValidationResult(false, $"The name must contain only letters and numbers. Max length is {FileNameHelper.FILENAME_MAX_LENGTH - FileNameHelper.LengthWithoutUserSpecifiedPart} characters.");
            }

            // Limits the entered part alone, for example a maximum of 64 with a fixed part of 20
            // allows 44 characters.
            if (name.Length > FileNameHelper.FILENAME_MAX_LENGTH - FileNameHelper.LengthWithoutUserSpecifiedPart)
            {
                return new ValidationResult(false, $"The name must contain only letters and numbers. Max length is {FileNameHelper.FILENAME_MAX_LENGTH - FileNameHelper.LengthWithoutUserSpecifiedPart} characters.");
            }

            return new ValidationResult(true, null);
        }
    }

    public static class CustomCommands
    {
        /// <summary>
        /// Each command is one shared static instance, so bindings and handlers that use the same
        /// field refer to the same command.
        /// </summary>
        public static RoutedCommand Terminal = new RoutedCommand();
        public static RoutedCommand WebBrowser = new RoutedCommand();
        public static RoutedCommand ShowLog = new RoutedCommand();
        public static RoutedCommand GetSupportFile = new RoutedCommand();
        public static RoutedCommand NetworkConfig = new RoutedCommand();
        public static RoutedCommand Reboot = new RoutedCommand();
    }
}
