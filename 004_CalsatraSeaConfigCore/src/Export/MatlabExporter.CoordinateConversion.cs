/*
 * Converts velocity data between beam, instrument (XYZ), earth (ENU) and SDU coordinate systems
 * for the MATLAB export. AddVelocityOnOtherCoordinates reads bottom-track samples and builds a
 * CoordinateTransformation from either the configured beam angles or a supplied beam-to-XYZ
 * matrix. For each sample it loads roll, pitch, heading and orientation, converts the velocity
 * vector into the systems other than its source, and writes the results through AddData.
 * RevertToBeamCoordinates instead rewrites profile velocities in place back to beam coordinates,
 * using the supplied matrix and the matching sensor data. Both read the shared fields config,
 * prefix and use3DArrays along with the variable-name arrays.
 */
using csmatio.io;
using csmatio.types;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Tools;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.SeaConfig.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Orientation = Calsatra.Core.Data.Models.Orientation;

namespace Calsatra.SeaConfig.Core.Export
{
    public partial class MatlabExporter : IDisposable, IExporter
    {
        // Change XYZ & ENU matrix 
        private void AddVelocityOnOtherCoordinates(IList<BottomTrackData> bottomTrackData, double[,] customBeam2XYZ = null)
        {
            // The first sample's beam count, cell count and coordinate system are taken as valid
            // for every sample, so the list is expected to be non-empty and uniform.
            int nBeams = bottomTrackData.FirstOrDefault().NBeams;
            int nBins = bottomTrackData.FirstOrDefault().NCells;
            CoordinateSystem coordinateSystemOfMatrix = bottomTrackData.FirstOrDefault().OriginalCoordinateSystem;
            // Shape of the 3D variables is samples × beams × bins, e.g. 100 samples, 4 beams and 1
            // cell give {100, 4, 1}.
            int[] sizes = { bottomTrackData.Count(), nBeams, nBins };

            List<float[]> beams = new List<float[]>();
            List<float[]> xyz = new List<float[]>();
            List<float[]> enu = new List<float[]>();
            List<float[]> sdu = new List<float[]>();

            // Workaround steup for VB and BT data names
            var velBeamzOrZ = (string[])velBeam.Clone();
            // A single-beam record is labelled as the fifth beam; the name array is cloned first
            // so the shared velBeam array stays untouched.
            if (nBeams == 1)
            {
                velBeamzOrZ[0] = "VelBeam5";
            }

            // Only a BBPConfiguration supplies beam geometry; with any other configuration the
            // method adds nothing.
            if (config is BBPConfiguration)
            {
                // Conversion setup
                var transformation = new CoordinateTransformation();
                bool isDirectXYZ = false;

                // Only exactly four beams switch on Xyzz2Enuu and the direct-XYZ flag; three or
                // five beams leave both false.
                if (nBeams == 4)
                {
                    transformation.Xyzz2Enuu = true;
                    isDirectXYZ = true;
                }

                // Without a custom matrix, one row of Theta and Phi is read per beam, so the
                // configuration must hold at least nBeams beam entries.
                if (customBeam2XYZ == null)
                {
                    var beamConfigs = (config as BBPConfiguration).Details.BeamConfigurations;
                    var beamAngles = new double[nBeams, 2];
                    for (int beamIndex = 0; beamIndex < nBeams; beamIndex++)
                    {
                        beamAngles[beamIndex, 0] = beamConfigs[beamIndex].Theta;
                        beamAngles[beamIndex, 1] = beamConfigs[beamIndex].Phi;
                    }

                    transformation.SetBeam2Xyz(beamAngles, isDirectXYZ);
                }
                else
                {
                    transformation.SetBeam2XyzFrom(customBeam2XYZ);
                }

                // Convert to XYZ & ENU & SDU
                try
                {
                    // Each case converts to every system except the source one. SDU throws
                    // NotSupportedException, which the catch below turns into the same prompt as
                    // any other conversion failure.
                    switch (coordinateSystemOfMatrix)
                    {
                        case CoordinateSystem.BEAM:
                            // Convert to XYZ & ENU & SDU
                            for (var transIndex = 0; transIndex < bottomTrackData.Count(); transIndex++)
                            {
                                // Workaround setup for current time profile
                                transformation.Roll = bottomTrackData[transIndex].Roll.Value;
                                // Roll, pitch and heading are nullable; a missing value throws
                                // here and also ends up in the catch below.
                                transformation.Pitch = bottomTrackData[transIndex].Pitch.Value;
                                transformation.Heading = bottomTrackData[transIndex].Heading.Value;
                                transformation.OrientationDown = bottomTrackData[transIndex].Status.Orientation == Orientation.Down;

                                // Each conversion gets its own copy of the profile, so no
                                // conversion sees changes another might make to its input array.
                                var currentProfile = bottomTrackData[transIndex].Velocity.Select(v => (double)v).ToArray();

                                xyz.Add(transformation.ToXyz(coordinateSystemOfMatrix, ((double[])currentProfile.Clone()), nBeams).Select(v => (float)v).ToArray());
                                enu.Add(transformation.ToEnu(coordinateSystemOfMatrix, ((double[])currentProfile.Clone()), nBeams).Select(v => (float)v).ToArray());
                                sdu.Add(transformation.ToSdu(coordinateSystemOfMatrix, ((double[])currentProfile.Clone()), nBeams).Select(v => (float)v).ToArray());
                            }

                            // In 3D mode each whole list becomes one variable shaped by sizes.
                            // Otherwise GetDataSet pulls one component per variable.
                            if (use3DArrays)
                            {
                                AddData(prefix + "Velocity_XYZ", xyz, sizes);
                                AddData(prefix + "Velocity_ENU", enu, sizes);
                                AddData(prefix + "Velocity_SDU", sdu, sizes);
                            }
                            else
                            {
                                // Names come from velXYZ/velENU when there are more than three
                                // beams and from the three-component arrays otherwise. Only
                                // components 0 and 1 of SDU are written; for example, four beams
                                // give four XYZ, four ENU and two SDU variables.
                                for (int idx = 0; idx < nBeams; idx++)
                                {
                                    AddData(prefix + (nBeams > 3 ? velXYZ[idx] : velXYZ3[idx]), GetDataSet(xyz, idx, nBeams));
                                    AddData(prefix + (nBeams > 3 ? velENU[idx] : velENU3[idx]), GetDataSet(enu, idx, nBeams));
                                    if (idx < 2)
                                    {
                                        AddData(prefix + velSDU[idx], GetDataSet(sdu, idx, nBeams));
                                    }
                                }
                            }
                            break;
                        // From instrument coordinates the outputs are beam, ENU and SDU; the
                        // per-sample setup matches the BEAM case.
                        case CoordinateSystem.XYZ:
                            // Convert to Beam & ENU & SDU
                            for (var transIndex = 0; transIndex < bottomTrackData.Count(); transIndex++)
                            {
                                // Workaround setup for current time profile
                                transformation.Roll = bottomTrackData[transIndex].Roll.Value;
                                transformation.Pitch = bottomTrackData[transIndex].Pitch.Value;
                                transformation.Heading = bottomTrackData[transIndex].Heading.Value;
                                transformation.OrientationDown = bottomTrackData[transIndex].Status.Orientation == Orientation.Down;

                                var currentProfile = bottomTrackData[transIndex].Velocity.Select(v => (double)v).ToArray();

                                beams.Add(transformation.ToBeam(coordinateSystemOfMatrix, ((double[])currentProfile.Clone()), nBeams).Select(v => (float)v).ToArray());
                                enu.Add(transformation.ToEnu(coordinateSystemOfMatrix, ((double[])currentProfile.Clone()), nBeams).Select(v => (float)v).ToArray());
                                sdu.Add(transformation.ToSdu(coordinateSystemOfMatrix, ((double[])currentProfile.Clone()), nBeams).Select(v => (float)v).ToArray());
                            }

                            if (use3DArrays)
                            {
                                AddData(prefix + "Velocity_Beam", beams, sizes);
                                AddData(prefix + "Velocity_ENU", enu, sizes);
                                AddData(prefix + "Velocity_SDU", sdu, sizes);
                            }
                            else
                            {
                                for (int idx = 0; idx < nBeams; idx++)
                                {
                                    // velBeamzOrZ is used here so that single-beam data is written
                                    // under the VelBeam5 name.
                                    AddData(prefix + velBeamzOrZ[idx], GetDataSet(beams, idx, nBeams));
                                    AddData(prefix + (nBeams > 3 ? velENU[idx] : velENU3[idx]), GetDataSet(enu, idx, nBeams));
                                    if (idx < 2)
                                    {
                                        AddData(prefix + velSDU[idx], GetDataSet(sdu, idx, nBeams));
                                    }
                                }
                            }
                            break;
                        // From earth coordinates the outputs are XYZ, beam and SDU, written with
                        // the same naming rules as the other cases.
                        case CoordinateSystem.ENU:
                            // Convert reduced XYZ & BEAM & SDU
                            for (var prfIndex = 0; prfIndex < bottomTrackData.Count(); prfIndex++)
                            {
                                // Workaround setup for current time profile
                                transformation.Roll = bottomTrackData[prfIndex].Roll.Value;
                                transformation.Pitch = bottomTrackData[prfIndex].Pitch.Value;
                                transformation.Heading = bottomTrackData[prfIndex].Heading.Value;
                                transformation.OrientationDown = bottomTrackData[prfIndex].Status.Orientation == Orientation.Down;

                                var currentProfile = bottomTrackData[prfIndex].Velocity.Select(v => (double)v).ToArray();

                                xyz.Add(transformation.ToXyz(coordinateSystemOfMatrix, ((double[])currentProfile.Clone()), nBeams).Select(v => (float)v).ToArray());
                                beams.Add(transformation.ToBeam(coordinateSystemOfMatrix, ((double[])currentProfile.Clone()), nBeams).Select(v => (float)v).ToArray());
                                sdu.Add(transformation.ToSdu(coordinateSystemOfMatrix, ((double[])currentProfile.Clone()), nBeams).Select(v => (float)v).ToArray());
                            }

                            if (use3DArrays)
                            {
                                AddData(prefix + "Velocity_XYZ", xyz, sizes);
                                AddData(prefix + "Velocity_Beam", beams, sizes);
                                AddData(prefix + "Velocity_SDU", sdu, sizes);
                            }
                            else
                            {
                                for (int idx = 0; idx < nBeams; idx++)
                                {
                                    AddData(prefix + (nBeams > 3 ? velXYZ[idx] : velXYZ3[idx]), GetDataSet(xyz, idx, nBeams));
                                    AddData(prefix + velBeamzOrZ[idx], GetDataSet(beams, idx, nBeams));
                                    if (idx < 2)
                                    {
                                        AddData(prefix + velSDU[idx], GetDataSet(sdu, idx, nBeams));
                                    }
                                }
                            }
                            break;
                        // Converting back from SDU is refused because the heading offset prevents
                        // recovering beam values.
                        case CoordinateSystem.SDU:
                            //Reconversion currenly does not supported!
                            //can not reconvert direct ENU to BEAM due to the heading offset
                            throw new NotSupportedException();
                    }
                }
                catch (Exception ex)
                {
                    // If any exception is occured during transformation, that means Beam2Xyz matrix is invalid. Mostly X3 not invalid!
                    if (MessageBox.Show(
                        $"Data conversion failed.{Environment.NewLine}{Environment.NewLine}" + ex.Message + $"{Environment.NewLine}{Environment.NewLine}Do you want to continue?",
                        "Data conversion",
                        MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.No)
                    {
                        // Answering No rethrows and stops the export. Answering Yes continues, but
                        // nothing more is written by this method, including the outputs of the
                        // case that failed.
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites profile velocities in place. profileDatas and sensorDatas are indexed in
        /// parallel, so sensorDatas needs an entry for every profile. Exceptions are not caught
        /// here.
        /// </summary>
        private void RevertToBeamCoordinates(IList<ProfileData> profileDatas, IList<SensorData> sensorDatas, double[,] customBeam2XYZ = null)
        {
            // No reconversion is required
            if (customBeam2XYZ == null)
            {
                // Without a custom matrix the data keeps its recorded coordinate system.
                return;
            }

            // Firmware above 2163 skips the reconversion. If config is not a BBPConfiguration, the
            // null comparison is false and execution continues to the checks below.
            if ((config as BBPConfiguration)?.Details.Hardware.FWVersion > 2163)
            {
                return;
            }

            // The first profile's beam count and coordinate system decide for all profiles; fewer
            // than four beams or data already in beam coordinates return unchanged.
            int nBeams = profileDatas.FirstOrDefault().NBeams;
            CoordinateSystem coordinateSystemOfMatrix = profileDatas.FirstOrDefault().OriginalCoordinateSystem;

            // Already in Beam coordinates, sideways does not supported
            if (coordinateSystemOfMatrix == CoordinateSystem.BEAM || nBeams < 4)
            {
                return;
            }

            if (config is BBPConfiguration)
            {
                // Conversion setup
                CoordinateTransformation transformation = new CoordinateTransformation();
                // Four beams set Xyzz2Enuu; larger beam counts leave it false.
                if (nBeams == 4)
                {
                    transformation.Xyzz2Enuu = true;
                }

                // The matrix always comes from the caller here, since a null matrix has already
                // returned.
                transformation.SetBeam2XyzFrom(customBeam2XYZ);

                // Reconvert to Beam, in same coordinate system
                switch (coordinateSystemOfMatrix)
                {
                    // Each ENU profile is turned into beam velocities using that profile's own
                    // attitude and orientation from the matching sensor record.
                    case CoordinateSystem.ENU:
                        for (var prfIndex = 0; prfIndex < profileDatas.Count(); prfIndex++)
                        {
                            // Workaround setup for current time profile
                            transformation.Roll = sensorDatas[prfIndex].Roll.Value;
                            transformation.Pitch = sensorDatas[prfIndex].Pitch.Value;
                            transformation.Heading = sensorDatas[prfIndex].Heading.Value;
                            transformation.OrientationDown = sensorDatas[prfIndex].Status.Orientation == Orientation.Down;

                            var currentProfile = profileDatas[prfIndex].Velocity.Select(v => (double)v).ToArray();
                            var converted = transformation.ToBeam(coordinateSystemOfMatrix, ((double[])currentProfile.Clone()), nBeams).Select(v => (float)v).ToArray();

                            // The profile's velocity array is replaced and the profile is
                            // relabelled BEAM, so later export steps treat it as beam data.
                            profileDatas[prfIndex].Velocity = Array.ConvertAll(converted, x => (float)x);
                            profileDatas[prfIndex].OriginalCoordinateSystem = CoordinateSystem.BEAM;
                        }
                        break;
                    case CoordinateSystem.BEAM:
                        return;
                    // Instrument coordinates follow the same per-profile conversion and
                    // relabelling as ENU.
                    case CoordinateSystem.XYZ:
                        for (var prfIndex = 0; prfIndex < profileDatas.Count(); prfIndex++)
                        {
                            // Workaround setup for current time profile
                            transformation.Roll = sensorDatas[prfIndex].Roll.Value;
                            transformation.Pitch = sensorDatas[prfIndex].Pitch.Value;
                            transformation.Heading = sensorDatas[prfIndex].Heading.Value;
                            transformation.OrientationDown = sensorDatas[prfIndex].Status.Orientation == Orientation.Down;

                            var currentProfile = profileDatas[prfIndex].Velocity.Select(v => (double)v).ToArray();
                            var converted = transformation.ToBeam(coordinateSystemOfMatrix, ((double[])currentProfile.Clone()), nBeams).Select(v => (float)v).ToArray();

                            profileDatas[prfIndex].Velocity = Array.ConvertAll(converted, x => (float)x);
                            profileDatas[prfIndex].OriginalCoordinateSystem = CoordinateSystem.BEAM;
                        }
                        break;
                    // SDU data is left unchanged and unlabelled here, unlike the bottom-track
                    // path, which throws for SDU.
                    case CoordinateSystem.SDU:
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
