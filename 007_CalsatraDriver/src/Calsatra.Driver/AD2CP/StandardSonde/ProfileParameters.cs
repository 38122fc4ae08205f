/*
 * Holds the profile settings for one plan, all of them zero by default.
 */
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    public class ProfileParameters
    {
        public UInt16 AverageInterval { get; set; }
        public double BlankingDistance { get; set; }
        public double CellSize { get; set; }
        public UInt16 NCells { get; set; }
    }
}
