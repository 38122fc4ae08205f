using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Calsatra.Core.Common.Shapes;

namespace Calsatra.Windows.Calibrator
{
    /// <summary>
    /// 3D hard-iron fit: the least-squares ellipsoid (general quadric a x² + b y² + c z² + 2d xy + 2e xz + 2f yz
    /// + 2g x + 2h y + 2i z = 1) through the magnetometer samples. The hard-iron offset is minus <see cref="center"/>.
    /// </summary>
    public class EllipsoidFit
    {
        /// <summary>Centre (X, Y, Z) of the fitted ellipsoid.</summary>
        public double[] center { get; private set; }

        /// <summary>Semi-axes of the fitted ellipsoid, each given to the axis (X, Y, Z) it lies closest to.</summary>
        public double[] radii { get; private set; }

        /// <summary>Fits the ellipsoid; at least 9 samples are needed (fewer leave NaN values).</summary>
        public void Fit(List<Point> points)
        {
            center = new[] { double.NaN, double.NaN, double.NaN };
            radii = new[] { double.NaN, double.NaN, double.NaN };
            // The quadric has nine unknowns, so at least nine samples are needed. Every early
            // return leaves centre and radii as NaN.
            if (points == null || points.Count < 9)
            {
                return;
            }

            // Centre and scale the data for a well-conditioned fit
            double mx = points.Average(p => p.X), my = points.Average(p => p.Y), mz = points.Average(p => p.Z);
            double scale = Math.Sqrt(points.Average(p => (p.X - mx) * (p.X - mx) + (p.Y - my) * (p.Y - my) + (p.Z - mz) * (p.Z - mz)));
            // !(scale > 0) also rejects a NaN scale.
            if (!(scale > 0))
            {
                return;
            }

            var design = Matrix<double>.Build.Dense(points.Count, 9, (r, k) =>
            {
                double x = (points[r].X - mx) / scale, y = (points[r].Y - my) / scale, z = (points[r].Z - mz) / scale;
                switch (k)
                {
                    case 0: return x * x;
                    case 1: return y * y;
                    case 2: return z * z;
                    case 3: return 2 * x * y;
                    case 4: return 2 * x * z;
                    case 5: return 2 * y * z;
                    case 6: return 2 * x;
                    case 7: return 2 * y;
                    default: return 2 * z;
                }
            });
            // Least squares by QR against a right-hand side of ones, matching the "= 1" form of
            // the quadric.
            var v = design.QR().Solve(Vector<double>.Build.Dense(points.Count, 1.0));

            var quad = Matrix<double>.Build.DenseOfArray(new[,]
            {
                { v[0], v[3], v[4] },
                { v[3], v[1], v[5] },
                { v[4], v[5], v[2] }
            });
            var lin = Vector<double>.Build.DenseOfArray(new[] { v[6], v[7], v[8] });
            // The gradient of the quadric is zero at the centre, which gives Q c = −lin.
            var c = -quad.Solve(lin);

            // At the centre: (p - c)' Q (p - c) = 1 + c' Q c
            double k0 = 1 + c * (quad * c);
            // After dividing by k0, (p − c)' (Q/k0) (p − c) = 1, so an eigenvalue λ gives the
            // semi-axis 1/sqrt(λ). For example, λ = 0.25 gives 2 in scaled units, times scale.
            var evd = quad.Divide(k0).Evd();

            // Each semi-axis goes to the axis its direction is closest to (largest component first, one axis each)
            var r = new double[3];
            // All nine (eigenvector, axis) pairs are sorted by absolute component, largest first.
            // The greedy pass below gives each axis exactly one eigenvector.
            var pairs = from j in Enumerable.Range(0, 3)
                        from axis in Enumerable.Range(0, 3)
                        orderby Math.Abs(evd.EigenVectors[axis, j]) descending
                        select new { j, axis };
            var usedAxes = new HashSet<int>();
            var usedVectors = new HashSet<int>();
            foreach (var pair in pairs)
            {
                if (usedAxes.Contains(pair.axis) || usedVectors.Contains(pair.j))
                {
                    continue;
                }

                usedAxes.Add(pair.axis);
                usedVectors.Add(pair.j);
                // A negative eigenvalue gives NaN here and a zero one gives infinity.
                r[pair.axis] = Math.Sqrt(1 / evd.EigenValues[pair.j].Real) * scale;
            }

            center = new[] { mx + c[0] * scale, my + c[1] * scale, mz + c[2] * scale };
            radii = r;
        }
    }
}
