/*
 * Extension methods that classify a BBPHw by searching its board revision strings for marker
 * substrings, and that split a revision string on '-' and '('. The general High-Power test matches
 * the unbracketed text, so it is also true for every bracketed High-Power variant.
 */
using System;
using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.Driver.AD2CP.BBP
{
    public static class HardwareExtensions
    {
        public static bool IsAhrsSensorBoard(this BBPHw bbpHw)
        {
            // The non-short-circuit | evaluates both Contains calls every time.
            return bbpHw.SensorBoardRev.Contains("(AHRS)") | bbpHw.SensorBoardRev.Contains("(IMU)");
        }

        public static bool IsHighPowerAnalogBoard(this BBPHw bbpHw)
        {
            return bbpHw.AnalogBoardRev.Contains("High-Power");
        }

        public static bool IsHighPower3ChannelAnalogBoard(this BBPHw bbpHw)
        {
            return bbpHw.AnalogBoardRev.Contains("(High-Power 3 Channel)");
        }

        public static bool IsHighPower4ChannelAnalogBoard(this BBPHw bbpHw)
        {
            return bbpHw.AnalogBoardRev.Contains("(High-Power 4 Channel)");
        }

        public static bool IsNoSensorSensorBoard(this BBPHw bbpHw)
        {
            return bbpHw.SensorBoardRev.Contains("(NoSensors)");
        }

        public static bool IsHighPowerEchoSounderAnalogBoard(this BBPHw bbpHw)
        {
            // Requires a non-empty second analog revision in addition to the marker on the first
            // board.
            return !String.IsNullOrEmpty(bbpHw.AnalogBoard2Rev) && bbpHw.AnalogBoardRev.Contains("(High-Power Echo)");
        }

        public static bool IsHighPower100kHzAnalogBoard(this BBPHw bbpHw)
        {
            // When a second analog revision is present only that one is checked; otherwise the
            // first board's revision is used.
            if (!String.IsNullOrEmpty(bbpHw.AnalogBoard2Rev)) return bbpHw.AnalogBoard2Rev.Contains("(High-Power 100 kHz)");
            return bbpHw.AnalogBoardRev.Contains("(High-Power 100 kHz)");
        }

        public static string GetBoardRevLetter(this string revString)
        {
            return revString.Split('-')[0];
        }

        public static string GetBoardRevNumber(this string revString)
        {
            // "B-4(AHRS)" gives "4": the text after the first '-', cut at the first '('. A string
            // without '-' throws IndexOutOfRangeException.
            return revString.Split('-')[1].Split(new[] { '(' }, StringSplitOptions.RemoveEmptyEntries)[0];
        }
    }
}
