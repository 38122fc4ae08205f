/*
 * Converts flat arrays of per-beam values between beam, instrument XYZ, earth ENU and
 * speed/direction (SDU) frames. The conversions use a beam-to-XYZ matrix plus heading, pitch, roll
 * and orientation held on the instance. Set Beam2Xyz through one of the SetBeam2Xyz overloads
 * before transforming. CoordinateMatrix then builds the matrix for a pair of frames by composing
 * HeadingMatrix, TiltMatrix and Beam2Xyz, inverting where the direction is reversed. Transform
 * applies that matrix in place to nBeams blocks of nCells values, or to one cell selected by
 * rowIdx. SDU is handled by converting to or from ENU around the matrix step.
 */
using MathNet.Numerics.LinearAlgebra;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;
using System;

namespace Calsatra.Core.Data.Tools
{
    public class CoordinateTransformation
    {
        public double Pitch { get; set; } // deg
        public double Roll { get; set; } // deg
        public double Heading { get; set; } // deg
        /// <summary>
        /// When true, Xyz2Enu negates every y and z input column of the rotation, which amounts to
        /// a 180° turn about x.
        /// </summary>
        public bool OrientationDown { get; set; }
        public Matrix<double> Beam2Xyz { get; set; } // Number of Columns = [3|4|5], Number of Rows = [3|4] (fixed for every ADCP, not changed during configuration)
        public bool Xyzz2Enuu { get; set; }     //if it is for corresponding sensor,like ctd on profiling platform, true

        public void SetBeam2Xyz(double[][] b2x)
        {
            Beam2Xyz = Matrix<double>.Build.DenseOfRowArrays(b2x);
        }

        public void SetBeam2XyzFrom(double[,] b2xTrans)
        {
            Beam2Xyz = Matrix<double>.Build.DenseOfArray(b2xTrans);
        }

        /// <summary>
        /// Builds each beam's unit direction vector from its angles and inverts that geometry, so
        /// that Beam2Xyz maps beam values to x, y, z (and a second z when estimateVerticalVelocity
        /// is set).
        /// </summary>
        public void SetBeam2Xyz(double[,] beamAngles,bool estimateVerticalVelocity =false)
        {
            var nOfBeams = beamAngles.GetLength(0);
            var nofColumns = estimateVerticalVelocity ? 4 : 3;
            // Beam counts other than 3 or 4 skip both branches and leave Beam2Xyz as this zero
            // matrix.
            Beam2Xyz = Matrix<double>.Build.Dense(nOfBeams, nofColumns);
            var xyz = Matrix<double>.Build.Dense(nOfBeams, nofColumns);
            var beams = Matrix<double>.Build.Dense(nOfBeams, nofColumns);
            for (int i = 0; i < nOfBeams; i++)
            {
                // Column 0 is a unit radius. The two angles are converted from degrees to radians
                // and used as the polar angle from z and the azimuth in the x-y plane.
                xyz[i, 0] = 1;
                xyz[i, 1] = Math.PI * beamAngles[i, 0] / 180.0;
                xyz[i, 2] = Math.PI * beamAngles[i, 1] / 180.0;
            }
            if (nOfBeams == 3)
            {
                for (var x = 0; x < nOfBeams; x++)
                {
                    // Spherical-to-Cartesian unit vector. For example, a beam at 25° from z and
                    // azimuth 0 gives the row (0.423, 0, 0.906).
                    beams[x, 0] = xyz[x, 0] * Math.Sin(xyz[x, 1]) * Math.Cos(xyz[x, 2]);
                    beams[x, 1] = xyz[x, 0] * Math.Sin(xyz[x, 1]) * Math.Sin(xyz[x, 2]);
                    beams[x, 2] = xyz[x, 0] * Math.Cos(xyz[x, 1]);
                }
                // Three beams give a square 3×3 geometry, so a plain inverse recovers x, y, z
                // exactly.
                Beam2Xyz = beams.Inverse();

            }
            else if (nOfBeams == 4)
            {
                if (!estimateVerticalVelocity)
                {
                    for (var x = 0; x < nOfBeams; x++)
                    {
                        beams[x, 0] = xyz[x, 0] * Math.Sin(xyz[x, 1]) * Math.Cos(xyz[x, 2]);
                        beams[x, 1] = xyz[x, 0] * Math.Sin(xyz[x, 1]) * Math.Sin(xyz[x, 2]);
                        beams[x, 2] = xyz[x, 0] * Math.Cos(xyz[x, 1]);
                    }
                    // A 4×3 geometry has no ordinary inverse. The least-squares pseudo-inverse is
                    // 3×4, so the Beam-to-XYZ result has three rows, and TransformArray copies
                    // back only the first three beam blocks, leaving the fourth unchanged.
                    Beam2Xyz = beams.PseudoInverse();
                }
                else
                {
                    for (var x = 0; x < nOfBeams; x++)
                    {
                        beams[x, 0] = xyz[x, 0] * Math.Sin(xyz[x, 1]) * Math.Cos(xyz[x, 2]);
                        beams[x, 1] = xyz[x, 0] * Math.Sin(xyz[x, 1]) * Math.Sin(xyz[x, 2]);
                        // Beams 0 and 2 feed the first vertical column and beams 1 and 3 feed the
                        // second. This keeps the matrix 4×4 and invertible, and yields two
                        // separate vertical estimates.
                        if (x == 0 || x == 2)
                        {
                            beams[x, 2] = xyz[x, 0] * Math.Cos(xyz[x, 1]);
                            beams[x, 3] = 0;
                        }
                        else
                        {
                            beams[x, 2] = 0;
                            beams[x, 3] = xyz[x, 0] * Math.Cos(xyz[x, 1]);
                        }
                    }
                    Beam2Xyz = beams.Inverse();
                }
            }
        }

