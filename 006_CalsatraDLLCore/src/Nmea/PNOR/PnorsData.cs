/*
 * Plain field holder for a PNORS sensor record. It carries a timestamp, error and status bytes,
 * battery voltage, sound speed, heading, pitch, roll, pressure, temperature, and two optional
 * analog inputs.
 */
using System;

namespace Calsatra.Core.Nmea.PNOR
{
    public class PnorsData : NMEAData
    {
        public static string IdStr = "PNORS";

        public PnorsData() : base(IdStr)
        {
        }

        public DateTime UtcTime;
        public byte ErrorCode;
        public byte StatusCode;

        public double BatteryVoltage;
        public double SoundSpeed;

        public double Heading;
        public double Pitch;
        public double Roll;

        public double Pressure;
        public double Temperature;

        public int? AnalogInput1;
        public int? AnalogInput2;
    }
}
