/*
 * Converts an AD2CP binary stream into a NetCDF data set. Convert reads records from the stream,
 * builds the file layout with SetUp when a configuration text record appears, and collects
 * averaged-data records. After reading, it keeps only records whose sensor status reports active
 * configuration 0 and passes them to AverageAndFlushData. AverageAndFlushData groups the records,
 * collapses each run of increasing ensemble counters into one record through AverageData, and
 * appends the results. SetUp runs while the stream is read and the flush runs only afterwards, so
 * the layout exists before any record is appended, provided the stream holds a GETPLAN text
 * record. Autocommit is switched off, so data is written only by the explicit Commit calls and the
 * final disposal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calsatra.NetCDF.CF;
using Calsatra.NetCDF.SDS.Compliance;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.AD2CP;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Tools;
using Calsatra.NetCDF.SDS;
using Calsatra.Driver.AD2CP.Parser.Command;
using Calsatra.Driver.AD2CP.Parser;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Core.Data.Pd.Models;
using InstrumentConfiguration = Calsatra.Core.Data.Pd.Models.InstrumentConfiguration;
using Helper = Calsatra.Driver.AD2CP.Parser.Command.Helper;

namespace Calsatra.NetCDF
{
    public static partial class Ad2cpConverter
    {
        /// <summary>
        /// Offset added to a Celsius value to get kelvin; for example, 10 °C becomes 283.15 K.
        /// </summary>
        public const double CelsiusToKelvin = 273.15;

        /// <summary>
        /// Defines the file layout from a parsed instrument plan. It creates the time, beam and
        /// cell dimensions, a distance for each cell, and one velocity variable whose name and
        /// middle dimension follow the configured coordinate system. It also creates byte amplitude
        /// and correlation grids, sensor series indexed by time, and the status and error flag
        /// variables. isZCell is passed on when the plan is turned into the stored instrument
        /// configuration.
        /// </summary>
        public static void SetUp(DataSet cdf, BBPConfiguration config, bool isZCell)
        {
            var iConfig = new InstrumentConfiguration().ToInstrumentConfig(config, isZCell);

            cdf.SetConfig(iConfig);

            cdf.AddVariable<int>("cs_objects");
            cdf.Commit();

            // Sizes and geometry below come from the configuration as read back from the data set
            // after the commit, not from the parsed plan directly.
            var configV = cdf.GetConfig();

            // Time is created with no initial values.
            cdf.AddCoordinateVariable<DateTime>("time", null);

            //Add beam axis
            var beamAxisValues = new int[configV.NBeams];
            // Beam indices are zero-based, so four beams give the values 0, 1, 2 and 3.
            for (int i = 0; i < beamAxisValues.Length; i++)
            {
                beamAxisValues[i] = i;
            }

            //Add cell axis
            var cellAxisValues = new int[configV.NCells];
            var distanceAxisValues = new double[configV.NCells];
            for (int i = 0; i < cellAxisValues.Length; i++)
            {
                cellAxisValues[i] = i;
                // Cell numbers are passed to Position one-based, so index 0 holds the distance of
                // the first cell; for example, cell index 2 uses cell number 3 together with the
                // configured blanking distance and cell size.
                distanceAxisValues[i] = DataHelper.Position(configV.BlankingDistance, configV.CellSize, i + 1);
            }

            cdf.AddCoordinateVariable("beam", beamAxisValues);
            cdf.AddCoordinateVariable("cell", cellAxisValues);

            //add distance variable
            var variable = cdf.Add<double[]>("distance", "cell");
            variable.PutData(new[] { 0 }, distanceAxisValues);
            variable.SetUnit("m");

            //Add velocity variable
            string[] velDim;
            Variable velVar = null;
            // The coordinate system picks the velocity variable's name and middle dimension. XYZ
            // and ENU add their own component axis filled with the beam index values, so that axis
            // has NBeams entries, while BEAM reuses the beam axis.
            switch (configV.CoordinateSystem)
            {
                case CoordinateSystem.BEAM:
                    velDim = new[] { "time", "beam", "cell" };
                    velVar = cdf.Add<double[, ,]>("velocity_beams", velDim);
                    break;

                case CoordinateSystem.XYZ:
                    cdf.AddCoordinateVariable("xyz", beamAxisValues);
                    velDim = new[] { "time", "xyz", "cell" };
                    velVar = cdf.Add<double[, ,]>("velocity_xyz", velDim);
                    break;

                case CoordinateSystem.ENU:
                    cdf.AddCoordinateVariable("enu", beamAxisValues);
                    velDim = new[] { "time", "enu", "cell" };
                    velVar = cdf.Add<double[, ,]>("velocity_enu", velDim);
                    break;
            }

            // The same radial-velocity standard name is applied whatever the coordinate system,
            // and the distance variable is attached as the cell coordinate so that each cell maps
            // to metres.
            velVar.SetStandardNameAndUnit(SDS.Compliance.StandardNames.radial_sea_water_velocity_away_from_instrument);
            velVar.SetCoordinate("cell", variable);

            //Add amp & cor
            string[] ampCorDim = new[] { "time", "beam", "cell" };
            // Amplitude and correlation stay on time, beam and cell even when velocity is stored
            // in XYZ or ENU.
            var variableX = cdf.Add<byte[, ,]>("amplitude", ampCorDim);
            variableX.SetUnit("c");
            variableX = cdf.Add<byte[, ,]>("correlation", ampCorDim);
            variableX.SetUnit("c");

            //dependant on time dimension
            variableX = cdf.Add<double[]>("battery", "time");
            variableX.SetUnit("volt");

            variableX = cdf.Add<double[]>("temperature", "time");
            variableX.SetStandardNameAndUnit(SDS.Compliance.StandardNames.sea_water_temperature);

            variableX = cdf.Add<double[]>("heading", "time");
            variableX.SetStandardNameAndUnit(SDS.Compliance.StandardNames.platform_orientation);

            variableX = cdf.Add<double[]>("pitch", "time");
            variableX.SetStandardNameAndUnit(SDS.Compliance.StandardNames.platform_pitch_angle);

            variableX = cdf.Add<double[]>("roll", "time");
            variableX.SetStandardNameAndUnit(SDS.Compliance.StandardNames.platform_roll_angle);

            variableX = cdf.Add<double[]>("pressure", "time");
            variableX.SetStandardNameAndUnit(SDS.Compliance.StandardNames.sea_water_pressure);

            //Add Flag variables
            cdf.AddFlagVariable<int[], PdStatusBits>("status", "time");
            cdf.AddFlagVariable<ushort[], PdErrors>("error", "time");

            variableX = cdf.Add<double[]>("sound_speed", "time");
            variableX.SetStandardNameAndUnit(SDS.Compliance.StandardNames.speed_of_sound_in_sea_water);
        }

        /// <summary>
        /// Groups records first by the profile's active configuration and then by record subtype.
        /// Within each subgroup it walks the records in list order and starts a new run whenever
        /// the ensemble counter fails to increase. Each run is averaged into one record and
        /// appended. For example, counters 1, 2, 3, 1, 2 give the runs [1,2,3] and [1,2], so two
        /// records are appended.
        /// </summary>
        private static void AverageAndFlushData(DataSet cdf, List<AvgData> dl, ProgressCallBack progressCallback = null)
        {
            int count = 0;
            double total = dl.Count;
            DateTime lastProgress = DateTime.Now;

            var profileTimeBasedChunk = new List<AvgData>();
            // Keyed by ActiveConfiguration; each list keeps the input order.
            var profileChanelTableChunk = new Dictionary<int, List<AvgData>>();

            //Split data into chunks based on deployment index
            foreach (var avgData in dl)
            {
                if (!profileChanelTableChunk.ContainsKey(avgData.ProfileData.Status.ActiveConfiguration))
                {
                    profileChanelTableChunk.Add(avgData.ProfileData.Status.ActiveConfiguration, new List<AvgData>());
                }

                profileChanelTableChunk[avgData.ProfileData.Status.ActiveConfiguration].Add(avgData);
            }

            foreach (var kvPair in profileChanelTableChunk)
            {
                var deployDict = new Dictionary<int, List<AvgData>>();
                foreach (var v in kvPair.Value)
                {
                    // Records are split again by subtype, so that a run never mixes subtypes.
                    ushort id = v.RawData.Type.SubType;
                    if (!deployDict.ContainsKey(id))
                    {
                        deployDict.Add(id, new List<AvgData>());
                    }

                    deployDict[id].Add(v);
                }

                //Append Data in chunks deffined by time and profile timestamps
                foreach (var kvV in deployDict)
                {
                    var profileTableChunk = kvV.Value;
                    AvgData prevProfileData = null;
                    foreach (var avgData in profileTableChunk)
                    {
                        if (prevProfileData != null)
                        {
                            // A counter equal to or below the previous one closes the current run:
                            // the run is averaged and appended, and the current record starts the
                            // next run.
                            if (avgData.ProfileData.EnsembleCounter > prevProfileData.ProfileData.EnsembleCounter)
                            {
                                profileTimeBasedChunk.Add(avgData);
                            }
                            else
                            {
                                if (profileTimeBasedChunk.Count != 0)
                                {
                                    AppendData(cdf, AverageData(profileTimeBasedChunk));
                                }
                                profileTimeBasedChunk.Clear();
                                profileTimeBasedChunk.Add(avgData);
                            }
                        }
                        else
                        {
                            profileTimeBasedChunk.Add(avgData);
                        }

                        prevProfileData = avgData;
                    }

                    // Flushing and clearing after each subgroup stops the shared run list from
                    // carrying records into the next subgroup.
                    if (profileTimeBasedChunk.Count != 0)
                    {
                        AppendData(cdf, AverageData(profileTimeBasedChunk));
                        profileTimeBasedChunk.Clear();
                    }
                }

                // count advances once per configuration group, while total is the number of
                // records; progress is reported at most every 500 ms.
                count++;
                if (progressCallback != null)
                {
                    if ((DateTime.Now - lastProgress).TotalMilliseconds >= 500)
                    {
                        var p = (double)count / total;
                        progressCallback(p);
                        lastProgress = DateTime.Now;
                    }
                }

                // Commits every 10000 groups.
                if (count % 10000 == 0)
                {
                    cdf.Commit();
                }
            }

            // Commits any remainder. With an empty list, count stays 0, so neither commit runs.
            if (count % 10000 != 0)
            {
                cdf.Commit();
            }
        }

        /// <summary>
        /// Builds one record from a non-empty run. It starts from a clone of the first record, so
        /// any field not overwritten below keeps the first record's value. Ambiguity velocity,
        /// orientation, pressure, sound speed, temperature, acceleration, magnetic flux, and
        /// velocity, amplitude and correlation for each beam and cell are then replaced with
        /// arithmetic means over the run. Error flags are combined across all records with AddFlag
        /// instead of being averaged.
        /// </summary>
        private static AvgData AverageData(List<AvgData> toAverageData)
        {
            //creat new average data
            var averageData = (AvgData)toAverageData.First().Clone();

            //overide with new data
            averageData.ProfileData.AmbiguityVelocity = toAverageData.Average(d => d.ProfileData.AmbiguityVelocity);
            for (int i = 0; i < toAverageData.Count; i++)
            {
                // Error is read into a local, changed and assigned back, so the merged flags reach
                // averageData even if Error is a value type.
                var error = averageData.ProfileData.Error;
                error.Error = error.Error.AddFlag(toAverageData[i].ProfileData.Error.Error);
                averageData.ProfileData.Error = error;
            }

            // Vector sensors are averaged only when the clone carries the array, and each of the
            // three components is averaged on its own.
            if (averageData.SensorData.Acceleration != null)
            {
                averageData.SensorData.Acceleration[0] = toAverageData.Average(x => x.SensorData.Acceleration[0]);
                averageData.SensorData.Acceleration[1] = toAverageData.Average(x => x.SensorData.Acceleration[1]);
                averageData.SensorData.Acceleration[2] = toAverageData.Average(x => x.SensorData.Acceleration[2]);
            }

            if (averageData.SensorData.MagneticFlux != null)
            {
                averageData.SensorData.MagneticFlux[0] = toAverageData.Average(x => x.SensorData.MagneticFlux[0]);
                averageData.SensorData.MagneticFlux[1] = toAverageData.Average(x => x.SensorData.MagneticFlux[1]);
                averageData.SensorData.MagneticFlux[2] = toAverageData.Average(x => x.SensorData.MagneticFlux[2]);
            }

            averageData.SensorData.Heading = toAverageData.Average(x => x.SensorData.Heading);
            averageData.SensorData.Pitch = toAverageData.Average(x => x.SensorData.Pitch);
            averageData.SensorData.Roll = toAverageData.Average(x => x.SensorData.Roll);
            averageData.SensorData.Pressure = toAverageData.Average(x => x.SensorData.Pressure);
            averageData.SensorData.SoundSpeed = toAverageData.Average(x => x.SensorData.SoundSpeed);
            averageData.SensorData.Temperature = toAverageData.Average(x => x.SensorData.Temperature);

            // Profile arrays are flat and beam-major, with element index beam * NCells + cell,
            // while the getters take a one-based cell. For example, with 20 cells, beam 1 and cell
            // index 4 land at index 24 and are read with GetVelocity(1, 5).
            for (int beam = 0; beam < averageData.ProfileData.NBeams; beam++)
            {
                for (int cell = 0; cell < averageData.ProfileData.NCells; cell++)
                {
                    if (averageData.ProfileData.Velocity != null)
                    {
                        averageData.ProfileData.Velocity[beam * averageData.ProfileData.NCells + cell]
                            = toAverageData.Average(x => x.ProfileData.GetVelocity(beam, cell + 1).Value);
                    }

                    if (averageData.ProfileData.Amplitude != null)
                    {
                        // Convert.ToByte rounds the mean to the nearest whole number, with halves
                        // going to even; for example, amplitudes of 100 and 101 average to 100.5,
                        // which is stored as 100.
                        averageData.ProfileData.Amplitude[beam * averageData.ProfileData.NCells + cell]
                            = System.Convert.ToByte(toAverageData.Average(x => x.ProfileData.GetAmplitude(beam, cell + 1).Value));
                    }

                    if (averageData.ProfileData.Correlation != null)
                    {
                        averageData.ProfileData.Correlation[beam * averageData.ProfileData.NCells + cell]
                            = System.Convert.ToByte(toAverageData.Average(x => x.ProfileData.GetCorrelation(beam, cell + 1).Value));
                    }
                }
            }

            return averageData;
        }

        /// <summary>
        /// Creates the result file at resultfilePath, fills it from the stream, and on exit
        /// disposes the data set and reports progress 1, including when an exception is thrown.
        /// </summary>
        public static void Convert(FileStream fs, string resultfilePath, ProgressCallBack progressCallback = null, double compassOffsetInDeg = 0, double pressureOffsetInDbar = 0)
        {
            DataSet cdf = null;
            try
            {
                cdf = DataSet.Open(resultfilePath, ResourceOpenMode.Create);
                // Writes are batched; AverageAndFlushData commits them explicitly.
                cdf.IsAutocommitEnabled = false;

                cdf.SetConvention();
                cdf.AddHistory(DateTime.Now, "Created by Calsatra");

                //Temp data storage
                var tempDataDic = new Dictionary<Type, List<Object>>();

                tempDataDic.Add(typeof(AvgData), new List<object>());

                // Each parsed record is dispatched by its type; records of other types fall
                // through without effect.
                foreach (var data in Builder.DataEnumerableFrom(fs, 524288))
                {
                    TypeSwitch.Do(data,
                        TypeSwitch.Case<StringDataRecord>(x =>
                        {
                            //Search for config
                            if (x.Content.IndexOf("GETPLAN", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                // A text record containing GETPLAN carries the instrument plan.
                                // FirmwareVersion is set before the plan is parsed, and ZCELL=1
                                // anywhere in the text selects the z-cell variant passed to SetUp.
                                Helper.FirmwareVersion = new Version("2200.0");
                                var content = x.Content;
                                var config = new BBPConfigurationParser().ParseConfig(content);
                                var isZCell = content.IndexOf("ZCELL=1", StringComparison.OrdinalIgnoreCase) >= 0;
                                SetUp(cdf, config, isZCell);
                            }
                        }),
                        TypeSwitch.Case<AvgData>(x =>
                        {
                            //Get Average Data
                            tempDataDic[typeof(AvgData)].Add(x);
                        }));
                }

                // Fails before anything is appended when the stream held no averaged records.
                if (tempDataDic[typeof(AvgData)].Count == 0)
                {
                    throw new Exception("No data in file.");
                }

                // Only records whose sensor status reports active configuration 0 are flushed, and
                // the list keeps the stream order.
                AverageAndFlushData(cdf, tempDataDic[typeof(AvgData)].Select(x => x as AvgData).Where(x => x.SensorData.Status.ActiveConfiguration == 0).ToList(), progressCallback);
            }
            finally
            {
                cdf?.Dispose();

                progressCallback?.Invoke(1);
            }
        }
    }
}
