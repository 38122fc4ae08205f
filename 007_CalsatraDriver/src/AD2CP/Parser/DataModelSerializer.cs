/*
 * Turns text replies into calibration and sensor data objects, and turns some of those objects
 * back into text. The calibration Parse extensions read only the first CRLF-separated line, split
 * it on commas and write numbers into fixed fields, returning the instance they were given. The
 * sensor, compass and AD readers first rewrite -nan and infinities to NaN, check the field count,
 * and then parse each field with en-US number formatting. The named sensor and compass forms
 * instead hand the text to Command.CommandLine and Command.Helper as key-value pairs. The
 * Serialize extensions go the other way, joining a subset of fields with ", ".
 */
namespace Calsatra.Driver.AD2CP.Parser
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using DataModel;
    using Calsatra.Core.Common;

    public static class DataModelSerializer
    {
        public static TiltCalParameters Parse(
            this TiltCalParameters param, string str)
        {
            // Invariant culture reads '.' as the decimal point whatever the machine's locale; the
            // other calibration Parse methods use it the same way.
            var culture = CultureInfo.InvariantCulture;

            // Only the first line is used: "1.5,-0.25\r\nOK" gives values ["1.5", "-0.25"]. Fewer
            // than two fields throws IndexOutOfRangeException, and extra fields are ignored.
            var values = str.Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(',');
            param.PitchOffset = double.Parse(values[0], culture);
            param.RollOffset = double.Parse(values[1], culture);

            return param;
        }

        public static AcclCalParameters Parse(
            this AcclCalParameters param, string str)
        {
            var culture = CultureInfo.InvariantCulture;

            // Needs at least 24 comma-separated fields, grouped by axis. Fields 0-4 are A.X()[0]
            // followed by B.X()[0..3], fields 5-9 follow the same pattern for Y, and fields 10-14
            // for Z. Fields 15-23 then hold the remaining A entries [1..3] for X, Y and Z in turn.
            var values = str.Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(',');
            param.A.X()[0] = double.Parse(values[0], culture);
            param.A.Y()[0] = double.Parse(values[5], culture);
            param.A.Z()[0] = double.Parse(values[10], culture);
            param.B.X()[0] = double.Parse(values[1], culture);
            param.B.X()[1] = double.Parse(values[2], culture);
            param.B.X()[2] = double.Parse(values[3], culture);
            param.B.X()[3] = double.Parse(values[4], culture);
            param.B.Y()[0] = double.Parse(values[6], culture);
            param.B.Y()[1] = double.Parse(values[7], culture);
            param.B.Y()[2] = double.Parse(values[8], culture);
            param.B.Y()[3] = double.Parse(values[9], culture);
            param.B.Z()[0] = double.Parse(values[11], culture);
            param.B.Z()[1] = double.Parse(values[12], culture);
            param.B.Z()[2] = double.Parse(values[13], culture);
            param.B.Z()[3] = double.Parse(values[14], culture);
            // Fields 15-23 complete A: for example, field 18 goes into A.Y()[1] and field 23 into
            // A.Z()[3].
            param.A.X()[1] = double.Parse(values[15], culture);
            param.A.X()[2] = double.Parse(values[16], culture);
            param.A.X()[3] = double.Parse(values[17], culture);
            param.A.Y()[1] = double.Parse(values[18], culture);
            param.A.Y()[2] = double.Parse(values[19], culture);
            param.A.Y()[3] = double.Parse(values[20], culture);
            param.A.Z()[1] = double.Parse(values[21], culture);
            param.A.Z()[2] = double.Parse(values[22], culture);
            param.A.Z()[3] = double.Parse(values[23], culture);

            return param;
        }

        public static CompassCalParameters Parse(
            this CompassCalParameters param, string str)
        {
            var culture = CultureInfo.InvariantCulture;

            // The first three fields are integer offsets, so a decimal point in any of them makes
            // int.Parse throw a FormatException.
            var values = str.Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(',');
            param.Offset[0] = int.Parse(values[0], culture);
            param.Offset[1] = int.Parse(values[1], culture);
            param.Offset[2] = int.Parse(values[2], culture);

            // K is replaced by a fresh matrix on every call, so its Rows and Cols decide how many
            // more fields are read.
            param.K = new DataMatrix<int>();

            // From index 3 onward, fields fill K row by row: K[0,0] takes field 3, K[0,1] takes
            // field 4, and the first element of the second row follows the last element of the
            // first.
            int idx = 3;
            for (var i = 0; i < param.K.Rows; i++)
            {
                for (var j = 0; j < param.K.Cols; j++)
                {
                    param.K[i, j] = int.Parse(values[idx], culture);
                    idx++;
                }
            }

            return param;
        }

        public static AcclRotCalParameters Parse(
            this AcclRotCalParameters param, string str)
        {
            var culture = CultureInfo.InvariantCulture;

            var values = str.Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(',');

            // M is rebuilt on each call and filled row by row from field 0, so the line must hold
            // at least Rows * Cols values; any extra values are ignored.
            param.M = new DataMatrix<double>();

            int idx = 0;
            for (var i = 0; i < param.M.Rows; i++)
            {
                for (var j = 0; j < param.M.Cols; j++)
                {
                    param.M[i, j] = double.Parse(values[idx], culture);
                    idx++;
                }
            }

            return param;
        }

        /// <summary>
        /// Unnamed text goes to the positional Deserialize below. Named text is parsed as key-value
        /// pairs into a new SensorCont.
        /// </summary>
        public static SensorCont DeserializeSensor(string data, bool named)
        {
            if (!named)
            {
                return Deserialize(new SensorCont(), data);
            }

            // The order of replacements matters: handling "-inf" before "inf" turns it into "NaN"
            // rather than "-NaN". Infinities of either sign end up as NaN.
            data = data.Replace("-nan", "NaN");
            data = data.Replace("-inf", "NaN");
            data = data.Replace("inf", "NaN");

            try
            {
                var param = Command.Helper.Parse<SensorCont>(Command.CommandLine.Parse(data, Command.CommandLine.ParamSyntaxType.KeyValue));
                // Both paths scale Pressure by 0.001, so a reported 10250 becomes 10.25.
                param.Pressure = param.Pressure * 0.001f;
                return param;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fields must be separated by single spaces. A run of spaces, or a leading or trailing
        /// space, adds empty fields, which either changes the count or makes float.Parse throw.
        /// </summary>
        public static SensorCont Deserialize(
            this SensorCont sensor, string data)
        {
            data = data.Replace("-nan", "NaN");
            data = data.Replace("-inf", "NaN");
            data = data.Replace("inf", "NaN");

            var vals = data.Split(" ".ToCharArray());

            // Five fields are temperature, the two raw pressure readings, pressure and the
            // pressure-sensor temperature. An optional sixth field is the resistance temperature.
            if (vals.Length != 5 && vals.Length != 6)
            {
                throw new FormatException("Invalid data string format.");
            }

            try
            {
                // A null target is allowed: a new instance is created, and that new instance is
                // the one returned.
                if (sensor == null)
                {
                    sensor = new SensorCont();
                }

                // Using en-US with user overrides disabled keeps '.' as the decimal separator
                // whatever the machine's locale.
                var ci = new CultureInfo("en-US", false);

                sensor.Temperature = float.Parse(vals[0], ci);
                sensor.RawDataPressureSensor1 = float.Parse(vals[1], ci);
                sensor.RawDataPressureSensor2 = float.Parse(vals[2], ci);
                sensor.Pressure = float.Parse(vals[3], ci) * 0.001f;
                sensor.TemperaturePressureSensor = float.Parse(vals[4], ci);

                // With only five fields, ResistanceTemperatureSensor keeps whatever value the
                // passed-in object already held.
                if (vals.Length == 6)
                {
                    sensor.ResistanceTemperatureSensor = float.Parse(vals[5], ci);
                }

                return sensor;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes five values separated by ", " in the current culture's number format.
        /// ResistanceTemperatureSensor is not included.
        /// </summary>
        public static string Serialize(this SensorCont sensor)
        {
            var sb = new StringBuilder();
            sb.Append(sensor.Temperature);
            sb.AppendFormat(", ");
            sb.Append(sensor.RawDataPressureSensor1);
            sb.AppendFormat(", ");
            sb.Append(sensor.RawDataPressureSensor2);
            sb.AppendFormat(", ");
            sb.Append(sensor.Pressure);
            sb.AppendFormat(", ");
            sb.Append(sensor.TemperaturePressureSensor);
            return sb.ToString();
        }

        /// <summary>
        /// Splits the input the same way as DeserializeSensor, with unnamed text read by position
        /// and named text read as key-value pairs, but no value is rescaled here.
        /// </summary>
        public static CompassCont DeserializeCompass(string data, bool isNamed)
        {
            if (!isNamed)
            {
                return Deserialize(new CompassCont(), data);
            }

            data = data.Replace("-nan", "NaN");
            data = data.Replace("-inf", "NaN");
            data = data.Replace("inf", "NaN");

            try
            {
                return Command.Helper.Parse<CompassCont>(Command.CommandLine.Parse(data, Command.CommandLine.ParamSyntaxType.KeyValue));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static CompassCont Deserialize(
            this CompassCont compass, string data)
        {
            data = data.Replace("-nan", "NaN");
            data = data.Replace("-inf", "NaN");
            data = data.Replace("inf", "NaN");

            var vals = data.Split(" ".ToCharArray());

            // Only 11, 14, 17 or 27 fields are accepted; any other count throws before the target
            // is touched.
            if (vals.Count() != 11 && vals.Count() != 14 && vals.Count() != 17 && vals.Count() != 27)
            {
                throw new FormatException("Invalid data string format. Expected 11, 14, 17 or 27 data fields.");
            }

            try
            {
                if (compass == null)
                {
                    compass = new CompassCont();
                }

                var ci = new CultureInfo("en-US", false);

                // In the 11-field form the values start at field 0, and RTCTemp, Orientation and
                // the gyro and raw fields are left unchanged.
                if (vals.Count() == 11)
                {
                    compass.X = float.Parse(vals[0], ci);
                    compass.Y = float.Parse(vals[1], ci);
                    compass.Z = float.Parse(vals[2], ci);
                    compass.Heading = float.Parse(vals[3], ci);
                    compass.Pitch = float.Parse(vals[4], ci);
                    compass.Roll = float.Parse(vals[5], ci);
                    compass.AcclX = float.Parse(vals[6], ci);
                    compass.AcclY = float.Parse(vals[7], ci);
                    compass.AcclZ = float.Parse(vals[8], ci);
                    compass.Acclg = float.Parse(vals[9], ci);
                    compass.Temperature = float.Parse(vals[10], ci);
                }

                // The 14-field form skips field 0, shifts the same eleven values to fields 1-11,
                // and adds RTCTemp and Orientation at fields 12 and 13.
                if (vals.Count() == 14)
                {
                    compass.X = float.Parse(vals[1], ci);
                    compass.Y = float.Parse(vals[2], ci);
                    compass.Z = float.Parse(vals[3], ci);
                    compass.Heading = float.Parse(vals[4], ci);
                    compass.Pitch = float.Parse(vals[5], ci);
                    compass.Roll = float.Parse(vals[6], ci);
                    compass.AcclX = float.Parse(vals[7], ci);
                    compass.AcclY = float.Parse(vals[8], ci);
                    compass.AcclZ = float.Parse(vals[9], ci);
                    compass.Acclg = float.Parse(vals[10], ci);
                    compass.Temperature = float.Parse(vals[11], ci);
                    compass.RTCTemp = float.Parse(vals[12], ci);
                    compass.Orientation = float.Parse(vals[13], ci);
                }

                // The 17-field form keeps the 14-field layout and adds GyroX, GyroY and GyroZ at
                // fields 14-16. A 27-field line also passes through this block.
                if (vals.Count() == 17 || vals.Count() == 27)
                {
                    compass.X = float.Parse(vals[1], ci);
                    compass.Y = float.Parse(vals[2], ci);
                    compass.Z = float.Parse(vals[3], ci);
                    compass.Heading = float.Parse(vals[4], ci);
                    compass.Pitch = float.Parse(vals[5], ci);
                    compass.Roll = float.Parse(vals[6], ci);
                    compass.AcclX = float.Parse(vals[7], ci);
                    compass.AcclY = float.Parse(vals[8], ci);
                    compass.AcclZ = float.Parse(vals[9], ci);
                    compass.Acclg = float.Parse(vals[10], ci);
                    compass.Temperature = float.Parse(vals[11], ci);
                    compass.RTCTemp = float.Parse(vals[12], ci);
                    compass.Orientation = float.Parse(vals[13], ci);
                    compass.GyroX = float.Parse(vals[14], ci);
                    compass.GyroY = float.Parse(vals[15], ci);
                    compass.GyroZ = float.Parse(vals[16], ci);
                }

                // A 27-field line sets fields 1-16 again using the same indexes. It then fills the
                // raw accelerometer, gyro, magnetometer and temperature values from fields 17-26.
                if (vals.Count() == 27)
                {
                    compass.X = float.Parse(vals[1], ci);
                    compass.Y = float.Parse(vals[2], ci);
                    compass.Z = float.Parse(vals[3], ci);
                    compass.Heading = float.Parse(vals[4], ci);
                    compass.Pitch = float.Parse(vals[5], ci);
                    compass.Roll = float.Parse(vals[6], ci);
                    compass.AcclX = float.Parse(vals[7], ci);
                    compass.AcclY = float.Parse(vals[8], ci);
                    compass.AcclZ = float.Parse(vals[9], ci);
                    compass.Acclg = float.Parse(vals[10], ci);
                    compass.Temperature = float.Parse(vals[11], ci);
                    compass.RTCTemp = float.Parse(vals[12], ci);
                    compass.Orientation = float.Parse(vals[13], ci);
                    compass.GyroX = float.Parse(vals[14], ci);
                    compass.GyroY = float.Parse(vals[15], ci);
                    compass.GyroZ = float.Parse(vals[16], ci);
                    compass.RawAcc1 = float.Parse(vals[17], ci);
                    compass.RawAcc2 = float.Parse(vals[18], ci);
                    compass.RawAcc3 = float.Parse(vals[19], ci);
                    compass.RawGyro1 = float.Parse(vals[20], ci);
                    compass.RawGyro2 = float.Parse(vals[21], ci);
                    compass.RawGyro3 = float.Parse(vals[22], ci);
                    compass.RawMag1 = float.Parse(vals[23], ci);
                    compass.RawMag2 = float.Parse(vals[24], ci);
                    compass.RawMag3 = float.Parse(vals[25], ci);
                    compass.RawTemp = float.Parse(vals[26], ci);
                }

                return compass;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes the eleven values of the 11-field layout in that order, joined by ", " and
        /// formatted with the current culture.
        /// </summary>
        public static string Serialize(this CompassCont compass)
        {
            var ci = new CultureInfo("en-US", false);
            var sb = new StringBuilder();
            sb.Append(compass.X);
            sb.AppendFormat(", ");
            sb.Append(compass.Y);
            sb.AppendFormat(", ");
            sb.Append(compass.Z);
            sb.AppendFormat(", ");
            sb.Append(compass.Heading);
            sb.AppendFormat(", ");
            sb.Append(compass.Pitch);
            sb.AppendFormat(", ");
            sb.Append(compass.Roll);
            sb.AppendFormat(", ");
            sb.Append(compass.AcclX);
            sb.AppendFormat(", ");
            sb.Append(compass.AcclY);
            sb.AppendFormat(", ");
            sb.Append(compass.AcclZ);
            sb.AppendFormat(", ");
            sb.Append(compass.Acclg);
            sb.AppendFormat(", ");
            sb.Append(compass.Temperature);
            return sb.ToString();
        }

        /// <summary>
        /// Reads one comma-separated line of exactly eight values. float.Parse accepts spaces after
        /// the commas, but a trailing comma makes nine fields and throws.
        /// </summary>
        public static AdCont Deserialize(
            this AdCont adCont, string data)
        {
            data = data.Replace("-nan", "NaN");
            data = data.Replace("-inf", "NaN");
            data = data.Replace("inf", "NaN");

            var vals = data.Split(",".ToCharArray());

            if (vals.Count() != 8)
            {
                throw new FormatException("Invalid data string format.");
            }

            try
            {
                if (adCont == null)
                {
                    adCont = new AdCont();
                }

                var ci = new CultureInfo("en-US", false);

                adCont.RawPower = float.Parse(vals[0], ci);
                adCont.InputCurrent = float.Parse(vals[1], ci);
                adCont.TxInputCurrent = float.Parse(vals[2], ci);
                adCont.TxCurrent = float.Parse(vals[3], ci);
                adCont.V5V3 = float.Parse(vals[4], ci);
                adCont.V3V3 = float.Parse(vals[5], ci);
                adCont.CapBank = float.Parse(vals[6], ci);
                adCont.TxPower = float.Parse(vals[7], ci);

                return adCont;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

}
