/*
 * Holds the calibration values for the magnetometer, accelerometer, temperature and pressure
 * sensors as settable property bags. Each sensor class allocates its arrays in its own
 * constructor, and Calibration builds one of each. A new Calibration therefore has no null sensor
 * members and no null arrays. Any setter can later replace an array with one of another length, or
 * with null.
 */
using System;
using Calsatra.Core.Common;

namespace Calsatra.Driver.AD2CP.DataModel
{
    public class Magnetometer
    {
        public Int32[] Offset { get; set; }
        public DataMatrix<Int32> K { get; set; }
        public Magnetometer()
        {
            Offset = new Int32[3];
            // The sizes are fixed at three offsets and a matrix created with (3,3); the arrays
            // start out all zero.
            K = new DataMatrix<int>(3,3);
        }
    }
    public class Accelerometer
    {
        public Double[] A0 { get; set; }
        public Double[] A1 { get; set; }
        public Accelerometer()
        {
            A0 = new Double[3];
            A1 = new Double[3];
        }
    }
    public class Temperature
    {
        public Double[] Calibration { get; set; }
        public Temperature()
        {
            // Holds four coefficients, all zero until set, and Pressure uses the same length.
            Calibration = new Double[4];
        }
    }

    public class Pressure
    {
        public Double[] Calibration { get; set; }
        public Pressure()
        {
            Calibration = new Double[4];
        }
    }
    public class Calibration
    {
        #region Properties
        public Magnetometer Magnetometer { get; set; }
        public Accelerometer Accelerometer { get; set; }
        public Temperature Temperature { get; set; }
        public Pressure Pressure { get; set; }
        #endregion

        #region Constructor
        public Calibration()
        {
            Magnetometer = new Magnetometer();
            Accelerometer = new Accelerometer();
            Temperature = new Temperature();
            Pressure = new Pressure();
        }
        #endregion
    }
}
