/*
 * Holds two accelerometer calibration vectors, A and B, each built with three components. The
 * constructor gives each X, Y and Z component its own zeroed four-element double array.
 */
using Calsatra.Core.Common;

namespace Calsatra.Driver.AD2CP.DataModel
{
    public class AcclCalParameters
    {
        /// <summary>
        /// Each axis gets a separate array, so writing one coefficient never changes another axis
        /// or the other vector.
        /// </summary>
        public AcclCalParameters()
        {
            this.A = new DataVector<double[]>(3);
            this.B = new DataVector<double[]>(3);
            this.A.X(new double[4]);
            this.A.Y(new double[4]);
            this.A.Z(new double[4]);
            this.B.X(new double[4]);
            this.B.Y(new double[4]);
            this.B.Z(new double[4]);
        }

        public DataVector<double[]> A { get; set; }
        public DataVector<double[]> B { get; set; }

    }
}
