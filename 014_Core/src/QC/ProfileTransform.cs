/*
 * Applies corrections and depth remappings to the velocity, amplitude and correlation arrays of
 * ProfileData. Each public method works on a clone of its input. It converts the copy to a working
 * coordinate system (beam, SDU or ENU) with the given CoordinateTransformation, edits the per-beam
 * arrays and transforms the result back to the original system. The arrays are laid out beam by
 * beam, so cell c of beam b sits at b * NCells + c. The surface and orientation methods only
 * compute signed distances and hand them to MapToLevels, which interpolates between neighbouring
 * cells and reports per-level QC flags.
 */
using MathNet.Numerics.LinearAlgebra;
using Calsatra.Core.Data.Pd.Models;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Tools;
using Calsatra.Core.Data.Pd;
using System;
using ProfileData = Calsatra.Core.Data.Pd.Models.ProfileData;

namespace Calsatra.Core.QC
{
    /// <summary>
    /// Holds no state, so one instance can serve any number of calls.
    /// </summary>
    public class ProfileTransform
    {
        /// <summary>
        /// Rebuilds beam invalidBeam (0, 1 or 2) from the other two beams of three-beam data, then
        /// returns the result in the original system. Both checks below throw ArgumentException
        /// before any copy is made.
        /// </summary>
        public ProfileData TwoBeamSolution(ProfileData data, CoordinateTransformation transform, int invalidBeam)
        {
            if (data.NBeams != 3)
                throw new ArgumentException("Two beam solution can only be run with data with 3 beams data.");
            if (data.OriginalCoordinateSystem == CoordinateSystem.BEAM)
                throw new ArgumentException("Two beam solution can not be run with data in beam coordinates.");

            // Only row 2 of this matrix is used. The rebuilt velocity makes jMat[2,b1]*v1 +
            // jMat[2,b2]*v2 + jMat[2,invalid]*vInvalid equal zero in every cell.
            Matrix<double> jMat = transform.CoordinateMatrix(CoordinateSystem.BEAM,
                data.OriginalCoordinateSystem);

            ProfileData newData = data.Clone().ToBeam(transform);

            #region Only use two beam data

            int b1 = 0;
            int b2 = 0;
            // Picks the two remaining beams. Values other than 0, 1 or 2 match no case and leave
            // both at 0.
            switch (invalidBeam)
            {
                case 0:
                    b1 = 1;
                    b2 = 2;
                    break;
                case 1:
                    b1 = 0;
                    b2 = 2;
                    break;
                case 2:
                    b1 = 0;
                    b2 = 1;
                    break;
            }
            // Example: weights 0.5, 0.5 and 1 with invalidBeam 2, v0 = 1 and v1 = 3 give v2 =
            // -(0.5 + 1.5) / 1 = -2. A zero weight for the invalid beam gives an infinite or NaN
            // velocity.
            for (int c = 0; c < newData.NCells; c++)
            {
                newData.Velocity[invalidBeam * newData.NCells + c] = -(
                    jMat[2, b1] * newData.Velocity[b1 * newData.NCells + c] +
                    jMat[2, b2] * newData.Velocity[b2 * newData.NCells + c]) / jMat[2, invalidBeam];
            }
            #endregion

            #region Transform back to original data form
            // Read from the untouched input, because the clone's field is set to BEAM next, just
            // before Transform converts the clone back to this system.
            CoordinateSystem originalCoordinateSystem = data.OriginalCoordinateSystem;

            newData.OriginalCoordinateSystem = CoordinateSystem.BEAM;
            newData.Transform(transform, originalCoordinateSystem);
            #endregion

            return newData;
        }

