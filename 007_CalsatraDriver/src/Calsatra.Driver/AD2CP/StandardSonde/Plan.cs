/*
 * Holds one measurement plan: its measurement type, measurement interval and file name.
 */
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    public class Plan
    {
        #region Properties
        public MeasurementType MeasurementType { get; set; }
        public UInt16 MeasurementInterval { get; set; }
        public string FileName { get; set; }
        #endregion
    }
}