        public double[] ToBeam(CoordinateSystem from, double[] data, int nBeams)
        {
            return Transform(from, CoordinateSystem.BEAM, data, nBeams);
        }
        public double[] ToBeam(CoordinateSystem from, double[] data, int nBeams, int rowIdx)
        {
            return Transform(from, CoordinateSystem.BEAM, data, nBeams, rowIdx);
        }

        public double[] ToXyz(CoordinateSystem from, double[] data, int nBeams)
        {
            return Transform(from, CoordinateSystem.XYZ, data, nBeams);
        }
        public double[] ToXyz(CoordinateSystem from, double[] data, int nBeams, int rowIdx)
        {
            return Transform(from, CoordinateSystem.XYZ, data, nBeams, rowIdx);
        }

        public double[] ToEnu(CoordinateSystem from, double[] data, int nBeams)
        {
            return Transform(from, CoordinateSystem.ENU, data, nBeams);
        }
        public double[] ToEnu(CoordinateSystem from, double[] data, int nBeams, int rowIdx)
        {
            return Transform(from, CoordinateSystem.ENU, data, nBeams, rowIdx);
        }

        public double[] ToSdu(CoordinateSystem from, double[] data, int nBeams)
        {
            return Transform(from, CoordinateSystem.SDU, data, nBeams);
        }
        public double[] ToSdu(CoordinateSystem from, double[] data, int nBeams, int rowIdx)
        {
            return Transform(from, CoordinateSystem.SDU, data, nBeams, rowIdx);
        }

        /// <summary>
        /// Works in place on the caller's array and also returns it. The layout is nBeams
        /// consecutive blocks of data.Length / nBeams cells each.
        /// </summary>
        public double[] Transform(CoordinateSystem from, CoordinateSystem to, double[] data, int nBeams)
        {
            // The same array comes back untouched. No matrix is built, so Beam2Xyz need not be set
            // for this case.
            if (from == to)
            {
                return data;
            }

            // CoordinateMatrix has no SDU case, so speed/direction is first turned into east/north
            // for the whole array and the matrix step then starts from ENU.
            if (from == CoordinateSystem.SDU)
            {
                Sdu2Enu(data, nBeams);
                from = CoordinateSystem.ENU;
            }

            // For SDU output the matrix targets ENU, and Enu2Sdu then rewrites the first two
            // blocks as speed and direction.
            if (to == CoordinateSystem.SDU)
            {
                var matrix = CoordinateMatrix(from, CoordinateSystem.ENU);
                Transform(matrix, data, nBeams);
                Enu2Sdu(data, nBeams);
            }
            else
            {
                var matrix = CoordinateMatrix(from, to);
                Transform(matrix, data, nBeams);
            }

            return data;
        }

