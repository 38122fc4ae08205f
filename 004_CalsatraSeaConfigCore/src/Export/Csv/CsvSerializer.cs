/*
 * Turns one ensemble of instrument data into a semicolon-separated CSV text block. Serialize is
 * the entry point: it optionally emits a header line, then one data line built from the sensor,
 * profile, altimeter and raw altimeter builders. Each builder after the sensor one prefixes every
 * value with ";", so the pieces can be joined directly. Velocities are converted from the
 * profile's original coordinate system into the requested one by a CoordinateTransformation
 * configured from the beam geometry and the sensor's attitude. BuildHeader checks the same
 * presence conditions as the row builders, so header columns line up with data columns.
 */
using Calsatra.Core.Data.AD2CP;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Tools;
using Calsatra.Driver.AD2CP.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Orientation = Calsatra.Core.Data.Models.Orientation;

namespace Calsatra.SeaConfig.Core.Export.Csv
{
    /// <summary>
    /// Stateless helper; all members are static and share only the two read-only label tables.
    /// </summary>
    internal class CsvSerializer
    {
        /// <summary>
        /// Velocity column labels used when a profile has three or fewer beams; only the first
        /// NBeams entries are read, so a three-beam XYZ header reads X, Y, Z.
        /// </summary>
        private static readonly Dictionary<CoordinateSystem, string[]> dicLabels3 = new Dictionary<CoordinateSystem, string[]>()
        {
            { CoordinateSystem.BEAM, new string[] { "Vel1", "Vel2", "Vel3", "Vel4" } },
            { CoordinateSystem.XYZ, new string[] { "X", "Y", "Z", "Z2" } },
            { CoordinateSystem.ENU, new string[] { "East", "North", "Up", "Up2" } },
            { CoordinateSystem.SDU, new string[] { "Speed", "Dir", "Up", "Up2" } },
        };
        /// <summary>
        /// Velocity column labels for profiles with more than three beams; for four-beam XYZ the
        /// header columns are X, Y, Z1, Z2.
        /// </summary>
        private static readonly Dictionary<CoordinateSystem, string[]> dicLabels = new Dictionary<CoordinateSystem, string[]>()
        {
            { CoordinateSystem.BEAM, new string[] { "Vel1", "Vel2", "Vel3", "Vel4" } },
            { CoordinateSystem.XYZ, new string[] { "X", "Y", "Z1", "Z2" } },
            { CoordinateSystem.ENU, new string[] { "East", "North", "Up1", "Up2" } },
            { CoordinateSystem.SDU, new string[] { "Speed", "Dir", "Up1", "Up2" } },
        };
        /// <summary>
        /// Returns the header line only when ensembleCounter is 0 (the default), so a caller
        /// writing several ensembles passes a nonzero counter after the first to avoid repeated
        /// headers. The returned text always ends with "\r\n".
        /// </summary>
        public static string Serialize(BBPConfiguration config, SensorData sensor, ProfileData profile, CoordinateSystem coordinateSystem, double[,] customMatrix, int ensembleCounter = 0)
        {
            StringBuilder builder = new StringBuilder();

            if (ensembleCounter == 0)
            {
                builder.Append(BuildHeader(config, sensor, profile, coordinateSystem));
                builder.Append("\r\n");
            }

            // The sensor part has no leading separator; every later part starts with ";", which
            // keeps the row free of an empty first column.
            builder.Append(BuildSensorData(sensor));
            builder.Append(BuildProfileData(config, sensor, profile, coordinateSystem, customMatrix));
            builder.Append(BuildAltimeterData(profile));
            builder.Append(BuildRawAltimeterData(profile));
            builder.Append("\r\n");

            return builder.ToString();
        }

