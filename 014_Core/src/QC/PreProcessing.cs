/*
 * Scans a recorded instrument stream once and reduces it to a PreProcessSummary: the pressure
 * range, first and last timestamps, the measurement count, how often each status and error bit was
 * set, whether time ever ran backwards, and the instrument configuration. PreProcess handles
 * block-framed Pd data one block per Next call. It keeps the three configuration blocks until all
 * three have arrived, then builds the configuration. PreProcessAd2cp handles AD2CP data in a
 * single Run: it collects averaged records, groups and averages them per ensemble run, and then
 * feeds each average through the same summary rules. When profiles are requested, both classes
 * also append a row of beam-averaged amplitudes per cell to AmpProfile, but only after a
 * configuration is known.
 */
using Calsatra.Core.Common;
using Calsatra.Core.Common.Chunk;
using Calsatra.Core.Data;
using Calsatra.Core.Data.AD2CP;
using Calsatra.Driver.AD2CP.Parser;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Pd.Convert;
using Calsatra.Core.Data.Pd.Extensions;
using Calsatra.Core.Data.Pd.Models;
using IInstrumentConfiguration = Calsatra.Core.Data.Pd.Models.IInstrumentConfiguration;
using InstrumentConfiguration = Calsatra.Core.Data.Pd.Models.InstrumentConfiguration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Calsatra.Core.QC
{
    /// <summary>
    /// Running totals filled record by record. Pressure bounds and times stay at their initial
    /// values until a record supplies them.
    /// </summary>
    public class PreProcessSummary
    {
        public double MinPressure = 0;
        public double MaxPressure = 0;

        /// <summary>
        /// DateTime.MinValue is earlier than any timestamp, so the backwards-time check cannot fire
        /// on the first record.
        /// </summary>
        public DateTime FirstTime = DateTime.MinValue;
        public DateTime LastTime = DateTime.MinValue;

        public int NMeasurements = 0;

        /// <summary>
        /// Indexed by bit position. Each entry counts the records in which that bit was set, so one
        /// record can raise several entries.
        /// </summary>
        public int[] StatusFlagFrequency = new int[16]; //Maxsize based on PD statusflags
        public int[] ErrorFlagFrequency = new int[8]; //Maxsize based on PD statusflags

        public IInstrumentConfiguration Configuration = null;

        /// <summary>
        /// Set to false once any record's timestamp is earlier than the one before it. It is never
        /// set back to true.
        /// </summary>
        public bool IsContinuous = true;
    }

    /// <summary>
    /// Collects one row per record and tracks the smallest and largest value seen across all rows.
    /// </summary>
    public class PreProcessProfile
    {
        /// <summary>
        /// Both bounds start at 0, so Min never rises above 0 and Max never falls below 0. For
        /// example, rows that all lie between 40 and 90 give Min 0 and Max 90.
        /// </summary>
        double min;
        double max;


        List<double[]> profile;

        public PreProcessProfile()
        {
            profile = new List<double[]>();
        }

        /// <summary>
        /// The row is stored by reference. An empty row makes the LINQ Max call throw
        /// InvalidOperationException before anything is added.
        /// </summary>
        public void Add(double[] data)
        {
            max = Math.Max(max, data.Max());
            min = Math.Min(min, data.Min());

            profile.Add(data);
        }

        public double Min { get { return min; } }
        public double Max { get { return max; } }

        public IList<double[]> Profile { get { return profile; } }
    }

    /// <summary>
    /// Reads Pd blocks one at a time through Next and updates Summary as it goes. The caller loops
    /// on Next until it returns false.
    /// </summary>
    public class PreProcess
    {
        private Stream stream;
        private BlockStreamReader reader;
        /// <summary>
        /// The three configuration blobs are kept from the blocks that carry them. The
        /// configuration is built only once all three are non-null.
        /// </summary>
        byte[] userConfig = null; //Needed for builing instrument config
        byte[] hardwareConfig = null; //Needed for builing instrument config
        byte[] headConfig = null; //Needed for builing instrument config
        PdAnalogs analogs;
        public PreProcessSummary Summary { get; private set; } = new PreProcessSummary();

        public bool GenerateProfile { get; set; }
        /// <summary>
        /// The three profiles exist only when profiles were requested in the constructor; otherwise
        /// they stay null.
        /// </summary>
        public PreProcessProfile AmpProfile { get; private set; }

        public PreProcessProfile SpeedProfile { get; private set; }

        public PreProcessProfile DirectionProfile { get; private set; }

        /// <summary>
        /// Profile objects are created before the reader, and Init then rewinds the stream, so
        /// reading always starts at offset 0 whatever the stream position was.
        /// </summary>
        public PreProcess(Stream stream, BlockReader decoder, bool genProfiles = false)
        {
            GenerateProfile = genProfiles;
            if (GenerateProfile)
            {
                AmpProfile = new PreProcessProfile();
                SpeedProfile = new PreProcessProfile();
                DirectionProfile = new PreProcessProfile();
            }
            this.stream = stream;
            this.reader = new BlockStreamReader(decoder, stream);
            Init();
        }

        /// <summary>
        /// Builds a block decoder that accepts only the listed type bytes. Each byte is mapped to
        /// its metadata from PdMetaDataDictionary, and the decoder uses sync byte 0xA5, the
        /// Calsatra checksum and the size argument 1024 * 20 = 20480.
        /// </summary>
        public static BlockReader CreateDecoder()
        {
            //Find types to decode
            Dictionary<byte, ChunkMeta> validTypestable = new Dictionary<byte, ChunkMeta>();
            validTypestable.Add(0x20, PdMetaDataDictionary.Instance[0x20]); //Calsatra.Data.Id.Signature.Pd8MinSpecBurstData
            validTypestable.Add(0x24, PdMetaDataDictionary.Instance[0x24]); //Calsatra.Data.Id.Signature.Pd8MinSpecBurstData
            validTypestable.Add(0x21, PdMetaDataDictionary.Instance[0x21]); //Calsatra.Data.Id.Signature.Pd9MinExtraBurstData
            validTypestable.Add(0x2B, PdMetaDataDictionary.Instance[0x2B]); //Calsatra.Data.Id.Signature.Pd5B4BurstData
            validTypestable.Add(0x2C, PdMetaDataDictionary.Instance[0x2C]); //Calsatra.Data.Id.Signature.Pd5B4BurstData old
            validTypestable.Add(0x2A, PdMetaDataDictionary.Instance[0x2A]); //Calsatra.Data.Id.Signature.Pd5CurrentProfileData
            validTypestable.Add(0x01, PdMetaDataDictionary.Instance[0x01]); //Calsatra.Data.Id.PdStandardBurst
            validTypestable.Add(0x6A, PdMetaDataDictionary.Instance[0x6A]); //Calsatra.Data.Id.Signature.Pd9BurstDataWithExtraCheckSum
            validTypestable.Add(0x00, PdMetaDataDictionary.Instance[0x00]); //Calsatra.Data.Id.Signature.Pd0UserConfiguration
            validTypestable.Add(0x05, PdMetaDataDictionary.Instance[0x05]); //Calsatra.Data.Ids.Signature.Pd5HardwareConfiguration
            validTypestable.Add(0x04, PdMetaDataDictionary.Instance[0x04]); //Calsatra.Data.ids.Signature.Pd4HeadConfiguration

            return new BlockReader((byte)0xA5, validTypestable, CalsatraChecksum.CalculateCalsatraChecksum, 1024 * 20);
        }

        /// <summary>
        /// Seeking to the start and replacing Summary discards any totals already built up. The
        /// flags isFirst and hasPressure and the stored configuration blobs are left as they are.
        /// </summary>
        private void Init()
        {
            reader.ResetAndSeek(0, SeekOrigin.Begin);
            Summary = new PreProcessSummary();
        }

        /// <summary>
        /// Returns false once the reader yields no further block. Every other block, known type or
        /// not, returns true, so a caller's loop ends only at the end of the stream.
        /// </summary>
        public bool Next()
        {
            var theBlock = reader.GetNextBlock(ReturnTypes.Dataframe);
            if (theBlock == null)
                return false;

            switch (theBlock.Type)
            {
                case 0x00: //UserData
                    userConfig = theBlock.Data;
                    break;
                case 0x05: //Hardware
                    hardwareConfig = theBlock.Data;
                    break;
                case 0x04: //Head
                    headConfig = theBlock.Data;
                    break;
                case 0x01: //0x01 Standard
                case 0x20: //0x20 8mm burst
                case 0x21: //0x21 9mm normal burst
                case 0x22: //0x22 9mm IPS5
                case 0x23: //0x23 5mm IPS5
                case 0x24: //0x24 8mm burst alt
                case 0x2A: //0x2A 5in1_9m burst
                case 0x2B: //0x2B 5in1_4m burst
                case 0x2C:
                    var burstData = new Calsatra.Core.Data.Pd.Models.SensorData();
                    // Sensor values are decoded with the analogs field and a fixed salinity of 35.
                    SensorSerializer.Deserialize(burstData, theBlock.Data, analogs, salinity);
                    Summary.NMeasurements++;

                    if (burstData.Pressure != null)
                    {
                        // The raw pressure is scaled by 10 before it is compared. For example, 2.5
                        // becomes 25.
                        var pressure = burstData.Pressure * 10;
                        if (pressure > Summary.MaxPressure)
                            Summary.MaxPressure = pressure.Value;
                        // On the first pressure, hasPressure is false, so that value becomes the
                        // minimum instead of being compared with the starting 0. The maximum only
                        // moves above 0 if some scaled pressure is positive.
                        if (!hasPressure || pressure < Summary.MinPressure)
                            Summary.MinPressure = pressure.Value;
                        hasPressure = true;
                    }



                    if (Summary.LastTime > burstData.Timestamp)
                        Summary.IsContinuous = false;

                    if (isFirst)
                    {
                        Summary.FirstTime = burstData.Timestamp;
                        isFirst = false;
                    }

                    Summary.LastTime = burstData.Timestamp;

                    if (burstData.Status != null)
                    {
                        // Each of the 16 bits is tested on its own. For example, status 0x0005
                        // adds one to entries 0 and 2.
                        short statusFlags = (short)burstData.Status;
                        for (var i = 0; i < 16; i++)
                        {
                            if ((statusFlags & (1 << i)) != 0)
                                Summary.StatusFlagFrequency[i]++;
                        }
                    }

                    if (burstData.Error != null)
                    {
                        short errorFlags = (short)burstData.Error;
                        for (var i = 0; i < 8; i++)
                        {
                            if ((errorFlags & (1 << i)) != 0)
                                Summary.ErrorFlagFrequency[i]++;
                        }
                    }

                    // Profiles are decoded only after the configuration exists, because the cell
                    // count, coordinate system and beam count come from it. Bursts read before all
                    // three configuration blocks add no rows.
                    if (GenerateProfile && Summary.Configuration != null)
                    {
                        var profile = new Calsatra.Core.Data.Pd.Models.ProfileData();
                        var cellCount = Summary.Configuration.NCells;
                        ProfileSerializer.Deserialize(profile, theBlock.Data, Summary.Configuration.NCells, Summary.Configuration.CoordinateSystem, Summary.Configuration.NBeams);
                        var cols = new double[cellCount];

                        for (int i = 0; i < cellCount; i++)
                        {
                            // Cells are 1-based in GetAmplitude, hence i + 1. If any beam's
                            // amplitude is null, the lifted sum is null and ?? turns the cell into
                            // 0. For example, 60, 62 and 64 give 62.
                            cols[i] = (profile.GetAmplitude(0, i + 1) + profile.GetAmplitude(1, i + 1) + profile.GetAmplitude(2, i + 1)) / 3.0 ?? 0;
                        }

                        AmpProfile.Add(cols);
                    }

                    break;
                case 0x6A:
                    //MIP data. Ignore
                    break;
                default:
                    break;
            }

            // The configuration is built on the call that reads the last of the three
            // configuration blocks, so it first applies to the next burst. After that it is never
            // rebuilt, even if later configuration blocks arrive.
            if (Summary.Configuration == null)
            {
                if (userConfig != null && headConfig != null && hardwareConfig != null)
                {
                    var pdConfig = new PdConfig();
                    pdConfig.SetHardwareConfig(hardwareConfig);
                    pdConfig.SetHeadConfig(headConfig);
                    pdConfig.SetUserConfig(userConfig);
                    Summary.Configuration = pdConfig.ToInstrumentConfig();
                }
            }
            return true;
        }
        /// <summary>
        /// These fields keep their values across Next calls: isFirst picks the first timestamp,
        /// hasPressure seeds the minimum, and salinity is passed to every sensor decode.
        /// </summary>
        bool isFirst = true;
        bool hasPressure = false;
        float salinity = 35;
    }

    /// <summary>
    /// Reads an AD2CP stream in one call to Run. It averages records in ensemble runs and applies
    /// each average to Summary with the same rules as PreProcess.
    /// </summary>
    public class PreProcessAd2cp
    {
        private Stream stream;

        public PreProcessSummary Summary { get; private set; } = new PreProcessSummary();

        public bool GenerateProfile { get; set; }
        public PreProcessProfile AmpProfile { get; private set; }

        public PreProcessProfile SpeedProfile { get; private set; }

        public PreProcessProfile DirectionProfile { get; private set; }

        public PreProcessAd2cp(Stream stream, bool genProfiles = false)
        {
            GenerateProfile = genProfiles;
            if (GenerateProfile)
            {
                AmpProfile = new PreProcessProfile();
                SpeedProfile = new PreProcessProfile();
                DirectionProfile = new PreProcessProfile();
            }
            this.stream = stream;
        }

        /// <summary>
        /// Two passes: the first enumerates every record, taking configuration from string records
        /// and buffering averaged records. The second filters the buffered records and averages
        /// them.
        /// </summary>
        public void Run()
        {
            var tempDataDic = new Dictionary<Type, List<object>>();
            tempDataDic.Add(typeof(AvgData), new List<object>());
            foreach (BaseData data in Builder.DataEnumerableFrom(stream, 524288))
            {
                TypeSwitch.Do(data,
                    TypeSwitch.Case<StringDataRecord>(x =>
                    {
                        // Sets a static firmware version on the parser helper before the
                        // configuration text is parsed. The value stays set for any other code
                        // that reads it.
                        Calsatra.Driver.AD2CP.Parser.Command.Helper.FirmwareVersion = new Version("2200.0");
                        // Only string records containing GETPLAN are parsed, and a configuration
                        // is stored only when the parsed deployment has a plan. A later matching
                        // record replaces an earlier configuration.
                        if (x.Content.IndexOf("GETPLAN", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            var bbpConfigParser = new BBPConfigurationParser();
                            var config = bbpConfigParser.ParseConfig(x.Content);
                            if (config.Deployment.PlanConfig != null)
                            {
                                // A ZCELL=1 setting anywhere in the same text is passed on to the
                                // configuration builder.
                                var isZcellProfileConfig = x.Content.IndexOf("ZCELL=1", StringComparison.OrdinalIgnoreCase) >= 0;
                                Summary.Configuration = new InstrumentConfiguration().ToInstrumentConfig(config, isZcellProfileConfig);
                            }
                        }
                    }),
                    TypeSwitch.Case<AvgData>(x => tempDataDic[typeof(AvgData)].Add(x)));
            }

            var avgData = tempDataDic[typeof(AvgData)];
            // A stream with no averaged records ends in an exception instead of an empty summary.
            if (avgData.Count == 0) throw new Exception("No data in file.");

            // Only records whose sensor status reports active configuration 0 go on to averaging.
            var dataRecords =  avgData.Select(x => x as AvgData).Where(x => x.SensorData.Status.ActiveConfiguration == 0).ToList();
            AverageAndUpdateData(dataRecords);
        }

        /// <summary>
        /// Groups records by the active configuration in their profile status, then by record
        /// subtype. Each group is split into runs of strictly rising ensemble counters. For
        /// example, counters 1, 2, 3, 1, 2 make the runs [1,2,3] and [1,2], and each run becomes
        /// one averaged record.
        /// </summary>
        private void AverageAndUpdateData(List<AvgData> dl)
        {
            var filterList = new List<AvgData>();

            //Split list into active configurations as DL dataframes are not sync by them self
            var activeConfiguration = new Dictionary<int, List<AvgData>>();
            foreach (var avg in dl)
            {
                if (!activeConfiguration.ContainsKey(avg.ProfileData.Status.ActiveConfiguration))
                    activeConfiguration.Add(avg.ProfileData.Status.ActiveConfiguration, new List<AvgData>());

                activeConfiguration[avg.ProfileData.Status.ActiveConfiguration].Add(avg);
            }

            foreach (var ac in activeConfiguration)
            {
                //Sort data by data type as DL dataframes are not sync by them self.
                //Could result in: [Aver][Dist][Aver][Dist][Vel][Cor][Amp][Vel][Cor][Amp]
                var typeDic = new Dictionary<int, List<AvgData>>();
                foreach (var avg in ac.Value)
                {
                    var type = avg.RawData.Type.SubType;
                    if (!typeDic.ContainsKey(type))
                        typeDic.Add(type, new List<AvgData>());

                    typeDic[type].Add(avg);
                }

                foreach (var set in typeDic)
                {
                    var subSet = set.Value;
                    AvgData last = null;
                    foreach (var avg in subSet)
                    {
                        if (last != null)
                        {
                            // A counter that is equal to or lower than the previous one closes the
                            // current run and starts a new one with this record.
                            if (avg.ProfileData.EnsembleCounter > last.ProfileData.EnsembleCounter)
                                filterList.Add(avg); //Same averaging set, add to avging set 
                            else
                            {
                                //New averaing set, so do the averaging and update this data.
                                if (filterList.Count != 0) { UpdateData(AverageData(filterList)); }

                                //reset list to start the averaging again.
                                filterList.Clear();
                                filterList.Add(avg);
                            }
                        }
                        else
                        {
                            filterList.Add(avg);
                        }
                        last = avg;
                    }

                    //Do averaging of remaining set
                    if (filterList.Count != 0)
                    {
                        // The last run of each subtype is flushed here, and filterList is cleared
                        // so no record carries over into the next subtype or configuration.
                        UpdateData(AverageData(filterList));
                        filterList.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Since we cant re create all the phisical data we need to do some pretty hacked up stuff to get a valid instrument data where the data is not connected to a instrument.
        /// </summary>
        /// <param name="toAverageData"></param>
        /// <returns></returns>
        private AvgData AverageData(List<AvgData> toAverageData)
        {
            //Since we cant re create all the phisical data we need to do some pretty hacked up stuff to get a valid instrument data where the data is not connected to a instrument.
            AvgData clone = (AvgData)toAverageData.First().Clone(); //Clone first profile record for the instrument in the averaging set

            //------Metadata
            clone.ProfileData.AmbiguityVelocity = toAverageData.Average(d => d.ProfileData.AmbiguityVelocity);
            for (var i = 0; i < toAverageData.Count; i++)
            {
                // The error value is copied out, combined and assigned back, so the change reaches
                // the clone even if Error is a value type. Every record's flags are combined with
                // EnumHelper.AddFlag.
                var error = clone.ProfileData.Error;
                error.Error = EnumHelper.AddFlag(error.Error, toAverageData[i].ProfileData.Error.Error);
                clone.ProfileData.Error = error;
            }
            //------------------
            //------------------SensorDAta------------
            if (clone.SensorData.Acceleration != null)
            {
                // Each axis is averaged separately, and only when the clone has the array. Every
                // other record in the run is then indexed on the same three axes.
                clone.SensorData.Acceleration[0] = toAverageData.Average(x => x.SensorData.Acceleration[0]);
                clone.SensorData.Acceleration[1] = toAverageData.Average(x => x.SensorData.Acceleration[1]);
                clone.SensorData.Acceleration[2] = toAverageData.Average(x => x.SensorData.Acceleration[2]);
            }
            if (clone.SensorData.MagneticFlux != null)
            {
                clone.SensorData.MagneticFlux[0] = toAverageData.Average(x => x.SensorData.MagneticFlux[0]);
                clone.SensorData.MagneticFlux[1] = toAverageData.Average(x => x.SensorData.MagneticFlux[1]);
                clone.SensorData.MagneticFlux[2] = toAverageData.Average(x => x.SensorData.MagneticFlux[2]);
            }

            clone.SensorData.Heading = toAverageData.Average(x => x.SensorData.Heading);
            clone.SensorData.Pitch = toAverageData.Average(x => x.SensorData.Pitch);
            clone.SensorData.Roll = toAverageData.Average(x => x.SensorData.Roll);
            clone.SensorData.Pressure = toAverageData.Average(x => x.SensorData.Pressure);
            clone.SensorData.SoundSpeed = toAverageData.Average(x => x.SensorData.SoundSpeed);
            clone.SensorData.Temperature = toAverageData.Average(x => x.SensorData.Temperature);
            //------------------

            //-Hacking away - 
            for (var s = 0; s < clone.ProfileData.NBeams; s++)
            {
                // Profile arrays are flat and beam-major at index s * NCells + c, while the
                // getters take 1-based cells. For example, with 20 cells, beam 1 cell 3 sits at
                // index 23 and is read with GetVelocity(1, 4).
                for (var c = 0; c < clone.ProfileData.NCells; c++)
                {
                    //Velocity is the only thing written by all channels.
                    if (clone.ProfileData.Velocity != null) clone.ProfileData.Velocity[s * clone.ProfileData.NCells + c] = toAverageData.Average(x => x.ProfileData.GetVelocity(s, c + 1).Value);

                    // Convert.ToByte rounds the mean to the nearest whole number, with halves
                    // going to the even number. For example, 100 and 101 average to 100.5 and
                    // store 100.
                    if (clone.ProfileData.Amplitude != null) clone.ProfileData.Amplitude[s * clone.ProfileData.NCells + c] = Convert.ToByte(toAverageData.Average(x => x.ProfileData.GetAmplitude(s, c + 1).Value));
                    if (clone.ProfileData.Correlation != null) clone.ProfileData.Correlation[s * clone.ProfileData.NCells + c] = Convert.ToByte(toAverageData.Average(x => x.ProfileData.GetCorrelation(s, c + 1).Value));
                }
            }

            return clone;
        }

        /// <summary>
        /// State for UpdateData across all runs: isFirst picks the first timestamp and hasPressure
        /// seeds the minimum.
        /// </summary>
        bool isFirst = true;
        bool hasPressure = false;
        /// <summary>
        /// Applies one averaged record to Summary. This mirrors the burst branch of
        /// PreProcess.Next, except that pressure is used unscaled and the flags come from
        /// GetPdStatusBits and GetPdErrors.
        /// </summary>
        private void UpdateData(AvgData avgdata)
        {
            var sensorData = avgdata.SensorData;
            Summary.NMeasurements++;

            if (sensorData.Pressure != null)
            {
                var pressure = sensorData.Pressure;
                if (pressure > Summary.MaxPressure)
                    Summary.MaxPressure = pressure.Value;
                if (!hasPressure || pressure < Summary.MinPressure)
                    Summary.MinPressure = pressure.Value;
                hasPressure = true;
            }

            // Runs are handled grouped by configuration and subtype, not in stream order. A later
            // group may therefore start earlier than the previous group ended, which sets
            // IsContinuous to false.
            if (Summary.LastTime > sensorData.Timestamp)
                Summary.IsContinuous = false;

            if (isFirst)
            {
                Summary.FirstTime = sensorData.Timestamp;
                isFirst = false;
            }

            Summary.LastTime = sensorData.Timestamp;

            var statusFlags = (short)sensorData.Status.GetPdStatusBits();
            for (var i = 0; i < 16; i++)
            {
                if ((statusFlags & (1 << i)) != 0)
                    Summary.StatusFlagFrequency[i]++;
            }

            var errorFlags = (short)sensorData.Error.GetPdErrors();
            for (var i = 0; i < 8; i++)
            {
                if ((errorFlags & (1 << i)) != 0)
                    Summary.ErrorFlagFrequency[i]++;
            }

            if (GenerateProfile && Summary.Configuration != null)
            {
                var profile = avgdata.ProfileData;
                // The cell count comes from the parsed configuration, not from the record, so each
                // row has Summary.Configuration.NCells entries.
                var cellCount = Summary.Configuration.NCells;
                var cols = new double[cellCount];

                for (int i = 0; i < cellCount; i++)
                {
                    cols[i] = (profile.GetAmplitude(0, i + 1) + profile.GetAmplitude(1, i + 1) + profile.GetAmplitude(2, i + 1)) / 3.0 ?? 0;
                }

                AmpProfile.Add(cols);
            }
        }
    }

    /// <summary>
    /// Holds the expected orientation, the selected checks and numeric thresholds for the quality
    /// checks.
    /// </summary>
    public class QCParameters
    {
        public PdOrientation ExpectedOrientation;


        public double HighTitlTreshold;

        public double LowPressureTreshold;
        public QCChecks Checks { get; set; }

        public double SnrTreshold { get; set; }
        public double CorrelationTreshold { get; set; }
        public double AmplitudeSpikeTreshold { get; set; }
        public double VelocitySpikeTreshold { get; set; }
        public double AmplitudeDiffTreshold { get; set; }
    }
}