        /// <summary>
        /// Single-cell variant: only the cell at rowIdx passes through the matrix and, for SDU
        /// output, through the single-cell Enu2Sdu.
        /// </summary>
        public double[] Transform(CoordinateSystem from, CoordinateSystem to, double[] data, int nBeams, int rowIdx)
        {
            if (from == to)
            {
                return data;
            }

            if (from == CoordinateSystem.SDU)
            {
                Sdu2Enu(data, nBeams);
                from = CoordinateSystem.ENU;
            }

            var matrix = CoordinateMatrix(from, to == CoordinateSystem.SDU ? CoordinateSystem.ENU : to);
            var nCells = data.Length / nBeams;

            Transform(matrix, data, nBeams, rowIdx);
            if (to == CoordinateSystem.SDU)
            {
                Enu2Sdu(data, nBeams, nCells, rowIdx);
            }

            return data;
        }

        public double[] Transform(Matrix<double> mat, double[] data, int nBeams)
        {
            TransformArray(data, mat, nBeams);
            return data;
        }

        /// <summary>
        /// Gathers one cell's value from every beam block, transforms that short vector and
        /// scatters it back. For example, with nBeams 4 and 40 values (nCells 10), rowIdx 3 uses
        /// indices 3, 13, 23 and 33.
        /// </summary>
        public double[] Transform(Matrix<double> mat, double[] data, int nBeams, int rowIdx)
        {
            double[] tempArray = new double[nBeams];
            var nCells = data.Length / nBeams;
            for (int colIdx = 0; colIdx < nBeams; colIdx++)
            {
                tempArray[colIdx] = data[colIdx * nCells + rowIdx];
            }
            TransformArray(tempArray, mat, nBeams);

            for (int colIdx = 0; colIdx < nBeams; colIdx++)
            {
                data[colIdx * nCells + rowIdx] = tempArray[colIdx];
            }
            return data;
        }

        /// <summary>
        /// make the assumption that data is in row major
        /// </summary>
        /// <param name="data"></param>
        /// <param name="trans"></param>
        /// <param name="rows"></param>
        /// <returns></returns>
        public static double[] TransformArray(double[] data, Matrix<double> trans, int rows)
        {
            // Row r of the matrix is block r of data. With 8 values and rows 2, block 0 is
            // data[0..3] and block 1 is data[4..7].
            var cols = data.Length / rows;
            Matrix<double> mOld = Matrix<double>.Build.Dense(rows, cols);

            for (var j = 0; j < cols; j++)
            {
                for (var r = 0; r < rows; r++)
                {
                    mOld[r, j] = data[j + r * cols];
                }
            }

            var result = (trans * mOld).ToRowMajorArray();

            // The product has trans.RowCount rows. When that is fewer than the rows of data, only
            // the leading blocks are overwritten and any trailing values stay as they were.
            Array.Copy(result, data, result.Length);

            return data;
        }

        /// <summary>
        ///  converts east/north/[up] to speed and direction, where up is unused
        ///  the matrix is interpreted as three rows by cells.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static double[] Enu2Sdu(double[] data, int nBeams)
        {
            // Despite its name, rows here is the cell count. Each pass converts one cell, with
            // east in block 0 and north in block 1. Any third block is left as is.
            var rows = data.Length / nBeams;

            for (var j = 0; j < rows; j++)
            {
                Enu2Sdu(data, nBeams, rows, j);
            }

            return data;
        }

        /// <summary>
        /// only for one cell
        /// </summary>
        /// <param name="data"></param>
        /// <param name="nBeams"></param>
        /// <param name="nCells"></param>
        /// <param name="rowIdx"></param>
        /// <returns></returns>
        public static double[] Enu2Sdu(double[] data, int nBeams, int nCells, int rowIdx)
        {
            var east = data[rowIdx];
            var north = data[rowIdx + nCells];

            var sp = Math.Sqrt(east * east + north * north);
            var dir = 0d;

            // A still cell has no defined heading, so direction becomes NaN. Sdu2Enu turns that
            // pair back into zero east and north.
            if (sp == 0)
            {
                dir = double.NaN;
            }
            else
            {
                // Compass bearing clockwise from north. For example, east 1 and north 0 give 90,
                // and east 0 and north -1 give 180.
                dir = DataHelper.CompassAngle(east, north);
            }

            data[rowIdx] = sp;
            data[rowIdx + nCells] = dir;

            return data;
        }

        /// <summary>
        /// converts speed/direction/[blank] to east/north, where the third row is left unchanged
        /// the matrix is interpreted as three rows by cells.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static double[] Sdu2Enu(double[] data, int nBeams)
        {
            var rows = data.Length / nBeams;

            for (var j = 0; j < rows; j++)
            {
                Sdu2Enu(data, nBeams, rows, j);
            }

            return data;
        }

