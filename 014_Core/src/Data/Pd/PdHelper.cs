using MathNet.Numerics.LinearAlgebra;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Pd.Models;
using Calsatra.Core.Data.Tools;
using System;
using SensorData = Calsatra.Core.Data.Pd.Models.SensorData;

namespace Calsatra.Core.Data.Pd
{
    using Math = System.Math;
    using ProfileData = Calsatra.Core.Data.Pd.Models.ProfileData;

    public static class PdHelper
    {
        /// <summary>
        /// Rotates current direction by converting to ENU, then to magnitude/direction form. It
        /// adds the offset to each cell's direction, which is the second block of NCells values,
        /// and then converts back. The profile therefore ends up marked ENU whatever system it
        /// started in.
        /// </summary>
        public static ProfileData CompassOffsetAdj(this ProfileData data, double offsetInDeg, Matrix<double> beamToXYZMatrix = null)
        {
            var ct = new CoordinateTransformation();
            if (data.NBeams == 4)
                ct.Xyzz2Enuu = true; // Allow all four beams and fifth element velocity
            ct.Beam2Xyz = beamToXYZMatrix;

            // ToEnu marks the profile ENU, and Enu2Sdu only converts cells when it sees that mark,
            // so these two calls must stay in this order.
            ToEnu(ct, data);
            Enu2Sdu(ct, data);

            for (int i = 0; i < data.NCells; i++)
            {
                // Selects cell i of the second component, which holds the direction after Enu2Sdu.
                // For example, with NCells = 20, cell 3 is at index 23.
                var index = i + data.NCells;
                data.Velocity[index] += offsetInDeg;
                data.Velocity[index] = DataHelper.AdjCompass(data.Velocity[index]);
            }

            // Sdu2Enu reads magnitude from the first block and direction from the second, the same
            // slots the loop above just adjusted.
            Sdu2Enu(ct, data);
            return data;
        }

        public static ProfileData ToBeam(this CoordinateTransformation ct, ProfileData data)
        {
            // Converts in place from the recorded system, then records BEAM so that the stored
            // mark describes the numbers now in Velocity.
            ct.ToBeam(data.OriginalCoordinateSystem, data.Velocity, data.NBeams);
            data.OriginalCoordinateSystem = CoordinateSystem.BEAM;
            return data;
        }

        public static ProfileData ToXyz(this CoordinateTransformation ct, ProfileData data)
        {
            ct.ToXyz(data.OriginalCoordinateSystem, data.Velocity, data.NBeams);
            data.OriginalCoordinateSystem = CoordinateSystem.XYZ;
            return data;
        }

        public static ProfileData ToEnu(this CoordinateTransformation ct, ProfileData data)
        {
            ct.ToEnu(data.OriginalCoordinateSystem, data.Velocity, data.NBeams);
            data.OriginalCoordinateSystem = CoordinateSystem.ENU;
            return data;
        }

        public static ProfileData ToSdu(this CoordinateTransformation ct, ProfileData data)
        {
            ct.ToSdu(data.OriginalCoordinateSystem, data.Velocity, data.NBeams);
            data.OriginalCoordinateSystem = CoordinateSystem.SDU;
            return data;
        }

        public static ProfileData Transform(this CoordinateTransformation ct, CoordinateSystem cs, ProfileData data)
        {
            ct.Transform(data.OriginalCoordinateSystem, cs, data.Velocity, data.NBeams);
            data.OriginalCoordinateSystem = cs;
            return data;
        }

        /// <summary>
        /// Applies a caller-supplied matrix. Unlike the other wrappers, it leaves
        /// OriginalCoordinateSystem unchanged, because no target system is given.
        /// </summary>
        public static ProfileData Transform(this CoordinateTransformation ct, Matrix<double> mat, ProfileData data)
        {
            ct.Transform(mat, data.Velocity, data.NBeams);

            return data;
        }

        // The same transforms called on the profile (ProfileTransform's form).
        public static ProfileData ToBeam(this ProfileData data, CoordinateTransformation ct) { return ToBeam(ct, data); }

        public static ProfileData ToEnu(this ProfileData data, CoordinateTransformation ct) { return ToEnu(ct, data); }

        public static ProfileData ToSdu(this ProfileData data, CoordinateTransformation ct) { return ToSdu(ct, data); }

        public static ProfileData Transform(this ProfileData data, CoordinateTransformation ct, CoordinateSystem cs) { return Transform(ct, cs, data); }

        /// <summary>
        /// Cells are converted only when the profile is marked ENU. The mark is set to SDU in
        /// either case.
        /// </summary>
        public static ProfileData Enu2Sdu(this CoordinateTransformation ct, ProfileData data)
        {
            if (data.OriginalCoordinateSystem == CoordinateSystem.ENU)
                for (int i = 0; i < data.NCells; i++)
                    CoordinateTransformation.Enu2Sdu(data.Velocity, data.NBeams, data.NCells, i);

            data.OriginalCoordinateSystem = CoordinateSystem.SDU;
            return data;
        }

        /// <summary>
        /// For each cell, takes magnitude s from the first block and compass direction d from the
        /// second. It converts d with DataHelper.CompassToRad and writes east = cos·s and north =
        /// sin·s back into those two slots. Components after the second are not touched.
        /// </summary>
        public static ProfileData Sdu2Enu(this CoordinateTransformation ct, ProfileData data)
        {
            for (int i = 0; i < data.NCells; i++)
            {
                var s = data.Velocity[i + 0 * data.NCells];
                var d = data.Velocity[i + 1 * data.NCells];
                double u = 0; // East
                double v = 0; // North
                // When s is 0 and d is NaN, both outputs stay 0. Every other combination goes
                // through the trigonometric conversion.
                if (s != 0 || !Double.IsNaN(d))
                {
                    var vr = DataHelper.CompassToRad(d);
                    u = Math.Cos(vr) * s;
                    v = Math.Sin(vr) * s;
                }
                data.Velocity[i + 0 * data.NCells] = u;
                data.Velocity[i + 1 * data.NCells] = v;
            }

            data.OriginalCoordinateSystem = CoordinateSystem.ENU;
            return data;
        }

        public static SensorData CompassOffsetAdj(this SensorData data, double offsetInDeg)
        {
            // The offset is added first; AdjCompass is then applied to the summed heading.
            data.Heading += offsetInDeg;
            data.Heading = DataHelper.AdjCompass(data.Heading);
            return data;
        }

        public static WaveData CompassOffsetAdj(this WaveData data, double offsetInDeg)
        {
            // All three direction fields receive the same offset before each is passed through
            // AdjCompass.
            data.DirMean += offsetInDeg;
            data.DirTp += offsetInDeg;
            data.CurDirMean += offsetInDeg;
            data.DirMean = DataHelper.AdjCompass(data.DirMean);
            data.DirTp = DataHelper.AdjCompass(data.DirTp);
            data.CurDirMean = DataHelper.AdjCompass(data.CurDirMean);
            return data;
        }

        public static WaveBandData CompassOffsetAdj(this WaveBandData data, double offset)
        {
            data.DirMean += offset;
            data.DirTp += offset;
            data.DirMean = DataHelper.AdjCompass(data.DirMean);
            data.DirTp = DataHelper.AdjCompass(data.DirTp);
            return data;
        }

        public static SensorData PressureOffsetAdj(this SensorData data, double offsetInDbar)
        {
            // The offset is divided by 10 before it is added. For example, offsetInDbar = 5 raises
            // Pressure by 0.5.
            data.Pressure += offsetInDbar / 10d;
            return data;
        }
    }
}