        /// <summary>
        /// Converts a clone to SDU, adds offset to every cell of the component block at index 1
        /// (positions NCells to 2 * NCells - 1), then converts back. It has the same three-beam and
        /// non-beam preconditions as TwoBeamSolution.
        /// </summary>
        public ProfileData CompeassOffset(ProfileData data, CoordinateTransformation transform,
            double offset)
        {
            if (data.NBeams != 3)
                throw new ArgumentException("Two beam solution can only be run with data with 3 beams data.");
            if (data.OriginalCoordinateSystem == CoordinateSystem.BEAM)
                throw new ArgumentException("Two beam solution can not be run with data in beam coordinates.");

            CoordinateSystem originalCoordinateSystem = data.OriginalCoordinateSystem;

            ProfileData newData = data.Clone();
            newData.ToSdu(transform);

            #region Add the compass offset to veritical velocity
            // Example: an offset of 0.1 turns a value of 0.25 in that block into 0.35.
            for (int c = 0; c < data.NCells; c++)
            {
                newData.Velocity[c + data.NCells] += offset;
            }
            #endregion

            #region Transform back to original data form
            newData.Transform(transform, originalCoordinateSystem);
            #endregion

            return newData;
        }

        /// <summary>
        /// For each cell and beam, rescales the cell position by the ratio of column-2 entries
        /// between a zero-pitch, zero-roll matrix and the real one. It then linearly interpolates
        /// beam velocity and amplitude from the two cells that bracket the new position.
        /// Correlation is not remapped. Beams whose bracketing cells fall outside the profile keep
        /// their beam-converted values and set CellOutOfRange in cellQC[i].
        /// </summary>
        public ProfileData MapToVertical(ProfileData data, CoordinateTransformation transform,
            double cellSize, double blanking, uint[] cellQC)
        {
            if (data.OriginalCoordinateSystem != CoordinateSystem.ENU &&
                data.OriginalCoordinateSystem != CoordinateSystem.SDU)
                throw new ArgumentException("Map to vertical solution can only be run on enu or sdu coordinate data.");

            CoordinateSystem originalCoordinateSystem = data.OriginalCoordinateSystem;

            ProfileData newData = data.Clone();
            newData.ToBeam(transform);

            // Results go into a second clone, so every interpolation reads the unmodified beam
            // values in newData.
            ProfileData refData = newData.Clone();

            // Keeps the beam geometry, heading and orientation but forces pitch and roll to 0.
            // Four-beam data also sets Xyzz2Enuu.
            CoordinateTransformation nonRollTransform = new CoordinateTransformation
            {
                Beam2Xyz = transform.Beam2Xyz,
                Pitch = 0,
                Roll = 0,
                Heading = transform.Heading,
                OrientationDown = transform.OrientationDown
            };
            if (data.NBeams == 4)
            {
                nonRollTransform.Xyzz2Enuu = true;
            }

            Matrix<double> jMat = nonRollTransform.CoordinateMatrix(CoordinateSystem.ENU,
                CoordinateSystem.BEAM);
            Matrix<double> jMatRoll = transform.CoordinateMatrix(CoordinateSystem.ENU,
                CoordinateSystem.BEAM);

            // The loop starts at 1, so cell 0 is never remapped.
            for (int i = 1; i < newData.NCells; i++)
            {
                double vert_z1 = DataHelper.Position(blanking, cellSize,
                    newData.FromBin(i));
                // Example: vert_z1 = 3, jMat[j, 2] = 0.94 and jMatRoll[j, 2] = 0.85 give vert_z2 ≈
                // 3.32.
                for (int j = 0; j < newData.NBeams; j++)
                {
                    // Calculate vertical position for the beams
                    double vert_z2 = vert_z1 * jMat[j, 2] / jMatRoll[j, 2];
                    // Calculate the reference cells.
                    int refBin1 = DataHelper.CellByPositionFloor(blanking, cellSize, vert_z2);
                    int refBin2 = refBin1 + 1;
                    int refQcBin1 = newData.ToBin(refBin1);
                    int refQcBin2 = newData.ToBin(refBin2);

                    // Both bracketing bins must lie inside the profile before any array is read;
                    // otherwise only the QC flag is set.
                    if (refQcBin1 >= 0 && refQcBin2 < newData.NCells)
                    {
                        // Calculate the position of the cells.
                        double z11 = DataHelper.Position(blanking, cellSize,
                            refBin1);
                        double z12 = DataHelper.Position(blanking, cellSize,
                            refBin2);

                        // compute coefficients
                        double a = (z12 - vert_z2) / (z12 - z11);
                        // Example: z11 = 3, z12 = 3.5 and vert_z2 = 3.32 give a = 0.36 and b =
                        // 0.64, so the nearer cell gets the larger weight.
                        double b = 1 - a;

                        // Check if the cell is located on the transducer
                        if (b == 0 && a == 0)
                        {
                            b = 1;
                            refBin1 = refBin2;
                            refQcBin1 = refQcBin2;
                        }

                        // do mapping
                        refData.Velocity[j * newData.NCells + i] =
                            a * newData.Velocity[j * newData.NCells + refQcBin1] +
                            b * newData.Velocity[j * newData.NCells + refQcBin2];
                        // The byte cast truncates the weighted amplitude; for example, 100.7
                        // becomes 100.
                        refData.Amplitude[j * newData.NCells + i] =
                            (byte)(a * newData.Amplitude[j * newData.NCells + refQcBin1] +
                            b * newData.Amplitude[j * newData.NCells + refQcBin2]);
                    }
                    else
                    {
                        // Flags are combined with OR, so a cell that is out of range for several
                        // beams carries the flag once.
                        cellQC[i] |= (uint)CurrentQCFlags.CellOutOfRange;
                    }
                }
            }

            #region Transform beam data back to original data form
            // Converts back with the real transform, not the zero-roll one.
            refData.Transform(transform, originalCoordinateSystem);
            #endregion

            return refData;
        }