        public static double[] Sdu2Enu(double[] data, int nBeams, int nCells, int rowIdx)
        {
            var sp = data[rowIdx];
            var dir = data[rowIdx + nCells];

            var east = 0d;
            var north = 0d;

            // The calculation is skipped only when speed is zero and direction is NaN, the pair
            // Enu2Sdu writes for a still cell. That case yields east and north of 0.
            if (sp != 0 || !(double.IsNaN(dir)))
            {
                // CompassToRad turns a bearing into a math angle counter-clockwise from east. For
                // example, speed 2 at 90° gives rad 0, east 2 and north 0.
                var rad = DataHelper.CompassToRad(dir);
                east = (Math.Cos(rad) * sp);
                north = (Math.Sin(rad) * sp);
            }

            data[rowIdx] = east;
            data[rowIdx + nCells] = north;

            return data;
        }

        public Matrix<double> HeadingMatrix()
        {
            // The 90° shift lines the matrix up with compass headings. Heading 90 gives the
            // identity, so x stays east, while heading 0 sends x to north and y to west.
            double heading = Math.PI * (Heading - 90) / 180.0;

            var ch = Math.Cos(heading);
            var sh = Math.Sin(heading);

            // For heading 0, cos(-π/2) is not exactly zero in floating point. The exact values
            // keep the matrix free of a tiny residue.
            if (Heading == 0)
            {
                ch = 0;
                sh = -1;
            }

            Matrix<double> returnValue = Matrix<double>.Build.Dense(3, 3);

            returnValue[0, 0] = ch;
            returnValue[0, 1] = sh;
            returnValue[0, 2] = 0;

            returnValue[1, 0] = -sh;
            returnValue[1, 1] = ch;
            returnValue[1, 2] = 0;

            returnValue[2, 0] = 0;
            returnValue[2, 1] = 0;
            returnValue[2, 2] = 1;

            return returnValue;
        }

        /// <summary>
        /// Combines pitch and roll, in degrees, into one 3×3 rotation. Zero pitch and roll give the
        /// identity.
        /// </summary>
        public Matrix<double> TiltMatrix()
        {
            double pitch = Math.PI * Pitch / 180.0;
            double roll = Math.PI * Roll / 180.0;

            var cp = Math.Cos(pitch);
            var sp = Math.Sin(pitch);

            var cr = Math.Cos(roll);
            var sr = Math.Sin(roll);

            Matrix<double> returnValue = Matrix<double>.Build.Dense(3, 3);

            returnValue[0, 0] = cp;
            returnValue[0, 1] = -sp * sr;
            returnValue[0, 2] = -cr * sp;

            returnValue[1, 0] = 0;
            returnValue[1, 1] = cr;
            returnValue[1, 2] = -sr;

            returnValue[2, 0] = sp;
            returnValue[2, 1] = sr * cp;
            returnValue[2, 2] = cp * cr;

            return returnValue;
        }

        /// <summary>
        /// Modifies the passed matrix in place and returns it. Negating columns 1 and 2 equals
        /// right-multiplying by diag(1, -1, -1).
        /// </summary>
        public static Matrix<double> ReverseYZAlongX(Matrix<double> trans)
        {
            // Column 0 is assigned to itself, so it keeps its value.
            trans[0, 0] = trans[0, 0];
            trans[0, 1] = -trans[0, 1];
            trans[0, 2] = -trans[0, 2];

            trans[1, 0] = trans[1, 0];
            trans[1, 1] = -trans[1, 1];
            trans[1, 2] = -trans[1, 2];

            trans[2, 0] = trans[2, 0];
            trans[2, 1] = -trans[2, 1];
            trans[2, 2] = -trans[2, 2];

            return trans;
        }

        /// <summary>
        /// Identity results take Beam2Xyz.ColumnCount as their size, so they match the beam count.
        /// Any pair not listed, such as SDU, falls through to the exception.
        /// </summary>
        public Matrix<double> CoordinateMatrix(CoordinateSystem from, CoordinateSystem to)
        {
            switch (from)
            {
                case CoordinateSystem.BEAM:
                    switch (to)
                    {
                        case CoordinateSystem.BEAM:
                            return Matrix<double>.Build.DenseIdentity(Beam2Xyz.ColumnCount);
                        case CoordinateSystem.XYZ:
                            return Beam2Xyz;
                        case CoordinateSystem.ENU:
                            return Beam2Enu();
                    }
                    break;
                case CoordinateSystem.XYZ:
                    switch (to)
                    {
                        case CoordinateSystem.BEAM:
                            return Xyz2Beam();
                        case CoordinateSystem.XYZ:
                            return Matrix<double>.Build.DenseIdentity(Beam2Xyz.ColumnCount);
                        case CoordinateSystem.ENU:
                            return Xyz2Enu();
                    }
                    break;
                case CoordinateSystem.ENU:
                    switch (to)
                    {
                        case CoordinateSystem.BEAM:
                            return Enu2Beam();
                        case CoordinateSystem.XYZ:
                            return Enu2Xyz();
                        case CoordinateSystem.ENU:
                            return Matrix<double>.Build.DenseIdentity(Beam2Xyz.ColumnCount);
                    }
                    break;
            }
            throw new ArgumentException("Coordinate system not specified for transformation.");
        }

