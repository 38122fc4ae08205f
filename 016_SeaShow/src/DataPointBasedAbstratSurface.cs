/*
 * Adds two slices to the chart surface: values over time at one depth, and values over depth at
 * one time.
 */
using System.Collections.Generic;

namespace Calsatra.SeaShow.GUI {
    public abstract class DataPointBasedAbstratSurface : Visifire.Charts.AbstractSurface {

        public abstract IList<KeyValuePair<object, double>> GetDataPointsOnXZ(double y);

        public abstract IList<KeyValuePair<object, double>> GetDataPointsOnZY(System.DateTime x);
    }
}
