/*
 * Maps the BOARDSENS reply: the AV bit mask is unpacked into four booleans, and NB, HF and the two
 * TTR keys become the beam count, frequency and turn ratios.
 */
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("BOARDSENS", CommandSyntaxType.Postfix)]
    public class BBPSensors
    {
        [CommandParameter("AV")]
        public UInt16 SensorFlags 
        {
            // Packs the booleans back into bits 0, 1, 2 and 4, so bit 3 is never set.
            get
            {
                UInt16 flags = 0;
                flags |= HasPressure ? (UInt16)(1 << 0) : (UInt16)0;
                flags |= HasTemperature ? (UInt16)(1 << 1) : (UInt16)0;
                flags |= HasMagnetometer ? (UInt16)(1 << 2) : (UInt16)0;
                flags |= HasAccelerometer ? (UInt16)(1 << 4) : (UInt16)0;
                return flags;
            }
            set
            {
                // Bits other than 0, 1, 2 and 4 are dropped, so AV=23 (binary 10111) sets all four
                // flags and reads back as 23, while AV=8 sets none and reads back as 0.
                HasPressure = (value & (1 << 0)) != 0;
                HasTemperature = (value & (1 << 1)) != 0;
                HasMagnetometer = (value & (1 << 2)) != 0;
                HasAccelerometer = (value & (1 << 4)) != 0;
            }
        }
        public bool HasPressure { get; set; }
        public bool HasTemperature { get; set; }
        public bool HasMagnetometer { get; set; }
        public bool HasAccelerometer { get; set; }
        /// <summary>
        /// True only when both the magnetometer and the accelerometer bits are set.
        /// </summary>
        public bool HasCompass { get { return HasMagnetometer && HasAccelerometer; } }
        [CommandParameter("NB")]
        public byte MaxBeams { get; set; }
        [CommandParameter("HF")]
        public int Frequency { get; set; }        
        [CommandParameter("TTR")]
        [FwVersion("1000.0,2201.0,3043.0,4036.4,7016.0,8000.0")]
        public double TrafoTurnRatio { get; set; }
        [CommandParameter("TTRB5")]
        [FwVersion("1000.0,2201.0,3043.0,4036.4,7016.0,8000.0")]
        public double TrafoTurnRatioBeam5 { get; set; }
    }
}
