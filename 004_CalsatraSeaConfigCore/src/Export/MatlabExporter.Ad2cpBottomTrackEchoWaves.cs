/*
 * Exports AD2CP bottom-track, raw echo-sounder and processed-wave records as MATLAB variables. It
 * first groups records by the active configuration in each record's status (plan 0 or 1), then by
 * data-block subtype. For each group it sets the shared prefix field, which every later write puts
 * in front of its variable names, so prefix must be assigned before AddBottomTrackData,
 * AddRawEchoSounderData, AddProcessedWaveData or AddData run. The three-argument
 * AddVelocityOnOtherCoordinates converts profile velocities into other coordinate systems, using
 * either a configured beam-to-XYZ matrix or one built from beam angles. GetDataSet splits
 * flattened velocity rows into one series per component when 3D arrays are not used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsatra.Core.Data;
using Calsatra.Core.Data.AD2CP;
using Calsatra.Core.Data.AD2CP.Serializer;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Tools;
using System.Windows;

namespace Calsatra.SeaConfig.Core.Export
{
    public partial class MatlabExporter : IDisposable, IExporter
    {
        //////////AD2CP Data streaming
        private void AddAD2CPBottomTrackData(IEnumerable<BottomTrackData> dl, int planIndex = 0)
        {
            // Groups records by Status.ActiveConfiguration. Keys are kept as found, and any key
            // above 1 makes the loop below throw NotSupportedException, though groups enumerated
            // before it may already have been written.
            var plans = new Dictionary<int, List<BottomTrackData>>();
            foreach (var item in dl)
            {
                var ind = item.Status.ActiveConfiguration;
                if (!plans.ContainsKey(ind))
                {
                    plans.Add(ind, new List<BottomTrackData>());
                }
                plans[ind].Add(item);
            }

            // Each plan is handled on its own, and each of its subtype groups is written in turn
            // under its own prefix.
            foreach (var plan in plans)
            {
                // Within a plan, records are split by block subtype so that each subtype gets its
                // own variable names.
                Dictionary<int, List<BottomTrackData>> subTypes = new Dictionary<int, List<BottomTrackData>>();
                foreach (var item in plan.Value)
                {
                    var type = item.RawData.Type.SubType;
                    if (!subTypes.ContainsKey(type))
                    {
                        subTypes.Add(type, new List<BottomTrackData>());
                    }
                    subTypes[type].Add(item);
                }

                foreach (var subType in subTypes)
                {
                    // prefix is the shared field that AddBottomTrackData and the velocity
                    // conversion read, so it is rebuilt for every subtype group: plan 0 gets no
                    // plan prefix and plan 1 gets Alt_.
                    prefix = "";
                    if (plan.Key == 1)
                    {
                        prefix = "Alt_";
                    }
                    else if (plan.Key > 1)
                    {
                        throw new NotSupportedException("Supports only data from one or two plans");
                    }

                    if (subType.Key == DataBlockTypes.Ad2cpBottomTrackV1.SubType)
                    {
                        var bbpConfig =config as Driver.AD2CP.DataModel.BBPConfiguration;

                        // The ice-track choice uses the planIndex argument, not plan.Key, to pick
                        // the profile configuration. A missing BBP configuration or ProfileConfig
                        // falls through to BottomTrack_.
                        if (bbpConfig?.Deployment.ProfileConfig?[planIndex] != null && bbpConfig.Deployment.ProfileConfig[planIndex].IceTrack)
                        {
                            prefix += "AverageIce_";
                        }
                        else
                        {
                            prefix += "BottomTrack_";
                        }
                    }
                    else if ((subType.Key & 0xFF) == DataBlockTypes.Ad2cpDvlBottomTrackV1.SubType)
                    {
                        // Only the low 8 bits of the subtype key are compared, so keys that differ
                        // only in higher bits also take the DVL bottom-track name. Every other
                        // subtype is named as water track.
                        prefix += "BottomTrack_";
                    }
                    else
                    {
                        prefix += "WaterTrack_";
                    }

                    // Stays null when neither matrix list supplies an entry for this plan.
                    double[,] customBeam2XYZ = null;
                    try
                    {
                        var bbpConfig =config as Driver.AD2CP.DataModel.BBPConfiguration;

                        // Bottom-track matrices come first. The averaging matrices are tried only
                        // when the bottom-track list is null or too short for plan.Key. An
                        // in-range but null bottom-track entry leaves the matrix null without
                        // falling back.
                        if (bbpConfig.BottomTrackTransMatrices != null &&
                            plan.Key< bbpConfig.BottomTrackTransMatrices.Count())
                        {
                            if (bbpConfig.BottomTrackTransMatrices[plan.Key] != null)
                            {
                                customBeam2XYZ = bbpConfig.BottomTrackTransMatrices[plan.Key].Matrix;
                            }
                        }
                        else if (bbpConfig.AvgTransMatrices != null &&
                            plan.Key<bbpConfig.AvgTransMatrices.Count() &&
                            bbpConfig.AvgTransMatrices[plan.Key] != null)
                        {
                            customBeam2XYZ = bbpConfig.AvgTransMatrices[plan.Key].Matrix;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the lookup, including the NullReferenceException raised
                        // when config is not a BBPConfiguration, is reported as a missing
                        // BEAM-to-XYZ transformation.
                        throw new ArgumentException("Transformation from BEAM to XYZ is missing in configuration", ex);
                    }

                    // Writes the group under the current prefix. The coordinate conversion runs
                    // only after this and only when the coordinateTransformation flag is set.
                    AddBottomTrackData(subType.Value);
                    if (coordinateTransformation)
                    {
                        AddVelocityOnOtherCoordinates(subType.Value.ToList(), customBeam2XYZ);
                    }
                }
            }
        }
        private void AddAD2CPRawEchoSounderData(IEnumerable<RawEchoSounderData> dl, int planIndex = 0)
        {
            // Uses the same plan-then-subtype grouping as the bottom-track export.
            var plans = new Dictionary<int, List<RawEchoSounderData>>();
            foreach (var item in dl)
            {
                var ind = item.Status.ActiveConfiguration;
                if (!plans.ContainsKey(ind))
                {
                    plans.Add(ind, new List<RawEchoSounderData>());
                }
                plans[ind].Add(item);
            }

            foreach (var plan in plans)
            {
                var subTypes = new Dictionary<int, List<RawEchoSounderData>>();
                foreach (var item in plan.Value)
                {
                    var type = item.RawData.Type.SubType;
                    if (!subTypes.ContainsKey(type))
                    {
                        subTypes.Add(type, new List<RawEchoSounderData>());
                    }
                    subTypes[type].Add(item);
                }

                foreach (var subType in subTypes)
                {
                    var planPrefix = "";
                    // echoPlanIndex selects the EchoSounderInfo entry: 0 for plan 0 and 1 for plan
                    // 1.
                    var echoPlanIndex = 0;
                    if (plan.Key == 1)
                    {
                        planPrefix = "Alt_";
                        echoPlanIndex = 1;
                    }
                    else if (plan.Key > 1)
                    {
                        throw new NotSupportedException("Supports only data from one or two plans");
                    }

                    // This is a direct cast, so a config that is not a BBPConfiguration throws
                    // InvalidCastException here. A null EchoSounderInfo leaves echoConfig null and
                    // every range start at 0.
                    var echoConfig = ((Driver.AD2CP.DataModel.BBPConfiguration)config).EchoSounderInfo?[echoPlanIndex];

                    // Records are keyed by EchoSounderIndex + 1. The Tx test depends only on the
                    // group's subtype, so all records of one subtype group land in the same
                    // dictionary: subTypesPerEcho for the raw Tx subtype and subTypesPerEchoRx for
                    // any other.
                    var subTypesPerEcho = new Dictionary<int, List<RawEchoSounderData>>();
                    var subTypesPerEchoRx = new Dictionary<int, List<RawEchoSounderData>>();
                    // Separate into each echo sounder
                    foreach (var item in subType.Value)
                    {
                        var instrumentStatus = item.Status;
                        var echoIdx = instrumentStatus.EchoSounderIndex + 1;

                        if (subType.Key == DataBlockTypes.Ad2cpEchoSounderRawTx.SubType)
                        {
                            if (!subTypesPerEcho.ContainsKey(echoIdx))
                            {
                                subTypesPerEcho.Add(echoIdx, new List<RawEchoSounderData>());
                            }
                            subTypesPerEcho[echoIdx].Add(item);
                        }
                        else
                        {
                            if (!subTypesPerEchoRx.ContainsKey(echoIdx))
                            {
                                subTypesPerEchoRx.Add(echoIdx, new List<RawEchoSounderData>());
                            }
                            subTypesPerEchoRx[echoIdx].Add(item);
                        }
                    }

                    // TX data
                    foreach (var echo in subTypesPerEcho)
                    {
                        // The first record's status stands for the whole list. Each list is
                        // non-empty because an entry is created only when a record is added to it.
                        var instrumentStatus = echo.Value.FirstOrDefault().Status;

                        float rangeStart = 0;
                        if (echoConfig != null)
                        {
                            // Range start follows the echo sounder index: 0 uses RangeStartFreq1,
                            // 1 uses RangeStartFreq2 and 2 uses RangeStartFreq3. Any other index
                            // keeps RangeStartFreq1.
                            rangeStart = echoConfig.RangeStartFreq1;
                            if (instrumentStatus.EchoSounderIndex == 1)
                            {
                                rangeStart = echoConfig.RangeStartFreq2;
                            }
                            else if (instrumentStatus.EchoSounderIndex == 2)
                            {
                                rangeStart = echoConfig.RangeStartFreq3;
                            }
                        }

                        // Example: plan 1, EchoSounderIndex 1 and a Frequency2 of 500 in the
                        // second echo-sounder configuration give the prefix
                        // Alt_RawEcho2_500kHz_Tx_.
                        prefix = planPrefix + "RawEcho" + (instrumentStatus.EchoSounderIndex + 1) + "_" + GetFrequency(plan.Key, instrumentStatus.EchoSounderIndex) + "_Tx_";
                        AddRawEchoSounderData(echo.Value, rangeStart);
                    }

                    // Rx data
                    foreach (var echo in subTypesPerEchoRx)
                    {
                        var instrumentStatus = echo.Value.FirstOrDefault().Status;

                        float rangeStart = 0;
                        if (echoConfig != null)
                        {
                            rangeStart = echoConfig.RangeStartFreq1;
                            if (instrumentStatus.EchoSounderIndex == 1)
                            {
                                rangeStart = echoConfig.RangeStartFreq2;
                            }
                            else if (instrumentStatus.EchoSounderIndex == 2)
                            {
                                rangeStart = echoConfig.RangeStartFreq3;
                            }
                        }

                        // Rx names drop the Tx_ marker, so plan 0, index 0 and a Frequency1 of
                        // 1000 give RawEcho1_1000kHz_.
                        prefix = planPrefix + "RawEcho" + (instrumentStatus.EchoSounderIndex + 1) + "_" + GetFrequency(plan.Key, instrumentStatus.EchoSounderIndex) + "_";
                        AddRawEchoSounderData(echo.Value, rangeStart);
                    }
                }
            }
        }
        private void AddAD2CPProcessedWaveData(IEnumerable<ProcessedWaveData> dl, int planIndex = 0)
        {
            // Processed wave data uses the same grouping. Every subtype group of a plan is written
            // under the same Waves_ or Alt_Waves_ prefix.
            var plans = new Dictionary<int, List<ProcessedWaveData>>();
            foreach (var item in dl)
            {
                var ind = item.Status.ActiveConfiguration;
                if (!plans.ContainsKey(ind))
                {
                    plans.Add(ind, new List<ProcessedWaveData>());
                }
                plans[ind].Add(item);
            }

            foreach (var plan in plans)
            {
                Dictionary<int, List<ProcessedWaveData>> subTypes = new Dictionary<int, List<ProcessedWaveData>>();
                foreach (var item in plan.Value)
                {
                    var type = item.RawData.Type.SubType;
                    if (!subTypes.ContainsKey(type))
                    {
                        subTypes.Add(type, new List<ProcessedWaveData>());
                    }
                    subTypes[type].Add(item);
                }

                foreach (var subType in subTypes)
                {
                    prefix = "";
                    if (plan.Key == 1)
                    {
                        prefix = "Alt_";
                    }
                    else if (plan.Key > 1)
                    {
                        throw new NotSupportedException("Supports only data from one or two plans");
                    }
                    prefix += "Waves_";
                    AddProcessedWaveData(subType.Value);
                }
            }
        }
        private string GetFrequency(int planIdx, int echoIdx)
        {
            // Reads frequencies from Deployment.EchoSounderConfig at planIdx, which callers pass
            // as plan.Key. If config is not a BBPConfiguration, ec is null and indexing it throws
            // for echo indices 0 to 2.
            var ec = (config as Driver.AD2CP.DataModel.BBPConfiguration)?.Deployment.EchoSounderConfig;
            // An echo index outside 0 to 2 returns this empty string, which leaves the frequency
            // part of the caller's prefix empty.
            var frequency = "";
            switch (echoIdx)
            {
                case 0:
                    frequency = ec[planIdx].Frequency1 + "kHz";
                    break;
                case 1:
                    frequency = ec[planIdx].Frequency2 + "kHz";
                    break;
                case 2:
                    frequency = ec[planIdx].Frequency3 + "kHz";
                    break;
            }

            return frequency;
        }

        /// <summary>
        /// Extracts component set from each flattened row. Each row is taken to hold dim components
        /// stored one after another, each numberOfCells long. Example: rows of 120 values with dim
        /// 4 give 30 cells, and set 2 copies indices 60 to 89.
        /// </summary>
        public List<float[]> GetDataSet(List<float[]> data, int set, int dim)
        {
            // The cell count comes from the first row only, by integer division. An empty list
            // makes FirstOrDefault return null and Count throw, and a later row shorter than the
            // first throws IndexOutOfRangeException.
            var numberOfCells = data.FirstOrDefault().Count() / dim;
            var list = new List<float[]>();
            foreach (var d in data)
            {
                var array = new float[numberOfCells];
                for (int i = 0; i < numberOfCells; i++)
                {
                    array[i] = d[set * numberOfCells + i];
                }

                list.Add(array);
            }

            return list;
        }

        private void AddVelocityOnOtherCoordinates(IList<ProfileData> profileDatas, IList<SensorData> sensorDatas, double[,] customBeam2XYZ = null)
        {
            // Beam count, cell count and source coordinate system are taken from the first profile
            // and assumed for all. An empty list throws here, before the single-beam check.
            var beamCount = profileDatas.FirstOrDefault().NBeams;
            var cells = profileDatas.FirstOrDefault().NCells;
            var originalCoordinateSystem = profileDatas.FirstOrDefault().OriginalCoordinateSystem;
            // These dimensions go with each 3D array: records by beams by cells.
            var elemCnt = new int[3] { profileDatas.Count(), beamCount, cells };

            var vBeam = new List<float[]>();
            var vXYZ = new List<float[]>();
            var vEnu = new List<float[]>();
            var vSdu = new List<float[]>();

            // A copy of the beam names, indexed by beam, used in the per-component layout.
            var vBeamName = (string[])this.velBeam.Clone();

            // one beam; no transformation needed
            if (beamCount == 1)
            {
                return;
            }

            // Conversion runs only for a BBPConfiguration; with any other config nothing is
            // written.
            if (config is Driver.AD2CP.DataModel.BBPConfiguration bbpConfig)
            {
                // This local hides the class's coordinateTransformation flag inside this method.
                var coordinateTransformation = new CoordinateTransformation();

                var apply_xyzz2enuu = false;

                // four beams
                // convert into XYZZ/ENUU
                if (beamCount == 4)
                {
                    // The same flag is passed to SetBeam2Xyz when the matrix is built from angles.
                    coordinateTransformation.Xyzz2Enuu = true;
                    apply_xyzz2enuu = true;
                }

                if (customBeam2XYZ == null)
                {
                    // BeamConfigurations must hold at least beamCount entries, and entry i
                    // supplies Theta and Phi for beam i.
                    var bc = bbpConfig.Details.BeamConfigurations;
                    // thetas and phis
                    var angles = new double[beamCount, 2];
                    for (int i = 0; i < beamCount; i++)
                    {
                        angles[i, 0] = bc[i].Theta;
                        angles[i, 1] = bc[i].Phi;
                    }

                    // set only angles
                    coordinateTransformation.SetBeam2Xyz(angles, apply_xyzz2enuu);
                }
                else
                {
                    // transform matrix is ready
                    coordinateTransformation.SetBeam2XyzFrom(customBeam2XYZ);
                }

                // export
                try
                {
                    switch (originalCoordinateSystem)
                    {
                        case CoordinateSystem.ENU:

                            // sensorDatas is indexed in step with profileDatas, so it must be at
                            // least as long and aligned record for record. A null Roll, Pitch or
                            // Heading throws and reaches the catch below.
                            for (int j = 0; j < profileDatas.Count(); j++)
                            {
                                coordinateTransformation.Roll = sensorDatas[j].Roll.Value;
                                coordinateTransformation.Pitch = sensorDatas[j].Pitch.Value;
                                coordinateTransformation.Heading = sensorDatas[j].Heading.Value;
                                coordinateTransformation.OrientationDown = sensorDatas[j].Status.Orientation == Orientation.Down;

                                var velocity = profileDatas[j].Velocity.Select(i => (double)i).ToArray();

                                // Each conversion gets its own clone of the velocities, so no
                                // conversion sees changes another makes to its input array.
                                vXYZ.Add(coordinateTransformation.ToXyz(originalCoordinateSystem, (double[])velocity.Clone(), beamCount).Select(i => (float)i).ToArray());
                                vEnu.Add(coordinateTransformation.ToEnu(originalCoordinateSystem, (double[])velocity.Clone(), beamCount).Select(i => (float)i).ToArray());
                                vSdu.Add(coordinateTransformation.ToSdu(originalCoordinateSystem, (double[])velocity.Clone(), beamCount).Select(i => (float)i).ToArray());
                            }

                            // From ENU the method writes XYZ, ENU and SDU. In the 3D layout each
                            // set is written as one array shaped by elemCnt.
                            if (use3DArrays)
                            {
                                AddData(prefix + "Velocity_XYZ", vXYZ, elemCnt);
                                AddData(prefix + "Velocity_ENU", vEnu, elemCnt);
                                AddData(prefix + "Velocity_SDU", vSdu, elemCnt);
                            }
                            else
                            {
                                // Otherwise GetDataSet splits each component into its own series.
                                // Names come from the four-beam lists when there are more than
                                // three beams and from the three-beam lists otherwise. SDU keeps
                                // only its first two components.
                                for (int i = 0; i < beamCount; i++)
                                {
                                    AddData(prefix + (beamCount > 3 ? this.velXYZ[i] : velXYZ3[i]), GetDataSet(vXYZ, i, beamCount));
                                    AddData(prefix + (beamCount > 3 ? this.velENU[i] : velENU3[i]), GetDataSet(vEnu, i, beamCount));
                                    if (i < 2)
                                    {
                                        AddData(prefix + this.velSDU[i], GetDataSet(vSdu, i, beamCount));
                                    }
                                }
                            }

                            break;
                        // From XYZ the method writes Beam, ENU and SDU, with the same 3D or
                        // per-component layout choice.
                        case CoordinateSystem.XYZ:

                            for (int j = 0; j < profileDatas.Count(); j++)
                            {
                                coordinateTransformation.Roll = sensorDatas[j].Roll.Value;
                                coordinateTransformation.Pitch = sensorDatas[j].Pitch.Value;
                                coordinateTransformation.Heading = sensorDatas[j].Heading.Value;
                                coordinateTransformation.OrientationDown = sensorDatas[j].Status.Orientation == Orientation.Down;

                                var velocity = profileDatas[j].Velocity.Select(i => (double)i).ToArray();

                                vBeam.Add(coordinateTransformation.ToBeam(originalCoordinateSystem, (double[])velocity.Clone(), beamCount).Select(i => (float)i).ToArray());
                                vEnu.Add(coordinateTransformation.ToEnu(originalCoordinateSystem, (double[])velocity.Clone(), beamCount).Select(i => (float)i).ToArray());
                                vSdu.Add(coordinateTransformation.ToSdu(originalCoordinateSystem, (double[])velocity.Clone(), beamCount).Select(i => (float)i).ToArray());
                            }

                            if (use3DArrays)
                            {
                                AddData(prefix + "Velocity_Beam", vBeam, elemCnt);
                                AddData(prefix + "Velocity_ENU", vEnu, elemCnt);
                                AddData(prefix + "Velocity_SDU", vSdu, elemCnt);
                            }
                            else
                            {
                                for (int i = 0; i < beamCount; i++)
                                {
                                    AddData(prefix + vBeamName[i], GetDataSet(vBeam, i, beamCount));
                                    AddData(prefix + (beamCount > 3 ? this.velENU[i] : velENU3[i]), GetDataSet(vEnu, i, beamCount));
                                    if (i < 2)
                                    {
                                        AddData(prefix + this.velSDU[i], GetDataSet(vSdu, i, beamCount));
                                    }
                                }
                            }

                            break;

                        // From BEAM the method writes XYZ, Beam and SDU.
                        case CoordinateSystem.BEAM:

                            for (int j = 0; j < profileDatas.Count(); j++)
                            {
                                coordinateTransformation.Roll = sensorDatas[j].Roll.Value;
                                coordinateTransformation.Pitch = sensorDatas[j].Pitch.Value;
                                coordinateTransformation.Heading = sensorDatas[j].Heading.Value;
                                coordinateTransformation.OrientationDown = sensorDatas[j].Status.Orientation == Orientation.Down;

                                var velocity = profileDatas[j].Velocity.Select(i => (double)i).ToArray();

                                vXYZ.Add(coordinateTransformation.ToXyz(originalCoordinateSystem, (double[])velocity.Clone(), beamCount).Select(i => (float)i).ToArray());
                                vBeam.Add(coordinateTransformation.ToBeam(originalCoordinateSystem, (double[])velocity.Clone(), beamCount).Select(i => (float)i).ToArray());
                                vSdu.Add(coordinateTransformation.ToSdu(originalCoordinateSystem, (double[])velocity.Clone(), beamCount).Select(i => (float)i).ToArray());
                            }

                            if (use3DArrays)
                            {
                                AddData(prefix + "Velocity_XYZ", vXYZ, elemCnt);
                                AddData(prefix + "Velocity_Beam", vBeam, elemCnt);
                                AddData(prefix + "Velocity_SDU", vSdu, elemCnt);
                            }
                            else
                            {
                                for (int i = 0; i < beamCount; i++)
                                {
                                    AddData(prefix + (beamCount > 3 ? this.velXYZ[i] : velXYZ3[i]), GetDataSet(vXYZ, i, beamCount));
                                    AddData(prefix + vBeamName[i], GetDataSet(vBeam, i, beamCount));
                                    if (i < 2)
                                    {
                                        AddData(prefix + this.velSDU[i], GetDataSet(vSdu, i, beamCount));
                                    }
                                }
                            }
                            break;

                        case CoordinateSystem.SDU:

                            // Ship coordinates as input raise NotSupportedException, which the
                            // catch below turns into the same continue-or-stop prompt.
                            throw new NotSupportedException("Ship coordinates are not supported");
                    }
                }
                catch (Exception ex)
                {
                    // Any conversion failure asks the user whether to go on. Yes returns normally
                    // and keeps whatever AddData calls already completed for this group; No passes
                    // the exception on to the caller.
                    var result = MessageBox.Show($"Data conversion failed.{Environment.NewLine}{Environment.NewLine}{ex.Message}{Environment.NewLine}{Environment.NewLine}Do you want to continue?", "Data conversion", MessageBoxButton.YesNo, MessageBoxImage.Hand);
                    if (result == MessageBoxResult.No)
                    {
                        throw ex;
                    }
                }
            }
        }
    }
}