        /// <summary>
        /// Returns one ";value" entry per cell and beam, or an empty string if config, sensor or
        /// profile is null. Values are written cell by cell, each cell listing all beams in turn,
        /// while the velocity array is stored beam by beam.
        /// </summary>
        private static string GetVelocities(BBPConfiguration config, SensorData sensor, ProfileData profile, CoordinateSystem toCoordinateSystem, double[,] customBeam2XYZ = null)
        {
            string velocities = "";
            if (config == null || sensor == null || profile == null)
            {
                return velocities;
            }

            int nbeams = profile.NBeams;
            int ncells = profile.NCells;

            // Single-beam profiles skip coordinate transformation and write each cell's velocity
            // with its default formatting.
            if (profile.NBeams == 1)
            {
                for (int i = 0; i < ncells; i++)
                {
                    velocities += ";" + profile.GetVelocity(0, i + 1);
                }
                return velocities;
            }

            CoordinateSystem fromCoordinateSystem = profile.OriginalCoordinateSystem;
            CoordinateTransformation ct = new CoordinateTransformation();
            bool hasAhrs = false;
            // Four-beam profiles turn on Xyzz2Enuu and pass true as the second argument of
            // SetBeam2Xyz; other beam counts leave both at their defaults.
            if (nbeams == 4)
            {
                ct.Xyzz2Enuu = true;
                hasAhrs = true;
            }

            // Without a custom matrix, the beam-to-XYZ geometry is built from each beam's Theta
            // and Phi, one row per beam, so BeamConfigurations must hold at least nbeams entries.
            if (customBeam2XYZ == null)
            {
                var beamConfigurations = config.Details.BeamConfigurations;
                double[,] beam2xyz = new double[nbeams, 2];
                for (int i = 0; i < nbeams; i++)
                {
                    beam2xyz[i, 0] = beamConfigurations[i].Theta;
                    beam2xyz[i, 1] = beamConfigurations[i].Phi;
                }
                ct.SetBeam2Xyz(beam2xyz, hasAhrs);
            }
            else
            {
                ct.SetBeam2XyzFrom(customBeam2XYZ);
            }

            // Missing attitude readings default to 0 degrees rather than stopping the transform.
            ct.Roll = sensor.Roll ?? 0;
            ct.Pitch = sensor.Pitch ?? 0;
            ct.Heading = sensor.Heading ?? 0;
            ct.OrientationDown = sensor.Status.Orientation == Orientation.Down;
            try
            {
                float[] minimumBinBlankingValue = new float[4] { 46.341f, 255f, -32.768f, -32.768f };
                double[] adjustedVelocityArray = profile.Velocity.Select(x => (double)x).ToArray();
                // The per-value check runs only when a conversion is actually requested and at
                // least one velocity is below -30.0; otherwise the plain transformed path below is
                // used.
                if (fromCoordinateSystem != toCoordinateSystem && adjustedVelocityArray.Any(value => value < -30.0))
                {
                    float[] minimumBinBlankingValuesArray = ct.Transform(fromCoordinateSystem, toCoordinateSystem, (double[])adjustedVelocityArray.Clone(), nbeams).Select(x => (float)x).ToArray();
                    for (int i = 0; i < ncells; i++)
                    {
                        for (int j = 0; j < nbeams; j++)
                        {
                            // Index j * ncells + i finds beam j, cell i in the beam-major array:
                            // with 3 cells, beam 3 of cell 2 (j = 2, i = 1) is element 7.
                            if (adjustedVelocityArray[j * ncells + i] < -30.0)
                            {
                                // A value below -30.0 is not taken from the transformed array: for
                                // SDU output the fixed per-beam entry of minimumBinBlankingValue
                                // is written, for other systems the untransformed input value.
                                if (toCoordinateSystem.Equals(CoordinateSystem.SDU))
                                    velocities += ";" + minimumBinBlankingValue[j].ToString("0.####");
                                else
                                    velocities += ";" + adjustedVelocityArray[j * ncells + i].ToString("0.####");
                            }
                            else
                                velocities += ";" + minimumBinBlankingValuesArray[j * ncells + i].ToString("0.####");
                        }
                    }
                }
                else
                {
                    // Transform receives a clone, so the untouched adjustedVelocityArray is still
                    // available for the index checks.
                    float[] velocityArray = ct.Transform(fromCoordinateSystem, toCoordinateSystem, (double[])adjustedVelocityArray.Clone(), nbeams).Select(x => (float)x).ToArray();
                    for (int i = 0; i < ncells; i++)
                    {
                        for (int j = 0; j < nbeams; j++)
                        {
                            velocities += ";" + velocityArray[j * ncells + i].ToString("0.####");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If the user chooses to continue, whatever was appended before the exception is
                // returned and the export goes on.
                AskToContinue(ex);
            }

            return velocities;
        }

        // The prompt stands alone so that GetVelocities runs where WPF cannot load.
        private static void AskToContinue(Exception ex)
        {
                // Answering No rethrows the original exception to the caller of Serialize;
                // answering Yes returns normally.
                if (MessageBox.Show("Data conversion failed." + Environment.NewLine +
                                    Environment.NewLine + ex.Message +
                                    Environment.NewLine + Environment.NewLine +
                                    "Do you want to continue?", "Data conversion", MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.No)
                {
                    throw ex;
                }
        }

        /// <summary>
        /// The header ends without a line break; Serialize appends it.
        /// </summary>
        private static string BuildHeader(BBPConfiguration config, SensorData sensor, ProfileData profile, CoordinateSystem toCoordinateSystem)
        {
            string header = "DateTime;EnsembleCount;Battery;Heading;Pitch;Roll;Pressure;Temperature";

            // The four standard-deviation columns depend on StdDevHeading alone, the same test
            // BuildSensorData uses to choose between its 8-column and 12-column formats.
            if (sensor.StdDevHeading.HasValue)
            {
                header += ";StdHeading;StdPitch;StdRoll;StdPressure";
            }

            // For one beam, column names carry only the cell number; the row builders loop over
            // NBeams, which is 1 here, so the column counts still match.
            if (profile.NBeams == 1) // 1D Profiler
            {
                if (profile.Velocity != null)
                {
                    for (int i = 0; i < profile.NCells; i++)
                    {
                        header += string.Format(";Vel#{0}", i + 1);
                    }
                }

                if (profile.Amplitude != null)
                {
                    for (int i = 0; i < profile.NCells; i++)
                    {
                        header += string.Format(";Amp#{0}", i + 1);
                    }
                }

                if (profile.Correlation != null)
                {
                    for (int i = 0; i < profile.NCells; i++)
                    {
                        header += string.Format(";Corr#{0}", i + 1);
                    }
                }
            }
            else
            {
                if (profile.Velocity != null)
                {
                    // export in coordinate system as selected by user
                    string[] cs = profile.NBeams > 3 ? dicLabels[toCoordinateSystem] : dicLabels3[toCoordinateSystem];
                    for (int i = 0; i < profile.NCells; i++)
                    {
                        for (int j = 0; j < profile.NBeams; j++)
                        {
                            header += string.Format(";{0}#{1}", cs[j], i + 1);
                        }
                    }
                }

                if (profile.Amplitude != null)
                {
                    for (int i = 0; i < profile.NCells; i++)
                    {
                        for (int j = 0; j < profile.NBeams; j++)
                        {
                            header += string.Format(";Amp{0}#{1}", j + 1, i + 1);
                        }
                    }
                }

                if (profile.Correlation != null)
                {
                    for (int i = 0; i < profile.NCells; i++)
                    {
                        for (int j = 0; j < profile.NBeams; j++)
                        {
                            header += string.Format(";Corr{0}#{1}", j + 1, i + 1);
                        }
                    }
                }
            }

            // Percent-good has one column per cell, not per beam, matching BuildProfileData.
            if (profile.PercentGood != null)
            {
                for (int i = 0; i < profile.NCells; i++)
                {
                    header += string.Format(";PercentageGood#{0}", i + 1);
                }
            }

            // AST columns are only added inside the LE check, so they never appear without the LE
            // columns, mirroring BuildAltimeterData.
            if (profile.AltimeterDistanceLE.HasValue)
            {
                header += ";AltimeterDistanceLE;AltimeterQualityLE;AltimeterStatus";
                if (profile.AltimeterDistanceAST.HasValue)
                    header += ";AltimeterDistanceAST;AltimeterQualityAST;AltimeterTimeOffsetAST;AltimeterPressure";
            }

            if(profile.AltimeterRawSamples != null)
            {
                // One column per raw sample, numbered from 1; the count comes from this ensemble's
                // sample array.
                for (int i = 0; i < profile.AltimeterRawSamples.Length; i++)
                {
                    header += string.Format(";Sample#{0}", i + 1);
                }
            }
            return header;
        }

        /// <summary>
        /// Fields are written with their default string formatting; a null nullable field produces
        /// an empty cell between separators.
        /// </summary>
        private static string BuildSensorData(SensorData sensor)
        {
            string row = "";
            if (sensor.StdDevHeading.HasValue)
            {
                row = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11}",
                    sensor.Timestamp,
                    sensor.EnsembleCounter,
                    sensor.Battery,
                    sensor.Heading,
                    sensor.Pitch,
                    sensor.Roll,
                    sensor.Pressure,
                    sensor.Temperature,
                    sensor.StdDevHeading,
                    sensor.StdDevPitch,
                    sensor.StdDevRoll,
                    sensor.StdDevPressure);
            }
            else
            {
                row = string.Format("{0};{1};{2};{3};{4};{5};{6};{7}",
                    sensor.Timestamp,
                    sensor.EnsembleCounter,
                    sensor.Battery,
                    sensor.Heading,
                    sensor.Pitch,
                    sensor.Roll,
                    sensor.Pressure,
                    sensor.Temperature);
            }

            return row;
        }

        /// <summary>
        /// Columns are emitted in the header's order: velocities, amplitudes, correlations, then
        /// percent-good, each block ordered by cell and then by beam.
        /// </summary>
        private static string BuildProfileData(BBPConfiguration config, SensorData sensor, ProfileData profile, CoordinateSystem toCoordinateSystem, double[,] customBeam2XYZ = null)
        {
            string row = "";

            if (profile.Velocity != null)
            {
                // customBeam2XYZ is passed through unchanged; when it is null, GetVelocities
                // builds the geometry from the configuration.
                row += GetVelocities(config, sensor, profile, toCoordinateSystem, customBeam2XYZ);
            }

            if (profile.Amplitude != null)
            {
                for (int i = 0; i < profile.NCells; i++)
                {
                    for (int j = 0; j < profile.NBeams; j++)
                    {
                        // Amplitudes are converted to decibels by RawDataConverter before being
                        // written.
                        row += ";" + RawDataConverter.RawAmpToDb(profile.GetAmplitude(j, i + 1).Value);
                    }
                }
            }

            if (profile.Correlation != null)
            {
                for (int i = 0; i < profile.NCells; i++)
                {
                    for (int j = 0; j < profile.NBeams; j++)
                    {
                        row += ";" + profile.GetCorrelation(j, i + 1);
                    }
                }
            }

            if (profile.PercentGood != null)
            {
                for (int i = 0; i < profile.NCells; i++)
                {
                    row += ";" + profile.GetPercentGood(i + 1);
                }
            }

            return row;
        }

        private static string BuildAltimeterData(ProfileData profile)
        {
            string row = "";

            if (profile.AltimeterDistanceLE.HasValue)
            {
                // LE distance is written with up to three decimals, trailing zeros dropped;
                // quality and status use default formatting.
                row += string.Format(";{0:0.###};{1};{2}",
                    profile.AltimeterDistanceLE,
                    profile.AltimeterQualityLE,
                    profile.AltimeterStatus);
                if(profile.AltimeterDistanceAST.HasValue)
                {
                    // AST distance always shows three decimals ("0.000"), while the time offset
                    // and pressure drop trailing zeros.
                    row += string.Format(";{0:0.000};{1};{2:0.####};{3:0.###}",
                    profile.AltimeterDistanceAST,
                    profile.AltimeterQualityAST,
                    profile.AltimeterTimeOffsetAST,
                    profile.AltimeterPressure);
                }
            }

            return row;
        }

        private static string BuildRawAltimeterData(ProfileData profile)
        {
            string row = "";

            // Samples are written in array order with default formatting, so their positions match
            // the Sample#n header columns.
            if (profile.AltimeterRawSamples != null)
            {
                for (int i = 0; i < profile.AltimeterRawSamples.Length; i++)
                {
                    row += ";" + profile.AltimeterRawSamples[i];
                }
            }

            return row;
        }
    }
}
