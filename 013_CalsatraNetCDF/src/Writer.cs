/*
 * Adds quality-control and level-mapped results to a converted data set in two passes. AddRawQC
 * records the enabled checks and their thresholds as attributes of an info_qc variable, then steps
 * a QCWriter through the data set. AddSDUAndQCVariables reads the qc_cell flags, so the data set
 * must already hold them, together with matching profile and sensor rows. It transforms each
 * profile onto fixed levels and appends three-component velocities and flags for each level. Both
 * methods turn autocommit off, commit every 10000 steps and once more for any remainder, and
 * report progress at most every 500 ms.
 */
using Calsatra.Core.Data.Tools;
using Calsatra.NetCDF.CF;
using Calsatra.NetCDF.SDS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calsatra.NetCDF
{
    using Calsatra.Core.Data.Pd;
    using Calsatra.Core.Data.Pd.Models;
    using Calsatra.Core.QC;
    using Calsatra.NetCDF.SDS.Compliance;

    using SV = Calsatra.NetCDF.SDS.Compliance;

    public static class Writer
    {
        /// <summary>
        /// Writes the QC setup as metadata, then lets QCWriter process the records one Next call at
        /// a time. The checks attribute holds qcp.Checks formatted with "g". A threshold attribute
        /// is written only when its check's flag is set in qcp.Checks.
        /// </summary>
        public static void AddRawQC(DataSet convertedDataSet, QCParameters qcp, Calsatra.Core.Common.ProgressCallBack progressCallback = null)
        {
            convertedDataSet.IsAutocommitEnabled = false;

            //modification of set start here
            // config variable
            var configQC = convertedDataSet.Add<int>("info_qc");

            // attributes
            configQC.Metadata["checks"] = Enum.Format(typeof(QCChecks), qcp.Checks, "g");
            if (qcp.Checks.HasFlag(QCChecks.PressureCheck))
            {
                configQC.Metadata["low_pressure_threshold"] = qcp.LowPressureTreshold;
            }
            if (qcp.Checks.HasFlag(QCChecks.TiltCheck))
            {
                configQC.Metadata["high_title_threshold"] = qcp.HighTitlTreshold;
            }
            if (qcp.Checks.HasFlag(QCChecks.OrientationCheck))
            {
                configQC.Metadata["expected_orientation"] = qcp.ExpectedOrientation.ToString();
            }
            if (qcp.Checks.HasFlag(QCChecks.AmplitudeSpikeCheck))
            {
                configQC.Metadata["amplitude_spike_threshold"] = qcp.AmplitudeSpikeTreshold;
            }
            if (qcp.Checks.HasFlag(QCChecks.VelocitySpikeCheck))
            {
                configQC.Metadata["velocity_spike_threshold"] = qcp.VelocitySpikeTreshold;
            }
            if (qcp.Checks.HasFlag(QCChecks.LowSNRCheck))
            {
                configQC.Metadata["snr_threshold"] = qcp.SnrTreshold;
            }
            if (qcp.Checks.HasFlag(QCChecks.LowCorrelationCheck))
            {
                configQC.Metadata["correlation_threshold"] = qcp.CorrelationTreshold;
            }

            //modification of set end here
            convertedDataSet.GetConfig();

            QCWriter qcWriter = new QCWriter(convertedDataSet, qcp, true);

            int count = 0;
            // Dividing by Length + 1 keeps the divisor non-zero and keeps the reported fraction
            // below 1 until the final Invoke(1).
            double total = qcWriter.Length + 1;
            DateTime lastProgress = DateTime.Now;

            while (qcWriter.Next())
            {
                count++;

                if (progressCallback != null)
                {
                    if ((DateTime.Now - lastProgress).TotalMilliseconds >= 500)
                    {
                        double p = (double)qcWriter.Position / total;
                        progressCallback(p);
                        lastProgress = DateTime.Now;
                    }
                }

                // Commits every 10000 steps.
                if (count % 10000 == 0)
                {
                    convertedDataSet.Commit();
                }
            }

            // Commits any remainder; when Next returns false at once, count stays 0 and no commit
            // runs here.
            if (count % 10000 != 0)
            {
                convertedDataSet.Commit();
            }

            progressCallback?.Invoke(1);
        }

        /// <summary>
        /// For each time step, maps the profile onto the given levels and appends a 3 × levels
        /// velocity table and one row of level flags. isWaterSurfaceRef selects mapping to the
        /// water surface using pressure; otherwise levels follow the instrument orientation given
        /// by expectedUpOrientation.
        /// </summary>
        public static void AddSDUAndQCVariables(DataSet dsWithRawQC, double[] levels, bool isWaterSurfaceRef, bool expectedUpOrientation, Calsatra.Core.Common.ProgressCallBack progressCallback = null)
        {
            dsWithRawQC.IsAutocommitEnabled = false;

            var config = dsWithRawQC.GetConfig();
            config.IsWaterReference = isWaterSurfaceRef;

            // The sdu axis has three entries, matching the three velocity rows built for each step
            // below.
            dsWithRawQC.AddCoordinateVariable("sdu", new int[] { 1, 2, 3 });
            dsWithRawQC.AddCoordinateVariable("level", levels).VarObj.SetUnit("m");

            var velVarSDU = dsWithRawQC.AddVariable<double>("velocity_level_sdu", "time", "sdu", "level");
            velVarSDU.SetUnit("m s-1");

            var flagVarSDU = dsWithRawQC.AddFlagVariable<uint[,], CurrentQCFlags>("qc_level_sdu", "time", "level");

            var profileTransform = new ProfileTransform();
            var coordTransform = new CoordinateTransformation();

            if (config.NBeams == 4)
            {
                coordTransform.Xyzz2Enuu = true;
            }

            coordTransform.SetBeam2Xyz(config.BeamToXYZMatrix);

            var readerProfile = new ProfileDataReader(dsWithRawQC);
            var readerSensor = new SensorDataReader(dsWithRawQC);
            var cellQcVariable = dsWithRawQC.GetFlagVariable<CurrentQCFlags>("qc_cell").VarObj;

            // The profile and sensor readers advance in step, and the loop stops when either runs
            // out. offset is the row read from qc_cell and also drives the commit interval.
            var profile = readerProfile.Next();
            var sensor = readerSensor.Next();
            int offset = 0;

            double total = readerProfile.Length + 1;
            DateTime lastProgress = DateTime.Now;

            while (profile != null && sensor != null)
            {
                profile.Sensors = sensor;
                sensor.Profile = profile;

                //configure transformation matrix
                coordTransform.OrientationDown = sensor.Status?.HasFlag(PdStatusBits.OrientationDown) == true;
                coordTransform.Heading = sensor.Heading.Value;
                coordTransform.Pitch = sensor.Pitch.Value;
                coordTransform.Roll = sensor.Roll.Value;

                uint[] flags;
                uint[] newFlags;

                // When the second dimension of qc_cell has length 1, GetData returns a single
                // value, which is wrapped in a one-element array.
                if (cellQcVariable.Dimensions.AsDimensionShape()[1] == 1)
                {
                    flags = new uint[] { (uint)cellQcVariable.GetData(offset, null) };
                }
                else
                {
                    flags = (uint[])cellQcVariable.GetData(offset, null);
                }

                ProfileData surveySDU = null;

                if (isWaterSurfaceRef)
                {
                    // A missing pressure is treated as 0.
                    surveySDU = profileTransform.MapToSurface(profile, coordTransform, sensor.Pressure.GetValueOrDefault(), config.CellSize, config.BlankingDistance, flags, out newFlags, levels);
                }
                else
                {
                    surveySDU = profileTransform.MapToOrientationalLevels(profile, coordTransform, expectedUpOrientation, config.CellSize, config.BlankingDistance, flags, out newFlags, levels);
                }

                // ToSdu uses the same coordTransform that was configured for this record.
                var surveyBINv = PdHelper.ToSdu(coordTransform, surveySDU); //uses the same reference in trnasforming data

                //Build in velocity tables:
                var velV = new double[3, levels.Length];
                for (int r = 0; r < 3; r++)
                {
                    // Columns are read one-based, so level index 0 comes from column 1.
                    for (int c = 1; c <= levels.Length; c++)
                    {
                        velV[r, c - 1] = surveyBINv.GetVelocity(r, c).Value;
                    }
                }

                velVarSDU.Append(velV);
                flagVarSDU.Append(newFlags);

                profile = readerProfile.Next();
                sensor = readerSensor.Next();
                offset++;

                if (progressCallback != null)
                {
                    if ((DateTime.Now - lastProgress).TotalMilliseconds >= 500)
                    {
                        double p = (double)readerProfile.Position / total;
                        progressCallback(p);
                        lastProgress = DateTime.Now;
                    }
                }

                // Commits every 10000 steps, and the check below commits any remainder.
                if (offset % 10000 == 0)
                {
                    dsWithRawQC.Commit();
                }
            }

            if (offset % 10000 != 0)
            {
                dsWithRawQC.Commit();
            }

            progressCallback?.Invoke(1);
        }
    }
}