        /// <summary>
        /// Builds one level per cell at FromBin(i) * cellSize + surfaceBlanking, then maps to those
        /// levels. Example: FromBin 3, cellSize 0.5 and surfaceBlanking 0.2 give 1.7.
        /// </summary>
        public ProfileData MapToSurface(ProfileData data, CoordinateTransformation transform,
            double instrumentPos, double cellSize, double blanking,
            uint[] cellQC, out uint[] levelQC, double surfaceBlanking = 0)
        {
            double[] levels = new double[data.NCells];
            for (int i = 0; i < data.NCells; i++)
            {
                levels[i] = data.FromBin(i) * cellSize + surfaceBlanking;
            }
            return MapToSurface(data, transform, instrumentPos, cellSize, blanking,
                cellQC, out levelQC, levels);
        }

        /// <summary>
        /// Turns levels into distances from instrumentPos, with the sign set by the OrientationDown
        /// flag; a null Status counts as not downward. Example: instrumentPos 10 and level 1.7 give
        /// 8.3 when not downward and -8.3 when downward.
        /// </summary>
        public ProfileData MapToSurface(ProfileData data, CoordinateTransformation transform,
            double instrumentPos, double cellSize, double blanking,
            uint[] cellQC, out uint[] levelQC, double[] levels)
        {
            double[] levelDistances = new double[levels.Length];
            if (data.Sensors.Status?.HasFlag(PdStatusBits.OrientationDown) == true)
            {
                for (int c = 0; c < levels.Length; c++)
                {
                    levelDistances[c] = levels[c] - instrumentPos;
                }
            }
            else
            {
                for (int c = 0; c < levels.Length; c++)
                {
                    levelDistances[c] = instrumentPos - levels[c];
                }
            }
            return MapToLevels(data, transform, cellSize, blanking, cellQC,
                out levelQC, levelDistances);
        }

        /// <summary>
        /// Passes levelDistance through unchanged when isUpOrientation agrees with the data's
        /// OrientationDown flag. Otherwise it negates every distance, so 2 becomes -2. A null
        /// Status counts as not downward.
        /// </summary>
        public ProfileData MapToOrientationalLevels(ProfileData data, CoordinateTransformation transform,
            bool isUpOrientation, double cellSize, double blanking,
            uint[] cellQC, out uint[] levelQC, double[] levelDistance)
        {
            if (data.Sensors.Status?.HasFlag(PdStatusBits.OrientationDown) == true)
            {
                if(!isUpOrientation)
                {
                    return MapToLevels(data, transform, cellSize, blanking, cellQC,
                    out levelQC, levelDistance);
                }
            }
            else
            {
                if (isUpOrientation)
                {
                    return MapToLevels(data, transform, cellSize, blanking, cellQC,
                    out levelQC, levelDistance);
                }
            }

            double[] tempLevels = new double[levelDistance.Length];
            for (int i = 0; i < tempLevels.Length; i++)
            {
                tempLevels[i] = -levelDistance[i];
            }
            return MapToLevels(data, transform, cellSize, blanking, cellQC,
            out levelQC, tempLevels);
        }

