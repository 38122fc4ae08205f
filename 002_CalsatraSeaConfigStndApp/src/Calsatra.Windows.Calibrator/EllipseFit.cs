using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Calsatra.Core.Common.Shapes;

namespace Calsatra.Windows.Calibrator
{
    /// <summary>
    /// 2D hard-iron fit: the least-squares ellipse through the horizontal (X, Y) magnetometer samples
    /// (direct ellipse fit of Fitzgibbon, Pilu and Fisher, in the numerically stable form of Halir and Flusser).
    /// The hard-iron offset is minus <see cref="Center"/>.
    /// </summary>
    public class EllipseFit
    {
        private const int CurvePoints = 100;

        /// <summary>Centre (X, Y) of the fitted ellipse.</summary>
        public double[] Center { get; private set; }

        /// <summary>The samples as fitted, one column (X, Y) per sample.</summary>
        public double[,] RotatedEllipse { get; private set; }

        /// <summary>Points on the fitted ellipse, one row (X, Y) per point, for plotting.</summary>
        public double[,] Ellipse { get; private set; }

        /// <summary>
        /// Fits the ellipse to the X/Y of the samples. The attitudes are those of the samples; the caller has already
        /// levelled the samples when tilt compensation is on, so the fit itself uses the field values only.
        /// </summary>
        /// <returns>False when there are fewer than 5 samples or they do not lie on an ellipse.</returns>
        public bool Fit(List<Point> points, List<Attitude> attitudes)
        {
            // A general conic has five degrees of freedom, so fewer than five samples cannot fix
            // an ellipse.
            if (points == null || points.Count < 5)
            {
                return false;
            }

            // Centre and scale the data for a well-conditioned fit
            double mx = points.Average(p => p.X), my = points.Average(p => p.Y);
            double scale = Math.Sqrt(points.Average(p => (p.X - mx) * (p.X - mx) + (p.Y - my) * (p.Y - my)));
            // Scale is the RMS distance from the mean. Identical samples give zero. Written as
            // !(scale > 0) so that a NaN scale is also rejected.
            if (!(scale > 0))
            {
                return false;
            }

            var x = points.Select(p => (p.X - mx) / scale).ToArray();
            var y = points.Select(p => (p.Y - my) / scale).ToArray();
            int n = x.Length;

            // d1 holds the quadratic terms x², xy, y². d2 holds the linear terms x, y, 1.
            // Splitting them keeps the constrained problem down to a 3×3 eigenproblem.
            var d1 = Matrix<double>.Build.Dense(n, 3, (i, j) => j == 0 ? x[i] * x[i] : j == 1 ? x[i] * y[i] : y[i] * y[i]);
            var d2 = Matrix<double>.Build.Dense(n, 3, (i, j) => j == 0 ? x[i] : j == 1 ? y[i] : 1.0);
            var s1 = d1.TransposeThisAndMultiply(d1);
            var s2 = d1.TransposeThisAndMultiply(d2);
            var s3 = d2.TransposeThisAndMultiply(d2);
            // t gives the best linear coefficients for any quadratic ones. s3 is singular when all
            // samples lie on one straight line.
            var t = -s3.Inverse() * s2.Transpose();
            var m = s1 + s2 * t;
            // Premultiply by the inverse of the constraint matrix [[0,0,2],[0,-1,0],[2,0,0]]
            m = Matrix<double>.Build.DenseOfRowArrays(
                m.Row(2).Divide(2).ToArray(),
                m.Row(1).Negate().ToArray(),
                m.Row(0).Divide(2).ToArray());

            var evd = m.Evd();
            Vector<double> a1 = null;
            for (int k = 0; k < 3; k++)
            {
                // A complex eigenvalue gives no real conic, so its vector is skipped.
                if (Math.Abs(evd.EigenValues[k].Imaginary) > 1e-12)
                {
                    continue;
                }

                var v = evd.EigenVectors.Column(k);
                // 4ac − b² > 0 is the ellipse condition. The first real eigenvector that meets it
                // is taken.
                if (4 * v[0] * v[2] - v[1] * v[1] > 0)
                {
                    a1 = v;
                    break;
                }
            }

            if (a1 == null)
            {
                return false;
            }

            // a2 holds d, e, f of the conic a x² + b xy + c y² + d x + e y + f = 0, in the
            // centred, scaled frame.
            var a2 = t * a1;
            double a = a1[0], b = a1[1], c = a1[2], d = a2[0], e = a2[1], f = a2[2];

            // den is nonzero here because the chosen vector has 4ac − b² > 0. x0 and y0 are still
            // in the scaled frame.
            double den = b * b - 4 * a * c;
            double x0 = (2 * c * d - b * e) / den;
            double y0 = (2 * a * e - b * d) / den;

            // Semi-axes and directions from the quadratic form at the centre
            double f0 = f + (d * x0 + e * y0) / 2;
            var q = Matrix<double>.Build.DenseOfArray(new[,] { { a, b / 2 }, { b / 2, c } }).Evd();
            double l1 = q.EigenValues[0].Real, l2 = q.EigenValues[1].Real;
            // Each semi-axis is sqrt(−f0 / λ). A ratio of the wrong sign gives NaN and a zero
            // eigenvalue gives infinity; both are rejected below.
            double r1 = Math.Sqrt(-f0 / l1), r2 = Math.Sqrt(-f0 / l2);
            if (double.IsNaN(r1) || double.IsNaN(r2) || double.IsInfinity(r1) || double.IsInfinity(r2))
            {
                return false;
            }

            var u1 = q.EigenVectors.Column(0);
            var u2 = q.EigenVectors.Column(1);

            // Undo centring and scaling: for example, mean 10 with x0 = 0.5 and scale 4 gives 12.
            Center = new[] { mx + x0 * scale, my + y0 * scale };

            // Holds the input samples unchanged, one column per sample.
            RotatedEllipse = new double[2, n];
            for (int i = 0; i < n; i++)
            {
                RotatedEllipse[0, i] = points[i].X;
                RotatedEllipse[1, i] = points[i].Y;
            }

            // CurvePoints + 1 rows, so the last point at phi = 2π repeats the first and the
            // plotted curve closes.
            Ellipse = new double[CurvePoints + 1, 2];
            for (int i = 0; i <= CurvePoints; i++)
            {
                double phi = 2 * Math.PI * i / CurvePoints;
                // Parametric form: centre + r1·cos φ·u1 + r2·sin φ·u2, then mapped back to raw
                // units.
                double cx = x0 + r1 * Math.Cos(phi) * u1[0] + r2 * Math.Sin(phi) * u2[0];
                double cy = y0 + r1 * Math.Cos(phi) * u1[1] + r2 * Math.Sin(phi) * u2[1];
                Ellipse[i, 0] = mx + cx * scale;
                Ellipse[i, 1] = my + cy * scale;
            }

            return true;
        }
    }
}