        /// <summary>
        /// Tilt and heading rotate instrument XYZ after Beam2Xyz, so the row count of Beam2Xyz must
        /// equal the size of Xyz2Enu (4 when Xyzz2Enuu is set).
        /// </summary>
        public Matrix<double> Beam2Enu()
        {
            return Xyz2Enu() * Beam2Xyz;
        }

        /// <summary>
        /// The inverse exists only when Beam2Enu is square, as with 3 beams or the 4×4
        /// vertical-velocity geometry.
        /// </summary>
        public Matrix<double> Enu2Beam()
        {
            return (Beam2Enu()).Inverse();
        }

        public Matrix<double> Xyz2Beam()
        {
            return Beam2Xyz.Inverse();
        }

        public Matrix<double> Enu2Xyz()
        {
            return (Xyz2Enu()).Inverse();
        }

        public Matrix<double> Xyz2Enu()
        {
            // Tilt is applied first, then heading.
            var trans = HeadingMatrix() * TiltMatrix();
            if (Xyzz2Enuu)  //for PressureSensor,turbo sensor on AquaPro,and Signature55 or Signature250 with Z data
            {
                // Expands to two z inputs. East and north take half of each z contribution, which
                // averages them, and each up output uses its own z with the shared x and y terms.
                Matrix<double> trans4Beams = Matrix<double>.Build.Dense(4, 4);
                trans4Beams[0, 0] = trans[0, 0];
                trans4Beams[0, 1] = trans[0, 1];
                trans4Beams[0, 2] = trans[0, 2] / 2;
                trans4Beams[0, 3] = trans[0, 2] / 2;

                trans4Beams[1, 0] = trans[1, 0];
                trans4Beams[1, 1] = trans[1, 1];
                trans4Beams[1, 2] = trans[1, 2] / 2;
                trans4Beams[1, 3] = trans[1, 2] / 2;

                trans4Beams[2, 0] = trans[2, 0];
                trans4Beams[2, 1] = trans[2, 1];
                trans4Beams[2, 2] = trans[2, 2];
                trans4Beams[2, 3] = 0;

                trans4Beams[3, 0] = trans[2, 0];
                trans4Beams[3, 1] = trans[2, 1];
                trans4Beams[3, 2] = 0;
                trans4Beams[3, 3] = trans[2, 2];

                trans = trans4Beams;
            }
            if (OrientationDown)
            {
                if (Xyzz2Enuu)
                {
                    // The 4×4 variant negates columns 1, 2 and 3 in every row, matching the 3×3
                    // flip extended to the second z.
                    trans = ReverseYZAlongXFor4Beams(trans);
                }
                else
                {
                    trans = ReverseYZAlongX(trans);
                }
            }

            return trans;
        }

        private Matrix<double> ReverseYZAlongXFor4Beams(Matrix<double> trans)
        {
            trans = ReverseYZAlongX(trans);

            // ReverseYZAlongX touches only the top-left 3×3 block, so column 3 and row 3 are
            // negated here. trans[3, 2] is zero and stays zero.
            trans[0, 3] = -trans[0, 3];
            trans[1, 3] = -trans[1, 3];
            trans[2, 3] = -trans[2, 3];

            trans[3, 1] = -trans[3, 1];
            trans[3, 2] = -trans[3, 2];
            trans[3, 3] = -trans[3, 3];

            return trans;
        }

        public static double[] TransformToDataInNewCoordinate(double[] oldData, Matrix<double> trans)
        {
            // The input is reshaped into a two-dimensional matrix and multiplied. oldData is not
            // written to; the product's values are returned.
            var dataToTransform = oldData.One2TwoDim(oldData.Length);
            var beam = Matrix<double>.Build.DenseOfArray(dataToTransform);

            return (trans * beam).ToArray().Flatten<double>();
        }
    }
}
