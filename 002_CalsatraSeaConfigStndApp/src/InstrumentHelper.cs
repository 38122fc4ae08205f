/*
 * Checks whether an instrument's user compass offset must be cleared after a firmware upgrade. If
 * so, it tells the user, writes a zero offset to the instrument and confirms with a second dialog.
 * It returns true whenever no exception occurs, whether or not a reset was needed, and false after
 * showing an error dialog.
 */
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.SeaConfig.ViewControls;
using System;
using System.Linq;
using System.Windows;

namespace Calsatra.SeaConfig.StndApp
{
    public static class InstrumentHelper
    {
        private static readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(typeof(InstrumentHelper));

        public static bool FixCompassIssues(IInstrument instrument, Version FWVersion)
        {
            try
            {
                // The reset applies only to a sensor board whose revision string is exactly "J-1";
                // the string comparison is case-sensitive.
                bool hiresSENcompass = instrument.Configuration.BBPInfo.Hardware.SensorBoardRev.Equals("J-1");
                bool badCompassOffset = false;
                // The firmware family is chosen from the leading digit of Major, and the full
                // version is compared with that family's threshold. For example, 2216.13 is below
                // 2216.14 and sets the flag. A major number starting with any other digit leaves
                // the flag false.
                if (FWVersion.Major.ToString().StartsWith("2"))
                {
                    badCompassOffset = FWVersion < new Version("2216.14");
                }
                else if (FWVersion.Major.ToString().StartsWith("3"))
                {
                    badCompassOffset = FWVersion < new Version("3057.8");
                }
                else if (FWVersion.Major.ToString().StartsWith("7"))
                {
                    badCompassOffset = FWVersion < new Version("7025.13");
                }
                double[] offset = instrument.GetCompassOffset();
                // Any non-zero component counts as a user-set offset.
                bool compassOffsetIsSet = (offset.Any(val => val != 0));
                if (hiresSENcompass && compassOffsetIsSet && badCompassOffset)
                {
                    String message = "The compass has to be recalibrated after this firmware upgrade.\r\n\r\nUser hard iron settings will be set to zero.";
                    log.Info(message);
                    MessageBox.Show(message, "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    offset = new double[] { 0, 0, 0 };
                    instrument.SetCompassOffset(offset);
                    MessageBox.Show("User hard iron settings successfully reset.", "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Compass reset failed.\r\n\r\nPlease try upgrading again.", "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                return false;
            }
            return true;
        }
    }
}
