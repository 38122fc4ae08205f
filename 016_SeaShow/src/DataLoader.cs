/*
 * Polls a folder of instrument data files and decodes each raw file, and its processed file of the
 * same name, from the byte where the previous read stopped. Each file keeps its own FileState: a
 * chunk decoder, a read position, the three config chunks, the PdConfig built from them and the
 * licence verdict. Records are deserialized into per-type time series only after a file's config
 * is complete and licensed. While updating, wave bursts from a licensed raw file are also handed
 * to the wave processor. Start loads the existing data silently, then a timer calls Update, which
 * raises the handlers registered for each record type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Calsatra.Common;
using Calsatra.Common.Chunk;
using Calsatra.Convert.Pd;
using Calsatra.Core.Common;
using Calsatra.DataModels.Pd;
using Calsatra.SeaShow.GUI.Export;
using log4net;
using PdConfig = Calsatra.Core.Data.Pd.Models.PdConfig;

namespace Calsatra.SeaShow.GUI
{
    /// <summary>
    /// Reads the instrument's data files (data_*.wpr, and the wave results data_*.wpb) in the data folder:
    /// decodes their Pd chunks into the data models, keeps them as time series, checks the instrument's licence,
    /// hands the wave bursts to the wave processing, and reports new records to the registered handlers.
    /// </summary>
    public class DataLoader : IDisposable
    {
        private const byte SyncId = 0xA5;
        /// <summary>
        /// ReadFile reads in blocks of half this size (4096 bytes) and passes the same size to each
        /// decoder.
        /// </summary>
        private const int BufferSize = 8192;
        /// <summary>
        /// A file that throws IOException is requeued while its try count stays below MaxTries,
        /// with a RetryDelay sleep before each requeue.
        /// </summary>
        private const int MaxTries = 5;
        private const int RetryDelay = 100; // ms

        private static readonly ILog log = LogManager.GetLogger(typeof(DataLoader));

        /// <summary>
        /// Each of these types is passed to the decoder with a null length, and ProcessChunk has a
        /// case for every one of them.
        /// </summary>
        private static readonly byte[] KnownChunks =
        {
            (byte)PdDataTypes.UserConfig, (byte)PdDataTypes.HeadConfig, (byte)PdDataTypes.HardwareConfig,
            (byte)PdDataTypes.AWACProfile, (byte)PdDataTypes.AQPProfiler_3Beams, (byte)PdDataTypes.AQPProfiler_2Beams,
            (byte)PdDataTypes.AQPProfiler_1Beams, (byte)PdDataTypes.WaveHeader, (byte)PdDataTypes.WaveData,
            (byte)PdDataTypes.WaveDataSparse, (byte)PdDataTypes.WaveEstimates, (byte)PdDataTypes.WaveSpectrum,
            (byte)PdDataTypes.WaveFourierCoef
        };

        private readonly string baseFolder;
        private readonly PathManager paths;
        private readonly object readLock = new object();
        /// <summary>
        /// Maps a record type to its boxed TimeSeries&lt;T&gt;. The map is guarded by locking the
        /// dictionary itself; each series' contents are guarded by that series' AccessLock.
        /// </summary>
        private readonly Dictionary<Type, object> series = new Dictionary<Type, object>();
        /// <summary>
        /// This holds one multicast delegate per record type. It is locked on the dictionary
        /// because Add reads it on the timer's thread while registration may run elsewhere.
        /// </summary>
        private readonly Dictionary<Type, EventHandler<NewDataEventArg>> handlers = new Dictionary<Type, EventHandler<NewDataEventArg>>();
        /// <summary>
        /// Keyed case-insensitively by path and kept for the life of the loader, so each file
        /// resumes from its saved position and decoder.
        /// </summary>
        private readonly Dictionary<string, FileState> files = new Dictionary<string, FileState>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Serials already reported through LicenseError.
        /// </summary>
        private readonly HashSet<string> refusedSerials = new HashSet<string>();
        private WaveProcessWrapper waveProcessor;
        private string currentFile;
        /// <summary>
        /// Latest record time stamp seen; MinValue means no record yet, which Now treats as having
        /// no data.
        /// </summary>
        private DateTime newest = DateTime.MinValue;
        /// <summary>
        /// Set once and never cleared, so DataFileNotFound is raised at most once per loader.
        /// </summary>
        private bool notFoundReported;
        private Timer timer;

        public event EventHandler<DataFileChangedEventArgs> DataFileChanged;
        public event EventHandler<DataFileNotFoundArgs> DataFileNotFound;
        public event EventHandler<LicenseErrorArgs> LicenseError;

        public DataLoader(string baseFolder)
        {
            this.baseFolder = baseFolder;
            // The shared PathManager is used when there is one; otherwise one is built for this
            // folder.
            paths = PathManager.Paths ?? new PathManager(baseFolder);
        }

        /// <summary>
        /// Configuration of the instrument that wrote the newest data read.
        /// </summary>
        public PdConfig InstrumentConfiguration { get; private set; }

        /// <summary>
        /// Serial number (board id) of that instrument.
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// True when the folder holds the demo data, which an instrument no longer writes to.
        /// </summary>
        public bool Demo { get; set; }

        /// <summary>
        /// End (UTC) of the time spans the pages show: now, or for the demo data the time its next record would have
        /// come (its newest record plus the measurement interval), so that the demo data shows.
        /// </summary>
        public DateTime Now
        {
            get
            {
                if (!Demo || newest == DateTime.MinValue)
                    return DateTime.UtcNow;
                // Example: demo data whose newest record is at 12:00:00, with a 600 s measurement
                // interval, gives Now = 12:10:00.
                return newest.AddSeconds(InstrumentConfiguration.GetMeasurementInterval());
            }
        }

        /// <summary>
        /// Raw data file being written (the newest one).
        /// </summary>
        public string CurrentFile
        {
            get { return currentFile; }
        }

        public void RegisterOnNewData<T>(EventHandler<NewDataEventArg> handler)
        {
            lock (handlers)
            {
                EventHandler<NewDataEventArg> h;
                // For a new type TryGetValue leaves h null, and null + handler is just handler, so
                // the first and later registrations combine the same way.
                handlers.TryGetValue(typeof(T), out h);
                handlers[typeof(T)] = h + handler;
            }
        }

        /// <summary>
        /// Records of type T with a time stamp from 'from' to 'to', in time order.
        /// </summary>
        public IEnumerable<T> GetSeries<T>(DateTime from, DateTime to)
        {
            // With false, asking for a type that was never loaded does not create an empty series.
            TimeSeries<T> ts = GetTimeSeries<T>(false);
            if (ts == null)
                return new List<T>();

            lock (ts.AccessLock)
            {
                // The list is built inside the lock, so the caller gets a copy that later Adds
                // cannot change.
                return ts.Data.Where(x => x.Key >= from && x.Key <= to).OrderBy(x => x.Key).Select(x => x.Value).ToList();
            }
        }

        /// <summary>
        /// Reads the data already in the folder, without reporting it as new data.
        /// </summary>
        public void Load()
        {
            // With raise false, records are stored but no handler runs, and wave bursts are not
            // sent to the wave processor.
            Read(false);
        }

        /// <summary>
        /// Reads what was written to the folder since the last read and reports each new record.
        /// </summary>
        public void Update()
        {
            Read(true);
        }

        /// <summary>
        /// Loads the folder, then looks for new data every interval.
        /// </summary>
        public void Start(TimeSpan interval)
        {
            Load();
            // The first Update runs one interval after Load. Exceptions are caught and logged here
            // because an exception escaping a thread-pool Timer callback would end the process.
            timer = new Timer(o =>
            {
                try
                {
                    Update();
                }
                catch (Exception ex)
                {
                    log.ErrorFormatEx(ex, "Unable to read new data in \"{0}\"", baseFolder);
                }
            }, null, interval, interval);
        }

        /// <summary>
        /// This only stops the polling. A Read already running finishes, and the file states and
        /// series are kept.
        /// </summary>
        public void Dispose()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        private void Read(bool raise)
        {
            // If another Read is already running, for example a slow tick overlapping the next
            // one, this call returns at once without reading, and the caller cannot tell.
            if (!Monitor.TryEnter(readLock))
                return;
            try
            {
                // A missing folder counts as holding no files. Otherwise the last name in ordinal,
                // case-insensitive order is taken as the newest file.
                string[] rawFiles = Directory.Exists(baseFolder)
                    ? Directory.GetFiles(baseFolder, paths.RawDataFileMatch).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray()
                    : new string[0];

                if (rawFiles.Length == 0)
                {
                    // Reported only while no file has ever been found.
                    if (currentFile == null && !notFoundReported)
                    {
                        notFoundReported = true;
                        log.WarnFormat("No data file ({0}) in \"{1}\"", paths.RawDataFileMatch, baseFolder);
                        if (DataFileNotFound != null)
                            DataFileNotFound(this, new DataFileNotFoundArgs(baseFolder));
                    }
                    return;
                }

                string newestFile = rawFiles[rawFiles.Length - 1];
                // DataFileChanged receives the previous file, which is null on the first read that
                // finds one.
                if (!string.Equals(newestFile, currentFile, StringComparison.OrdinalIgnoreCase))
                {
                    string old = currentFile;
                    currentFile = newestFile;
                    log.InfoFormat("Data file: {0}", newestFile);
                    if (DataFileChanged != null)
                        DataFileChanged(this, new DataFileChangedEventArgs(old, newestFile));
                }

                // a file the instrument or the wave processing holds open is tried again, a few times
                var queue = new Queue<FileQueueElement>();
                // Each raw file is queued before its processed file, so the raw file's FileState
                // and licence already exist when the wave results copy them.
                foreach (string raw in rawFiles)
                {
                    queue.Enqueue(new FileQueueElement(raw));
                    string processed = Path.ChangeExtension(raw, paths.ProcDataFileExt);
                    if (File.Exists(processed))
                        queue.Enqueue(new FileQueueElement(processed));
                }
                // Every file is read on each pass; a file with no new bytes returns from ReadFile
                // at once.
                while (queue.Count > 0)
                {
                    var element = queue.Dequeue();
                    if (ReadFile(element, raise))
                        continue;
                    // Example: if NTries starts at 0, a file that stays locked is tried 5 times,
                    // with 4 sleeps of 100 ms, before it is logged and left for the next Read.
                    element.NTries++;
                    if (element.NTries < MaxTries)
                    {
                        Thread.Sleep(RetryDelay);
                        queue.Enqueue(element);
                    }
                    else
                    {
                        log.WarnFormat("Unable to read \"{0}\" after {1} tries", element.Filename, element.NTries);
                    }
                }
            }
            finally
            {
                Monitor.Exit(readLock);
            }
        }

        /// <summary>
        /// Returns false only on IOException, so that Read retries. True can also mean that nothing
        /// new was there.
        /// </summary>
        private bool ReadFile(FileQueueElement element, bool raise)
        {
            FileState state;
            if (!files.TryGetValue(element.Filename, out state))
            {
                state = new FileState();
                // The decoder lives in the file state, so bytes appended on one poll stay with it
                // for the next poll.
                state.Decoder = new ChunkDecoder(SyncId, KnownChunks.ToDictionary(x => x, x => (ushort?)null),
                                                 CalsatraChecksum.CalculateCalsatraChecksum, BufferSize);
                files.Add(element.Filename, state);
            }
            // Until a processed file has its own config, it copies the raw file's verdict on every
            // read. Once it has a config, OnConfiguration sets its licence.
            if (state.Config == null && !IsRawFile(element.Filename))
            {
                // wave results follow the licence of the raw file they were processed from
                FileState raw;
                if (files.TryGetValue(Path.ChangeExtension(element.Filename, paths.RawDataFileExt), out raw))
                    state.Licensed = raw.Licensed;
            }

            try
            {
                // The sharing flags let the instrument or the wave processing keep writing to the
                // file, or delete it, while it is open here.
                using (var fs = new FileStream(element.Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    // Nothing past the saved position means there is nothing to do. Position only
                    // grows, so a file that shrank is also skipped.
                    if (fs.Length <= state.Position)
                        return true;

                    fs.Seek(state.Position, SeekOrigin.Begin);
                    var buffer = new byte[BufferSize / 2];
                    int n;
                    while ((n = fs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Position advances before decoding, so no byte is read twice, even when
                        // ProcessChunk logs a decode error.
                        state.Position += n;
                        state.Decoder.AppendData(buffer, 0, n);

                        byte[] chunk, skipped;
                        byte? type;
                        // This drains every chunk the decoder can return now. The skipped bytes it
                        // reports are not used.
                        while ((type = state.Decoder.GetNextChunk(out chunk, out skipped)) != null)
                        {
                            ProcessChunk(element.Filename, state, type.Value, chunk, raise);
                        }
                    }
                }
            }
            catch (IOException ex)
            {
                log.DebugFormat("Unable to read \"{0}\": {1}", element.Filename, ex.Message);
                return false;
            }
            return true;
        }

        private bool IsRawFile(string fileName)
        {
            return string.Equals(Path.GetExtension(fileName), paths.RawDataFileExt, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Config chunks are always stored, but records are decoded only once Config is built and
        /// licensed, so records that come before the config in a file are dropped, not buffered.
        /// </summary>
        private void ProcessChunk(string fileName, FileState state, byte type, byte[] data, bool raise)
        {
            try
            {
                switch ((PdDataTypes)type)
                {
                    case PdDataTypes.HardwareConfig:
                        state.HardwareConfig = data;
                        // Any new config chunk clears Config, so it is rebuilt below from the
                        // newest three parts.
                        state.Config = null;
                        break;
                    case PdDataTypes.HeadConfig:
                        state.HeadConfig = data;
                        state.Config = null;
                        break;
                    case PdDataTypes.UserConfig:
                        state.UserConfig = data;
                        state.Config = null;
                        break;

                    case PdDataTypes.AWACProfile:
                    case PdDataTypes.AQPProfiler_3Beams:
                    case PdDataTypes.AQPProfiler_2Beams:
                    case PdDataTypes.AQPProfiler_1Beams:
                        // Licensed is a bool?, so both null (not checked yet) and false drop the
                        // record.
                        if (state.Config == null || state.Licensed != true)
                            return;
                        // The sensor block and the profile are decoded from the same chunk bytes
                        // and stored as two series with their own time stamps.
                        var sensor = new SensorData().Deserialize(data, (PdAnalogs)state.Config.GetEnabledAnalogsForProfile(), state.Config.GetSalinity());
                        var profile = new ProfileData().Deserialize(data, state.Config.GetNCells(),
                                                                    (PdCoordinateSystem)state.Config.GetCoordinateSystem(),
                                                                    state.Config.GetNBeams());
                        profile.Sensors = sensor;
                        Add(sensor.Timestamp, sensor, raise);
                        Add(profile.Timestamp, profile, raise);
                        break;

                    case PdDataTypes.WaveHeader:
                    case PdDataTypes.WaveData:
                    case PdDataTypes.WaveDataSparse:
                        // Bursts reach the processor only on updates, so Load never runs it on
                        // data already in the folder. A processor exists only after a licensed raw
                        // file's config created one.
                        if (state.Licensed != true || !raise || waveProcessor == null)
                            return;
                        // When AddData returns true, the buffer is written and the processing is
                        // run; a false result from ExecuteProcess is only logged.
                        if (waveProcessor.AddData(type, data))
                        {
                            waveProcessor.WriteBuffer();
                            if (!waveProcessor.ExecuteProcess())
                                log.Warn("Wave processing did not finish.");
                        }
                        break;

                    case PdDataTypes.WaveEstimates:
                        if (state.Licensed != true)
                            return;
                        var wave = new WaveData().Deserialize(data);
                        Add(wave.Timestamp, wave, raise);
                        break;
                    case PdDataTypes.WaveSpectrum:
                        if (state.Licensed != true)
                            return;
                        var spectrum = new WaveSpectrumData().Deserialize(data);
                        Add(spectrum.Timestamp, spectrum, raise);
                        break;
                    case PdDataTypes.WaveFourierCoef:
                        if (state.Licensed != true)
                            return;
                        var fcoef = new WaveFourierCoefData().Deserialize(data);
                        Add(fcoef.Timestamp, fcoef, raise);
                        break;
                }

                // This check runs after every chunk, so the config is built once all three parts
                // have arrived, in any order, and rebuilt whenever one of them changes.
                if (state.Config == null && state.HardwareConfig != null && state.HeadConfig != null && state.UserConfig != null)
                {
                    var config = new PdConfig();
                    config.SetHardwareConfig(state.HardwareConfig);
                    config.SetHeadConfig(state.HeadConfig);
                    config.SetUserConfig(state.UserConfig);
                    state.Config = config;
                    OnConfiguration(fileName, state);
                }
            }
            catch (FormatException ex)
            {
                // Only FormatException is caught here: that chunk is skipped and reading goes on.
                // Other exceptions leave ReadFile and end the whole Read.
                log.WarnFormatEx(ex, "Unable to decode chunk 0x{0:X2} in \"{1}\"", type, fileName);
            }
        }

        private void OnConfiguration(string fileName, FileState state)
        {
            string serial = state.Config.GetBoardId();
            // The verdict is kept per file. A refused file keeps Licensed false, so all its
            // records are dropped while other files can still be licensed.
            state.Licensed = LicenseChecker.CheckSerial(serial);

            if (state.Licensed != true)
            {
                log.WarnFormat("No licence for instrument {0}: the data of \"{1}\" is not shown", serial, fileName);
                // HashSet.Add returns false for a serial already seen, so LicenseError fires once
                // per serial, even though each of that instrument's files is refused.
                if (refusedSerials.Add(serial) && LicenseError != null)
                    LicenseError(this, new LicenseErrorArgs(serial));
                return;
            }

            // Only a licensed config updates these properties, so they follow the last licensed
            // config completed, in read order.
            InstrumentConfiguration = state.Config;
            SerialNumber = serial;

            // Only a raw file's config replaces the wave processor. It is given the processed-file
            // path beside that raw file, and a later raw config replaces it again.
            if (IsRawFile(fileName))
            {
                if (LicenseChecker.HasWaveProcessingLicense(serial))
                {
                    waveProcessor = new WaveProcessWrapper(paths.WaveProcessingAppPath,
                                                           Path.ChangeExtension(fileName, paths.ProcDataFileExt), state.Config);
                }
                else
                {
                    waveProcessor = null;
                    log.InfoFormat("No wave processing licence for instrument {0}", serial);
                }
            }
        }

        private TimeSeries<T> GetTimeSeries<T>(bool create)
        {
            lock (series)
            {
                object o;
                // With create false an unknown type leaves o null, so the method returns null and
                // callers must check for it.
                if (!series.TryGetValue(typeof(T), out o) && create)
                {
                    o = new TimeSeries<T>();
                    series.Add(typeof(T), o);
                }
                return (TimeSeries<T>)o;
            }
        }

        /// <summary>
        /// The series is created on first use. newest is advanced even when raise is false, so Now
        /// also reflects data that was loaded silently.
        /// </summary>
        private void Add<T>(DateTime time, T data, bool raise)
        {
            TimeSeries<T> ts = GetTimeSeries<T>(true);
            lock (ts.AccessLock)
            {
                ts.Add(time, data);
            }
            if (time > newest)
                newest = time;

            if (!raise)
                return;

            EventHandler<NewDataEventArg> handler;
            // The handler is looked up under the lock but invoked outside it. An exception from a
            // handler is logged and does not stop the reading.
            lock (handlers)
            {
                handlers.TryGetValue(typeof(T), out handler);
            }
            if (handler == null)
                return;
            try
            {
                handler(this, new NewDataEventArg(data));
            }
            catch (Exception ex)
            {
                log.ErrorFormatEx(ex, "Handling new {0} failed", typeof(T).Name);
            }
        }

        /// <summary>
        /// This holds one file's progress and config parts. It stays in the files dictionary for
        /// the life of the loader.
        /// </summary>
        private class FileState
        {
            public ChunkDecoder Decoder;
            public long Position;
            public byte[] HardwareConfig;
            public byte[] HeadConfig;
            public byte[] UserConfig;
            public PdConfig Config;
            public bool? Licensed;
        }
    }
}
