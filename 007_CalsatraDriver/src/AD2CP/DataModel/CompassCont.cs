/*
 * Maps the prefix-syntax "COMPASS" command onto float readings: calibrated magnetic and
 * acceleration axes, heading, pitch and roll, gravity, temperatures, orientation, gyro axes, and
 * raw sensor channels. Several property names differ from their keys. Code that matches fields by
 * name must use the attribute strings, not the property names. Every field is a float, including
 * ORIENTATION.
 */
using Calsatra.Core.Common;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("COMPASS", CommandSyntaxType.Prefix)]
    public class CompassCont
    {
        #region Properties

        [CommandParameter("TS")]
        public float TS { get; set; }
        /// <summary>
        /// The CALHX, CALHY and CALHZ keys land in plain X, Y and Z. The acceleration axes below
        /// use the AcclX, AcclY and AcclZ names.
        /// </summary>
        [CommandParameter("CALHX")]
        public float X { get; set; }
        [CommandParameter("CALHY")]
        public float Y { get; set; }
        [CommandParameter("CALHZ")]
        public float Z { get; set; }
        [CommandParameter("HEADING")]
        public float Heading { get; set; }
        [CommandParameter("PITCH")]
        public float Pitch { get; set; }
        [CommandParameter("ROLL")]
        public float Roll { get; set; }
        [CommandParameter("CALAX")]
        public float AcclX { get; set; }
        [CommandParameter("CALAY")]
        public float AcclY { get; set; }
        [CommandParameter("CALAZ")]
        public float AcclZ { get; set; }
        /// <summary>
        /// The "GRAVITY" key maps to the property Acclg.
        /// </summary>
        [CommandParameter("GRAVITY")]
        public float Acclg { get; set; }
        /// <summary>
        /// The "UNCALTEMP" key maps to Temperature. The separate RAWTEMP key further down maps to
        /// RawTemp.
        /// </summary>
        [CommandParameter("UNCALTEMP")]
        public float Temperature { get; set; }
        [CommandParameter("RTCTEMP")]
        public float RTCTemp { get; set; }
        [CommandParameter("ORIENTATION")]
        public float Orientation { get; set; }
        [CommandParameter("GYROX")]
        public float GyroX { get; set; }
        [CommandParameter("GYROY")]
        public float GyroY { get; set; }
        [CommandParameter("GYROZ")]
        public float GyroZ { get; set; }
        /// <summary>
        /// Each raw group has three channels numbered from 1, while the calibrated axes use X, Y
        /// and Z.
        /// </summary>
        [CommandParameter("RAWACC1")]
        public float RawAcc1 { get; set; }
        [CommandParameter("RAWACC2")]
        public float RawAcc2 { get; set; }
        [CommandParameter("RAWACC3")]
        public float RawAcc3 { get; set; }
        [CommandParameter("RAWGYRO1")]
        public float RawGyro1 { get; set; }
        [CommandParameter("RAWGYRO2")]
        public float RawGyro2 { get; set; }
        [CommandParameter("RAWGYRO3")]
        public float RawGyro3 { get; set; }
        [CommandParameter("RAWMAG1")]
        public float RawMag1 { get; set; }
        [CommandParameter("RAWMAG2")]
        public float RawMag2 { get; set; }
        [CommandParameter("RAWMAG3")]
        public float RawMag3 { get; set; }
        [CommandParameter("RAWTEMP")]
        public float RawTemp { get; set; }
        #endregion
    }
}