        /// <summary>
        /// Resamples an ENU clone onto levelDistance.Length levels, then converts back. Each level
        /// either copies one cell, blends two neighbouring cells or is marked invalid. levelQC
        /// receives the flags of the cells used, or CellOutOfRange. cellQC is indexed by bin.
        /// </summary>
        public ProfileData MapToLevels(ProfileData data, CoordinateTransformation transform,
            double cellSize, double blanking, uint[] cellQC, out uint[] levelQC, double[] levelDistance)
        {
            levelQC = new uint[levelDistance.Length];
            // Captured before ToEnu runs, so the result can be returned in the caller's system.
            CoordinateSystem originalCoordinateSystem = data.OriginalCoordinateSystem;

            // This local copy replaces the parameter, so the caller's profile is never converted
            // to ENU.
            data = data.Clone();
            data.ToEnu(transform);

            // newData keeps the clone's other fields but gets fresh zeroed arrays sized NBeams *
            // level count. Correlation is allocated even when the source has none.
            ProfileData newData = data.Clone();
            newData.NCells = levelDistance.Length;
            newData.Amplitude = new byte[newData.NBeams * newData.NCells];
            newData.Correlation = new byte[newData.NBeams * newData.NCells];
            newData.Velocity = new double[newData.NBeams * newData.NCells];

            // With a single cell there is nothing to interpolate: level 0 copies cell 0 and every
            // other level is invalid, whatever its distance.
            if (data.NCells == 1)
            {
                CopyBinDataToLevelData(data, newData, 0, 0, levelQC, cellQC);
                for (int lvl = 1; lvl < levelDistance.Length; lvl++)
                    SetLevelInvalid(newData, lvl, levelQC);
            }
            else
            {
                for (int lvl = 0; lvl < levelDistance.Length; lvl++)
                {
                    double tmpLevelDistance = levelDistance[lvl];
                    int selBin = 0;
                    // Check where the cells are
                    CellArea cellsPosition = CellArea.Invalid;
                    // ZeroCell data uses a separate area classification.
                    if (data.ZeroCell)
                    {
                        cellsPosition = DataHelper.GetCellAreaFroZCellData(blanking,
                            data.NCells, cellSize, tmpLevelDistance);
                    }
                    else
                    {
                        cellsPosition = DataHelper.GetCellArea(blanking,
                            data.NCells, cellSize, tmpLevelDistance);
                    }
                    switch (cellsPosition)
                    {
                        case CellArea.FirstCellLowPartOrZCellStart:
                            selBin = 0;
                            CopyBinDataToLevelData(data, newData, lvl, selBin, levelQC, cellQC);
                            break;
                        case CellArea.LastCellUpperPart:
                            selBin = data.ToBin(data.NCells);
                            CopyBinDataToLevelData(data, newData, lvl, selBin, levelQC, cellQC);
                            break;
                        case CellArea.CompoundArea:
                            // Calculate the cells.
                            int cellStart = DataHelper.CellByPositionFloor(blanking, cellSize,
                tmpLevelDistance);
                            int cellEnd = cellStart + 1;
                            int binStart = data.ToBin(cellStart);
                            int binEnd = data.ToBin(cellEnd);
                            double z1 = DataHelper.Position(blanking, cellSize, cellStart);
                            double z2 = DataHelper.Position(blanking, cellSize, cellEnd);
                            double a = (z2 - tmpLevelDistance) / (z2 - z1);
                            double b = 1 - a;

                            // If either neighbour carries any QC flag, the level copies the nearer
                            // cell instead of blending; a > 0.5 means the start cell is nearer.
                            // Example: z1 = 2, z2 = 2.5 and distance 2.1 give a = 0.8, so binStart
                            // is used.
                            if (cellQC[binStart] != 0 || cellQC[binEnd] != 0)
                            {
                                // Heavily affected by noise, choose the cell closest.
                                if (a > 0.5)
                                    selBin = binStart;
                                else
                                    selBin = binEnd;
                                CopyBinDataToLevelData(data, newData, lvl, selBin, levelQC, cellQC);
                                continue;
                            }

                            levelQC[lvl] |= cellQC[binStart] | cellQC[binEnd];

                            // lets interpolate
                            for (int b2 = 0; b2 < data.NBeams; b2++)
                            {
                                // ind1 and ind2 address the two source bins inside beam b2's block
                                // of data, which still has the original cell count.
                                int ind1 = binStart + b2 * data.NCells;
                                int ind2 = binEnd + b2 * data.NCells;

                                newData.Velocity[b2 * newData.NCells + lvl] =
                                    a * data.Velocity[ind1] + b * data.Velocity[ind2];
                                newData.Amplitude[b2 * newData.NCells + lvl] =
                                    (byte)(a * data.Amplitude[ind1] +
                                           b * data.Amplitude[ind2]);
                                // Correlation is blended only when the source has it; otherwise it
                                // stays 0 from allocation.
                                if (data.Correlation != null)
                                {
                                    newData.Correlation[b2 * newData.NCells + lvl] =
                                        (byte)(a * data.Correlation[ind1] +
                                               b * data.Correlation[ind2]);
                                }
                            }
                            break;
                        // Invalid levels get NaN velocity, zero amplitude and correlation, and the
                        // CellOutOfRange flag.
                        case CellArea.Invalid:
                            SetLevelInvalid(newData, lvl, levelQC);
                            break;
                    }
                }
            }

            // Runs over all levels, so any velocity below -32, whether copied or interpolated,
            // becomes NaN before the final transform.
            ToNan(newData);

            newData.Transform(transform, originalCoordinateSystem);

            return newData;
        }

