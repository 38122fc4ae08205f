/*
 * Converts a recorded AD2CP data file into Matlab, PD0 and/or CSV export files. RunExport streams
 * the records, buffers the data records by type, and writes a new numbered workspace each time the
 * buffered bytes pass a size limit at an ensemble boundary. FlushData and SplitAndFlushData do the
 * writing, and AverageAndFlushData can also write time-averaged copies of the average-mode records
 * to exporters that stay open for the whole run. The run stops reading at the first change of
 * instrument configuration string. Each run copies its options into instance fields, which
 * CalMaxDataFor3DVel reads, so those fields must be set before the size limit is computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Calsatra.Core.Common;
using Calsatra.Core.Data.AD2CP;
using Calsatra.Core.Data.AD2CP.Serializer;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.SeaConfig.Core.Export;
using CoordinateSystem = Calsatra.Core.Data.Models.CoordinateSystem;

namespace Calsatra.SeaConfig.Core.Service
{
    public class DataConversionService
    {
        /// <summary>
        /// Used only to note, at debug level, that a configuration string was found.
        /// </summary>
        private readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(typeof(DataConversionService));

        /// <summary>
        /// Bin buffer shared by every AverageAndFlushData call on this instance. It holds
        /// consecutive records with rising ensemble counters until the bin closes. It is cleared
        /// after each data-type group, so it is empty between calls.
        /// </summary>
        private List<AvgData> tempAverageData = new List<AvgData>();

        /// <summary>
        /// Copied from RunExport's argument at the start of each run. CalMaxDataFor3DVel reads it
        /// to halve the byte limit when velocities are transformed.
        /// </summary>
        private bool coordinateTrans;
        private bool use3DArrays;
        private bool compress;

        /// <summary>
        /// Builds output paths from the source file's base name. Files go into the given folder, or
        /// into the source file's own folder when no folder is given.
        /// </summary>
        internal class FilePathGenerator
        {
            private string folder;
            private string dataPathNameWithoutEx;

            internal FilePathGenerator(string folder, string sourceFilePath)
            {
                // Null or empty folder falls back to the directory of the source file, so output
                // lands next to the input.
                if (!string.IsNullOrEmpty(folder))
                {
                    this.folder = folder;
                }
                else
                {
                    this.folder = Path.GetDirectoryName(sourceFilePath);
                }

                dataPathNameWithoutEx = Path.GetFileNameWithoutExtension(sourceFilePath);
            }

            /// <summary>
            /// Base name + tag, an optional "_index" suffix and the extension. For source
            /// "run.ad2cp", GenPath() gives "run.mat" and GenPath(2, "csv", "A0") gives
            /// "runA0_2.csv". Index 0 means no suffix.
            /// </summary>
            internal string GenPath(int index = 0, string extension = "mat", string tag = "")
            {
                string fileName = dataPathNameWithoutEx + tag;
                if (index != 0)
                {
                    fileName += "_" + index;
                }

                fileName += "." + extension;

                return Path.Combine(folder, fileName);
            }

            /// <summary>
            /// Same as GenPath but inserts "_avgd" after the tag. For source "run.ad2cp",
            /// GenAvgPath(0, "csv", "A1") gives "runA1_avgd.csv".
            /// </summary>
            internal string GenAvgPath(int index = 0, string extension = "mat", string tag = "")
            {
                string fileName = dataPathNameWithoutEx + tag + "_avgd";
                if (index != 0)
                {
                    fileName += "_" + index;
                }

                fileName += "." + extension;

                return Path.Combine(folder, fileName);
            }
        }

        /// <summary>
        /// Entry logic for converting AD2CP data file to local workspace.
        /// </summary>
        /// <param name="format">Export format</param>
        /// <param name="sourceFilePath">AD2CP data file path</param>
        /// <param name="targetSaveFolder">Target workspace folder</param>
        /// <param name="config">Active configuration</param>
        /// <param name="outputAveragedData">Output averaged data</param>
        /// <param name="coordinateTrans">Coordinate transformation
        /// Transform velocity to Earth/Inst coordinates.
        /// </param>
        /// <param name="use3DArrays">
        /// Use 3-D arrays in the Matlab export.
        /// </param>
        public Task<int> RunExport(
            ExportFormat format,
            string sourceFilePath,
            string targetSaveFolder,
            object config, 
            bool outputAveragedData,
            bool coordinateTrans,
            bool use3DArrays,
            bool compress,
            int maxFileSizeScaleFactor, 
            string separator, 
            CoordinateSystem csvCoordinateSystem,
            CancellationToken cancellationToken,
            IProgress<double> progress)
        {
            // The whole conversion runs inside one task. Its result is dataIndex, the number of
            // data records buffered since the last workspace split, or since the start if no split
            // happened.
            return Task.Factory.StartNew(() =>
            {
                    // Options go into instance fields, overwriting those of any earlier run.
                    // coordinateTrans must be set here, before CalMaxDataFor3DVel reads it below.
                    this.use3DArrays = use3DArrays;
                    this.compress = compress;
                    this.maxFileSizeScaleFactor = maxFileSizeScaleFactor;
                    this.coordinateTrans = coordinateTrans;

                    this.separator = separator;
                    this.csvCoordinateSystem = csvCoordinateSystem;

                    // The file length is the denominator of the percentage progress, which is
                    // computed from the stream position.
                    var fileInfo = new FileInfo(sourceFilePath);
                    var fileLen = fileInfo.Length;
                    var fileGen = new FilePathGenerator(targetSaveFolder, sourceFilePath);

                    // dataIndex counts buffered data records, processedBytes sums their raw sizes
                    // since the last split, and wsIndex numbers the split workspaces starting from
                    // 1.
                    int dataIndex = 0;
                    long processedBytes = 0L;
                    int wsIndex = 0;
                    string stringConfiguration = "";
                    // Counters start at uint.MaxValue so the first record of each kind compares as
                    // lower and counts as the start of a new ensemble.
                    uint avgEnsembleCounter = uint.MaxValue;
                    uint burstEnsembleCounter = uint.MaxValue;
                    uint bottomTrackEnsembleCounter = uint.MaxValue;
                    uint processedWaveCounter = uint.MaxValue;
                    var multiconfig = false;

                    // The byte limit per workspace is a percentage of CalMaxDataFor3DVel. The
                    // multiply happens in long to avoid int overflow. For example, without
                    // coordinate transform and a factor of 50: 536870911 * 50 / 100 = 268435455
                    // bytes.
                    var maxDataLength= (long)CalMaxDataFor3DVel(config as BBPConfiguration) * maxFileSizeScaleFactor / 100;

                    // One buffer list per exported record type. Records of any other type are
                    // never buffered. FlushData appends the lists in the dictionary's enumeration
                    // order.
                    var tempDataDic = new Dictionary<Type, List<object>>();
                    tempDataDic.Add(typeof(AvgData), new List<object>());
                    tempDataDic.Add(typeof(BurstData), new List<object>());
                    tempDataDic.Add(typeof(BottomTrackData), new List<object>());
                    tempDataDic.Add(typeof(RawEchoSounderData), new List<object>());
                    tempDataDic.Add(typeof(ProcessedWaveData), new List<object>());

                    // Opened read-only. Its Position drives the progress percentage, and it is
                    // disposed after the last workspace is written.
                    var fs = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read);

                    MatlabExporter avgMex = null;
                    bool avgMexPending = false;
                    Pd0Exporter avgPex = null;
                    Dictionary<string, CsvExporter> avgcex = null;

                    // The averaged exporters are created once and reused across all workspaces.
                    // This gives one averaged file per format (and per configuration for CSV)
                    // instead of one per workspace. Their final flush happens after the loop.
                    if (outputAveragedData)
                    {
                        var avgDataPath = fileGen.GenAvgPath();
                        if (format.HasFlag(ExportFormat.Matlab))
                        {
                            avgMex = new MatlabExporter(avgDataPath, config, coordinateTrans, use3DArrays, compress);
                        }
                        if (format.HasFlag(ExportFormat.Pd0))
                        {
                            avgPex = new Pd0Exporter(Path.ChangeExtension(avgDataPath, "pd0"));
                            avgPex.SetConfig(config);
                        }
                        if (format.HasFlag(ExportFormat.Csv))
                        {
                            // Averaged CSV output is split only by active configuration 0 and 1.
                            // The ";" passed here is replaced by the Separator property set just
                            // below.
                            avgcex = new Dictionary<string, CsvExporter>
                            {
                                { "A0", new CsvExporter(fileGen.GenAvgPath(0,"csv","A0"), ";") },
                                { "A1", new CsvExporter(fileGen.GenAvgPath(0,"csv","A1"), ";") },
                            };
                            foreach (var exporter in avgcex.Values)
                            {
                                exporter.Separator = separator;
                                exporter.CoordSystem = csvCoordinateSystem;
                                exporter.SetConfig(config);
                            }
                        }
                    }

                    // Records are pulled lazily from the stream as the loop advances.
                    var enumerableData = Builder.DataEnumerableFrom(fs, 524288);

                    foreach (var d in enumerableData)
                    {
                        // Progress is reported every 300 buffered records as a whole percentage of
                        // bytes read. dataIndex restarts at each split, so the spacing restarts
                        // too.
                        if (dataIndex % 300 == 0)
                        {
                            progress.Report(System.Math.Round(100.0 * fs.Position / fileLen, 0));
                        }

                        // Throwing here ends the task as canceled, so no further files are written
                        // for this run.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                        }

                        bool newAvgEnsemble = false;
                        bool newBurstEnsemble = false;
                        bool newBottomTrackEnsemble = false;
                        bool newRawEchoSounderEnsemble = false;

                        // This first pass only classifies the record: it detects configuration
                        // changes and ensemble starts. Buffering happens in a second pass after
                        // the split check, so a record that opens a new ensemble goes into the
                        // next workspace, not the one being written.
                        TypeSwitch.Do(
                            d,
                            TypeSwitch.Case((StringDataRecord x) => {
                                var s = x; 
                                // Lines starting with the clock, record-status and power commands
                                // are removed. Two configuration strings that differ only in those
                                // lines then compare as equal. Trailing CR, LF and NUL are trimmed
                                // for the same reason.
                                string configStr = string.Join("\n",
                                    s.Content.Split('\n').Where(line => 
                                        !line.StartsWith("GETCLOCKSTR,") && 
                                        !line.StartsWith("RECSTAT,") &&
                                        !line.StartsWith("GETPWR,") &&
                                        !line.StartsWith("READPWR,")
                                    )
                                );

                                configStr = configStr.TrimEnd('\r', '\n', '\0');
                                // Config String
                                if (s.RawData.Type.Equals(DataBlockTypes.Ad2cpString))
                                {
                                    if (s.RawData[0] == 16 || // settings
                                        s.RawData[0] == 18 || // readsettings
                                        s.RawData[0] == 17)   // GETUSERADJK
                                    {
                                        // The first configuration string is only stored. Any later
                                        // one that differs, ignoring case, marks the file as
                                        // multi-configuration.
                                        if (!string.IsNullOrEmpty(stringConfiguration) &&
                                            !stringConfiguration.Equals(configStr, StringComparison.OrdinalIgnoreCase))
                                        {
                                            multiconfig = true;
                                        }
                                        stringConfiguration = configStr;
                                        log.DebugFormat("Config found");
                                    }
                                }
                            }),
                            TypeSwitch.Case((AvgData x) =>
                            {
                                // new EnsembleCounter
                                newAvgEnsemble = x.SensorData.EnsembleCounter < avgEnsembleCounter;
                                // The comparison above flags a record whose counter is below the
                                // previous one. For example, 12 followed by 1 marks a new
                                // ensemble, while 1 followed by 2 does not. The counter is stored
                                // for the next comparison.
                                avgEnsembleCounter = x.SensorData.EnsembleCounter;
                            }),
                            TypeSwitch.Case((BurstData x) =>
                            {
                                // new EnsembleCounter
                                newBurstEnsemble = x.SensorData.EnsembleCounter < burstEnsembleCounter;
                                // Same rule as for average records, applied to burst ensemble
                                // counters.
                                burstEnsembleCounter = x.SensorData.EnsembleCounter;
                            }),
                            TypeSwitch.Case((BottomTrackData x) =>
                            {
                                // new EnsembleCounter
                                newBottomTrackEnsemble = x.EnsembleCounter < bottomTrackEnsembleCounter;
                                // Same rule, using the bottom-track record's own EnsembleCounter.
                                bottomTrackEnsembleCounter = x.EnsembleCounter;
                            }),
                            TypeSwitch.Case((ProcessedWaveData x) =>
                            {
                                // new WaveCounter
                                newBottomTrackEnsemble = x.WaveCounter < processedWaveCounter;
                                // A lower wave counter sets the bottom-track flag, so it can
                                // trigger a split just like a new bottom-track ensemble.
                                processedWaveCounter = x.WaveCounter;
                            }),
                            TypeSwitch.Case((RawEchoSounderData x) =>
                            {
                                // new EnsembleCounter
                                newRawEchoSounderEnsemble = true;
                            })
                        );

                        // Reading stops at the first configuration change. Everything buffered so
                        // far is still written below, and the exception is raised only after that.
                        if(multiconfig == true)
                        {
                            break;
                        }

                        // New ensemble
                        if (processedBytes != 0 && processedBytes > maxDataLength &&
                            (newAvgEnsemble || newBurstEnsemble || newBottomTrackEnsemble || newRawEchoSounderEnsemble))
                        {
                            // A split needs both more than maxDataLength buffered bytes and a
                            // record that starts a new ensemble, so an ensemble is not cut across
                            // two workspaces. Counters reset here; the buffers are cleared after
                            // writing.
                            wsIndex++;
                            processedBytes = 0;
                            dataIndex = 0;
                            if (format.HasFlag(ExportFormat.Matlab))
                            {
                                // Negative progress values tell the listener which format is being
                                // written (-1 Matlab, -2 PD0, -3 CSV). They are not percentages.
                                progress.Report(-1);// Matlab
                                // Each workspace gets a fresh Matlab exporter. FlushData appends
                                // every buffered record and flushes it into
                                // "<name>_<wsIndex>.mat".
                                FlushData(tempDataDic, new MatlabExporter(fileGen.GenPath(wsIndex), config, coordinateTrans, use3DArrays, compress));
                            }

                            if (format.HasFlag(ExportFormat.Pd0))
                            {
                                progress.Report(-2);// Pd0
                                // The PD0 file uses the same numbered base name with a "pd0"
                                // extension.
                                var pex = new Pd0Exporter(fileGen.GenPath(wsIndex, "pd0"));
                                pex.SetConfig(config);
                                FlushData(tempDataDic, pex);
                            }

                            if (format.HasFlag(ExportFormat.Csv))
                            {
                                progress.Report(-3);// Csv
                                // Twelve CSV files per workspace, keyed by tag. SplitAndFlushData
                                // routes average and burst records to them by subtype and active
                                // configuration, then flushes every one of them.
                                var cex = new Dictionary<string, CsvExporter>
                                {
                                    { "A0", new CsvExporter(fileGen.GenPath(wsIndex,"csv","A0"), ";") },
                                    { "A1", new CsvExporter(fileGen.GenPath(wsIndex,"csv","A1"), ";") },
                                    { "IA0", new CsvExporter(fileGen.GenPath(wsIndex,"csv","IA0"), ";") },
                                    { "IA1", new CsvExporter(fileGen.GenPath(wsIndex,"csv","IA1"), ";") },
                                    { "B0", new CsvExporter(fileGen.GenPath(wsIndex,"csv","B0"), ";") },
                                    { "B1", new CsvExporter(fileGen.GenPath(wsIndex,"csv","B1"), ";") },
                                    { "IB0", new CsvExporter(fileGen.GenPath(wsIndex,"csv","IB0"), ";") },
                                    { "IB1", new CsvExporter(fileGen.GenPath(wsIndex,"csv","IB1"), ";") },
                                    { "RAA0", new CsvExporter(fileGen.GenPath(wsIndex,"csv","RAA0"), ";") },
                                    { "RAA1", new CsvExporter(fileGen.GenPath(wsIndex,"csv","RAA1"), ";") },
                                    { "RAB0", new CsvExporter(fileGen.GenPath(wsIndex,"csv","RAB0"), ";") },
                                    { "RAB1", new CsvExporter(fileGen.GenPath(wsIndex,"csv","RAB1"), ";") },
                                };
                                foreach(var exporter in cex.Values)
                                {
                                    exporter.Separator = separator;
                                    exporter.CoordSystem = csvCoordinateSystem;
                                    exporter.SetConfig(config);
                                }
                                SplitAndFlushData(tempDataDic, cex);
                            }

                            // Averaging covers only average records, one pass per active
                            // configuration (0 and 1). finalFlush is false, so the shared averaged
                            // exporters stay open. avgMexPending records that the Matlab one still
                            // owes a flush at the end.
                            if (outputAveragedData && tempDataDic[typeof(AvgData)].Count != 0)
                            {
                                if (format.HasFlag(ExportFormat.Matlab))
                                {
                                    progress.Report(-1);// Matlab
                                    AverageAndFlushData(tempDataDic[typeof(AvgData)].Select(x => x as AvgData).Where(x => x.SensorData.Status.ActiveConfiguration == 0).ToList(),
                                        avgMex, false);
                                    AverageAndFlushData(tempDataDic[typeof(AvgData)].Select(x => x as AvgData).Where(x => x.SensorData.Status.ActiveConfiguration == 1).ToList(),
                                        avgMex, false);
                                    avgMexPending = true;
                                }
                                if (format.HasFlag(ExportFormat.Pd0))
                                {
                                    progress.Report(-2);// Pd0
                                    // Averaged PD0 output receives configuration 0 records only.
                                    AverageAndFlushData(tempDataDic[typeof(AvgData)].Select(x => x as AvgData).Where(x => x.SensorData.Status.ActiveConfiguration == 0).ToList(),
                                        avgPex,false);
                                }
                                if (format.HasFlag(ExportFormat.Csv))
                                {
                                    progress.Report(-3);// Csv
                                    AverageAndFlushData(tempDataDic[typeof(AvgData)].Select(x => x as AvgData).Where(x => x.SensorData.Status.ActiveConfiguration == 0).ToList(),
                                        avgcex["A0"], false);
                                    AverageAndFlushData(tempDataDic[typeof(AvgData)].Select(x => x as AvgData).Where(x => x.SensorData.Status.ActiveConfiguration == 1).ToList(),
                                        avgcex["A1"], false);
                                }
                            }

                            // The buffers are emptied once written, so the next workspace starts
                            // with only the record about to be added.
                            foreach (var tempData in tempDataDic)
                            {
                                tempData.Value.Clear();
                            }

                        }

                        // Size is counted after the split check, so the record that opened a new
                        // workspace counts toward that workspace's limit.
                        processedBytes += (long)d.RawData.Size;

                        // Only these five types are buffered and counted. String records and any
                        // other type add to processedBytes but are not written.
                        TypeSwitch.Do(
                            d,
                            TypeSwitch.Case((AvgData x) => { tempDataDic[typeof(AvgData)].Add(x); dataIndex++; }),
                            TypeSwitch.Case((BurstData x) => { tempDataDic[typeof(BurstData)].Add(x); dataIndex++; }),
                            TypeSwitch.Case((BottomTrackData x) => { tempDataDic[typeof(BottomTrackData)].Add(x); dataIndex++; }),
                            TypeSwitch.Case((ProcessedWaveData x) => { tempDataDic[typeof(ProcessedWaveData)].Add(x); dataIndex++; }),
                            TypeSwitch.Case((RawEchoSounderData x) => { tempDataDic[typeof(RawEchoSounderData)].Add(x); dataIndex++; }));
                    }

                    // Whatever remains buffered becomes the final workspace. This includes the
                    // records read before a configuration-change break.
                    if (tempDataDic.Any(kvp => kvp.Value.Count != 0))
                    {
                        var matlabPath = fileGen.GenPath();
                        wsIndex++;

                        // An unsplit file under the limit gets the plain name "run.mat". Otherwise
                        // the index is appended; after two earlier splits wsIndex is 3, giving
                        // "run_3.mat". CSV names below always carry the index, such as
                        // "runA0_1.csv".
                        if (processedBytes > maxDataLength || wsIndex > 1)
                        {
                            matlabPath = fileGen.GenPath(wsIndex);
                        }

                        if (format.HasFlag(ExportFormat.Matlab))
                        {
                            progress.Report(-1);// Matlab
                            FlushData(tempDataDic, new MatlabExporter(matlabPath, config, coordinateTrans, use3DArrays, compress));
                        }

                        if (format.HasFlag(ExportFormat.Pd0))
                        {
                            progress.Report(-2);// Pd0
                            // The PD0 path follows whichever Matlab path was chosen, with the
                            // extension swapped.
                            var pex = new Pd0Exporter(Path.ChangeExtension(matlabPath, "pd0"));
                            pex.SetConfig(config);
                            FlushData(tempDataDic, pex);
                        }

                        if (format.HasFlag(ExportFormat.Csv))
                        {
                            progress.Report(-3);// Csv
                            var cex = new Dictionary<string, CsvExporter>
                            {
                                { "A0", new CsvExporter(fileGen.GenPath(wsIndex,"csv","A0"), ";") },
                                { "A1", new CsvExporter(fileGen.GenPath(wsIndex,"csv","A1"), ";") },
                                { "IA0", new CsvExporter(fileGen.GenPath(wsIndex,"csv","IA0"), ";") },
                                { "IA1", new CsvExporter(fileGen.GenPath(wsIndex,"csv","IA1"), ";") },
                                { "B0", new CsvExporter(fileGen.GenPath(wsIndex,"csv","B0"), ";") },
                                { "B1", new CsvExporter(fileGen.GenPath(wsIndex,"csv","B1"), ";") },
                                { "IB0", new CsvExporter(fileGen.GenPath(wsIndex,"csv","IB0"), ";") },
                                { "IB1", new CsvExporter(fileGen.GenPath(wsIndex,"csv","IB1"), ";") },
                                { "RAA0", new CsvExporter(fileGen.GenPath(wsIndex,"csv","RAA0"), ";") },
                                { "RAA1", new CsvExporter(fileGen.GenPath(wsIndex,"csv","RAA1"), ";") },
                                { "RAB0", new CsvExporter(fileGen.GenPath(wsIndex,"csv","RAB0"), ";") },
                                { "RAB1", new CsvExporter(fileGen.GenPath(wsIndex,"csv","RAB1"), ";") },
                            };
                            foreach (var exporter in cex.Values)
                            {
                                exporter.Separator = separator;
                                exporter.CoordSystem = csvCoordinateSystem;
                                exporter.SetConfig(config);
                            }
                            SplitAndFlushData(tempDataDic, cex);
                        }

                        // The last averaged pass uses finalFlush for the final call per format.
                        // For Matlab, the configuration 1 call flushes, which is why avgMexPending
                        // is cleared afterwards.
                        if (outputAveragedData && tempDataDic[typeof(AvgData)].Count != 0)
                        {
                            if (format.HasFlag(ExportFormat.Matlab))
                            {
                                progress.Report(-1);// Matlab
                                AverageAndFlushData(tempDataDic[typeof(AvgData)].Select(x => x as AvgData).Where(x => x.SensorData.Status.ActiveConfiguration == 0).ToList(),
                                    avgMex, false);
                                AverageAndFlushData(tempDataDic[typeof(AvgData)].Select(x => x as AvgData).Where(x => x.SensorData.Status.ActiveConfiguration == 1).ToList(),
                                    avgMex);
                                avgMexPending = false;
                            }
                            if (format.HasFlag(ExportFormat.Pd0))
                            {
                                progress.Report(-2);// Pd0
                                AverageAndFlushData(tempDataDic[typeof(AvgData)].Select(x => x as AvgData).Where(x => x.SensorData.Status.ActiveConfiguration == 0).ToList(),
                                    avgPex);
                            }
                            if (format.HasFlag(ExportFormat.Csv))
                            {
                                progress.Report(-3);// Csv
                                AverageAndFlushData(tempDataDic[typeof(AvgData)].Select(x => x as AvgData).Where(x => x.SensorData.Status.ActiveConfiguration == 0).ToList(),
                                    avgcex["A0"]);
                                AverageAndFlushData(tempDataDic[typeof(AvgData)].Select(x => x as AvgData).Where(x => x.SensorData.Status.ActiveConfiguration == 1).ToList(),
                                    avgcex["A1"]);
                            }
                        }

                        // 95 is reported only when a final workspace was written.
                        progress.Report(95);
                    }

                    foreach (var tempData in tempDataDic)
                    {
                        tempData.Value.Clear();
                    }

                    progress.Report(100);

                    // The stream is released before the closing flushes. The averaged Matlab
                    // exporter is flushed only if its last write came from a split. The averaged
                    // PD0 and CSV exporters are flushed here whenever they exist.
                    fs.Dispose();
                    if (avgMex != null && avgMexPending) avgMex.Flush();
                    if (avgPex != null) avgPex.Flush();
                    if (avgcex != null)
                    {
                        avgcex["A0"].Flush();
                        avgcex["A1"].Flush();
                    }

                    // This check runs after all output is written, so the files converted up to
                    // the configuration change stay on disk and the task faults with this message.
                    if (multiconfig == true)
                    {
                        throw new Exception("Conversion aborted. File contains data for multiple configurations.");
                    }
                    // After any split, the record that triggered it is buffered at once, so
                    // dataIndex is zero only when no data record was ever buffered.
                    if (dataIndex == 0)
                    {
                        throw new Exception("No data in file.");
                    }
                    return dataIndex;
                }
            );
        }

        /// <summary>
        /// Circular mean in degrees: each angle becomes a unit vector, and the summed components
        /// give the mean direction. For 350 and 10 the result is 0, not the arithmetic 180. The
        /// result lies in -180 to 180, and an empty array gives NaN.
        /// </summary>
        private double MeanAngle(double[] angles)
        {
            double x = angles.Sum(a => Math.Cos(a * Math.PI / 180)) / angles.Length;
            double y = angles.Sum(a => Math.Sin(a * Math.PI / 180)) / angles.Length;
            return Math.Atan2(y, x) * 180 / Math.PI;
        }
        
        /// <summary>
        /// The first record is cloned as a template and its averaged fields are overwritten. Any
        /// field not handled here keeps the first record's value. The list must not be empty, since
        /// First throws on an empty list.
        /// </summary>
        private AvgData AverageData(List<AvgData> toAverageData)
        {

            AvgData data = (AvgData)toAverageData.First().Clone();

            data.ProfileData.AmbiguityVelocity = toAverageData.Average(d => d.ProfileData.AmbiguityVelocity);
            // Error flags from every record are combined into the template's error with AddFlag
            // and written back after each step, so the average carries any flag raised in the bin.
            for (int i = 0; i < toAverageData.Count; i++)
            {
                var error = data.ProfileData.Error;
                error.Error = error.Error.AddFlag(toAverageData[i].ProfileData.Error.Error);
                data.ProfileData.Error = error;
            };

            // Vector sensors are averaged per axis only when the template has them. Every record
            // in the bin is then read at the same indices.
            if (data.SensorData.Acceleration != null)
            {
                data.SensorData.Acceleration[0] = toAverageData.Average(x => x.SensorData.Acceleration[0]);
                data.SensorData.Acceleration[1] = toAverageData.Average(x => x.SensorData.Acceleration[1]);
                data.SensorData.Acceleration[2] = toAverageData.Average(x => x.SensorData.Acceleration[2]);
            }

            if (data.SensorData.MagneticFlux != null)
            {
                data.SensorData.MagneticFlux[0] = toAverageData.Average(x => x.SensorData.MagneticFlux[0]);
                data.SensorData.MagneticFlux[1] = toAverageData.Average(x => x.SensorData.MagneticFlux[1]);
                data.SensorData.MagneticFlux[2] = toAverageData.Average(x => x.SensorData.MagneticFlux[2]);
            }

            data.SensorData.Heading = (float)MeanAngle(toAverageData.Select(x => (double)x.SensorData.Heading.Value).ToArray());

            // A circular mean can be negative. Adding 360 moves heading into 0 to 360, so -10
            // becomes 350. Pitch and roll keep the signed range.
            if (data.SensorData.Heading < 0)
            {
                data.SensorData.Heading += 360;
            }

            data.SensorData.Pitch = (float)MeanAngle(toAverageData.Select(x => (double)x.SensorData.Pitch.Value).ToArray());
            data.SensorData.Roll = (float)MeanAngle(toAverageData.Select(x => (double)x.SensorData.Roll.Value).ToArray());
            data.SensorData.Pressure = toAverageData.Average(x => x.SensorData.Pressure);
            data.SensorData.SoundSpeed = toAverageData.Average(x => x.SensorData.SoundSpeed);
            data.SensorData.Temperature = toAverageData.Average(x => x.SensorData.Temperature);

            // Profile arrays are flat and beam-major at index beam * NCells + cell, while the
            // getters take a 1-based cell. With NCells 20, beam 2 and cell 5, slot 45 is filled
            // from GetVelocity(2, 6).
            for (int beam = 0; beam < data.ProfileData.NBeams; beam++)
            {
                for (int cell = 0; cell < data.ProfileData.NCells; cell++)
                {
                    if (data.ProfileData.Velocity != null)
                    {
                        data.ProfileData.Velocity[beam * data.ProfileData.NCells + cell] = toAverageData.Average(x => x.ProfileData.GetVelocity(beam, cell + 1).Value);
                    }
                    if (data.ProfileData.Amplitude != null)
                    {
                        // Amplitude and correlation are averaged as int and converted back to
                        // byte. Convert.ToByte rounds to nearest with ties to even, so 100 and 101
                        // average to 100.5 and store 100.
                        data.ProfileData.Amplitude[beam * data.ProfileData.NCells + cell] = Convert.ToByte(toAverageData.Average(x => (int)x.ProfileData.GetAmplitude(beam, cell + 1).Value));
                    }
                    if (data.ProfileData.Correlation != null)
                    {
                        data.ProfileData.Correlation[beam * data.ProfileData.NCells + cell] = Convert.ToByte(toAverageData.Average(x => (int)x.ProfileData.GetCorrelation(beam, cell + 1).Value));
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Appends every buffered record of every type to one exporter, then flushes once. The
        /// exporter decides what to do with each record type.
        /// </summary>
        private void FlushData(Dictionary<Type, List<object>> dataDic, IExporter exporter)
        {
            foreach (var kvp in dataDic)
            {
                foreach (var data in kvp.Value)
                {
                    exporter.AppendData(data);
                }
            }

            exporter.Flush();
        }

        /// <summary>
        /// Routes records to CSV files by subtype and active configuration, where any value other
        /// than 1 goes to the "0" file. Average and burst records of other subtypes, and all other
        /// record types, are not written to CSV. Every exporter is flushed, even one that received
        /// nothing.
        /// </summary>
        private void SplitAndFlushData(Dictionary<Type, List<object>> dataDic, Dictionary<string, CsvExporter> csvExporterDic)
        {
            foreach (var kvp in dataDic)
            {
                if (kvp.Key == typeof(AvgData))
                {
                    foreach (var data in kvp.Value)
                    {
                        if (((AvgData)data).RawData.Type.SubType == DataBlockTypes.Ad2cpInterleavedBeam5AverageV3.SubType)
                        {
                            if(((AvgData)data).SensorData.Status.ActiveConfiguration == 1)
                            {
                                csvExporterDic["IA1"].AppendData(data);
                            }
                            else
                            {
                                csvExporterDic["IA0"].AppendData(data);
                            }
                        }
                        else if (((AvgData)data).RawData.Type.SubType == DataBlockTypes.Ad2cpAverageV3.SubType)
                        {
                            if (((AvgData)data).SensorData.Status.ActiveConfiguration == 1)
                            {
                                csvExporterDic["A1"].AppendData(data);
                            }
                            else
                            {
                                csvExporterDic["A0"].AppendData(data);
                            }
                        }
                        else if (((AvgData)data).RawData.Type.SubType == DataBlockTypes.Ad2cpAverageAltimeterRaw.SubType)
                        {
                            if (((AvgData)data).SensorData.Status.ActiveConfiguration == 1)
                            {
                                csvExporterDic["RAA1"].AppendData(data);
                            }
                            else
                            {
                                csvExporterDic["RAA0"].AppendData(data);

                            }
                        }
                    }
                }
                if (kvp.Key == typeof(BurstData))
                {
                    foreach (var data in kvp.Value)
                    {
                        if (((BurstData)data).RawData.Type.SubType == DataBlockTypes.Ad2cpInterleavedBeam5BurstV3.SubType)
                        {
                            if (((BurstData)data).SensorData.Status.ActiveConfiguration == 1)
                            {
                                csvExporterDic["IB1"].AppendData(data);
                            }
                            else
                            {
                                csvExporterDic["IB0"].AppendData(data);
                            }
                        }
                        else if (((BurstData)data).RawData.Type.SubType == DataBlockTypes.Ad2cpBurstV3.SubType)
                        {
                            if (((BurstData)data).SensorData.Status.ActiveConfiguration == 1)
                            {
                                csvExporterDic["B1"].AppendData(data);
                            }
                            else
                            {
                                csvExporterDic["B0"].AppendData(data);
                            }
                        }
                        else if (((BurstData)data).RawData.Type.SubType == DataBlockTypes.Ad2cpBurstAltimeterRaw.SubType)
                        {
                            if (((BurstData)data).SensorData.Status.ActiveConfiguration == 1)
                            {
                                csvExporterDic["RAB1"].AppendData(data);
                            }
                            else
                            {
                                csvExporterDic["RAB0"].AppendData(data);

                            }
                        }
                    }
                }
            }

            foreach (var exporter in csvExporterDic.Values)
            {
                exporter.Flush();
            }
        }

        /// <summary>
        /// Groups records by ProfileData active configuration, then by subtype. Within each group,
        /// a run of rising ensemble counters forms one bin, which becomes a single averaged record.
        /// Counters 1, 2, 3, 1, 2 give bins [1, 2, 3] and [1, 2], so two records are written. Bins
        /// do not carry over between calls, so a bin spanning a workspace split is averaged in two
        /// parts.
        /// </summary>
        private void AverageAndFlushData(List<AvgData> dl, IExporter exporter, bool finalFlush = true)
        {
            // Classify data based on In,Out chanel
            var chanelData = new Dictionary<int, List<AvgData>>();
            foreach(var data in dl)
            {
                if (!chanelData.ContainsKey(data.ProfileData.Status.ActiveConfiguration))
                {
                    chanelData.Add(data.ProfileData.Status.ActiveConfiguration, new List<AvgData>());
                }
                chanelData[data.ProfileData.Status.ActiveConfiguration].Add(data);
            }

            // Classify data based on data type
            foreach (var kvp in chanelData)
            {
                var typeData = new Dictionary<int, List<AvgData>>();
                foreach (var data in kvp.Value) 
                {
                    ushort dataType = data.RawData.Type.SubType;
                    if (!typeData.ContainsKey(dataType))
                    {
                        typeData.Add(dataType, new List<AvgData>());
                    }
                    typeData[dataType].Add(data);
                }

                foreach (var dataSameChannel in typeData)
                {
                    var lastData = dataSameChannel.Value;
                    AvgData lastBin = null;
                    foreach (var data in lastData)
                    {
                        if (lastBin != null)
                        {
                            // bin still open
                            if (data.ProfileData.EnsembleCounter > lastBin.ProfileData.EnsembleCounter)
                            {
                                tempAverageData.Add(data);
                            }
                            // bin closed, start new bin
                            else
                            {
                                // compute and return average from bin
                                if (tempAverageData.Count != 0)
                                {
                                    // The closed bin is averaged and written before the current
                                    // record starts the next bin.
                                    exporter.AppendData(AverageData(tempAverageData));
                                }
                                // start new bin for new element
                                tempAverageData.Clear();
                                tempAverageData.Add(data);
                            }
                        }
                        // first iteration, add to empty bin
                        else
                        {
                            tempAverageData.Add(data);
                        }

                        lastBin = data;
                    }

                    // The bin still open at the end of a group is averaged here. Clearing leaves
                    // the shared buffer empty for the next group and the next call.
                    if (tempAverageData.Count != 0)
                    {
                        exporter.AppendData(AverageData(tempAverageData));
                        tempAverageData.Clear();
                    }
                }
            }
            // With finalFlush false, the caller can append more groups to the same exporter before
            // flushing it.
            if (finalFlush)
            {
                exporter.Flush();
            }
        }

        /// <summary>
        /// Gives int.MaxValue divided by 4-byte floats, halved again when coordinateTrans is set:
        /// 536870911 bytes, or 268435455 with the transform. It reads the field, so RunExport must
        /// set coordinateTrans first.
        /// </summary>
        private uint CalMaxDataFor3DVel(BBPConfiguration configuration)
        {
            int max = int.MaxValue;
            int floatLen = 4;
            int coordinateRatio = coordinateTrans ? 2 : 1;

            return (uint)(max / (floatLen * coordinateRatio));
        }

        /// <summary>
        /// Percentage applied to the byte limit, overwritten at the start of each run.
        /// </summary>
        private int maxFileSizeScaleFactor = 100;

        /// <summary>
        /// Default CSV separator and coordinate system. Both are overwritten at the start of each
        /// run and applied to every CSV exporter.
        /// </summary>
        private string separator = ";";
        private CoordinateSystem csvCoordinateSystem = CoordinateSystem.XYZ;
    }
}