        /// <summary>
        /// Copies the velocity and amplitude of bin selBin for every beam into level lvl, then ORs
        /// that bin's QC flags into levelQC[lvl]. Correlation is not copied and stays as allocated.
        /// </summary>
        private void CopyBinDataToLevelData(ProfileData data, ProfileData newProfile,
            int lvl, int selBin, uint[] levelQC, uint[] cellQC)
        {
            for (int b2 = 0; b2 < data.NBeams; b2++)
            {
                newProfile.Velocity[b2 * newProfile.NCells + lvl] = data.Velocity[selBin + b2 * data.NCells];
                newProfile.Amplitude[b2 * newProfile.NCells + lvl] = data.Amplitude[selBin + b2 * data.NCells];
            }

            levelQC[lvl] |= cellQC[selBin];
        }

        /// <summary>
        /// Writes Correlation, relying on MapToLevels always allocating it.
        /// </summary>
        private void SetLevelInvalid(ProfileData newProfile, int lvl, uint[] levelQC)
        {
            levelQC[lvl] |= (uint)CurrentQCFlags.CellOutOfRange;
            for (int b2 = 0; b2 < newProfile.NBeams; b2++)
            {
                newProfile.Velocity[b2 * newProfile.NCells + lvl] = double.NaN;
                newProfile.Amplitude[b2 * newProfile.NCells + lvl] = 0;
                newProfile.Correlation[b2 * newProfile.NCells + lvl] = 0;
            }
        }

        /// <summary>
        /// Checks only Velocity; amplitude and correlation are left as they are.
        /// </summary>
        private void ToNan(ProfileData data)
        {
            for (int i = 0; i < data.NCells; i++)
            {
                for (int j = 0; j < data.NBeams; j++)
                {
                    int ind = j * data.NCells + i;
                    if (data.Velocity[ind] < -32)
                    {
                        data.Velocity[ind] = double.NaN;
                    }
                }
            }
        }
    }
}
