/*
 * Collects instrument configuration and measurement records and writes them as one MATLAB MAT file
 * through the csmatio library. The constructor or SetConfig turns the configuration into a Config
 * structure right away. AppendData only groups records by their exact runtime type. Flush passes
 * each known record group to its own add method, which fill the mdata, munit and mdescription
 * dictionaries through the AddData, AddUnit and AddDescription helpers. Flush then wraps those
 * dictionaries into the Data, Units, Descriptions and optional Test structures, writes every
 * top-level variable to fileName and clears the collected state for the next batch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.DataModel;

using csmatio.io;
using csmatio.types;


namespace Calsatra.SeaConfig.Core.Export
{
    using System.Diagnostics.CodeAnalysis;

    using Calsatra.Core.Data.Tools;

    public partial class MatlabExporter : IDisposable, IExporter
    {
        /// <summary>
        /// Target path of the MAT file; it is handed to the writer only inside Flush.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Current configuration object. Both SetConfig and AppendData replace it, but only
        /// SetConfig also adds its values to mconf.
        /// </summary>
        private object config;

        /// <summary>
        /// Records grouped by exact runtime type, so a subclass instance gets its own key and is
        /// not picked up by the typeof checks in Flush.
        /// </summary>
        private Dictionary<Type, List<object>> dataByType = new Dictionary<Type, List<object>>();

        private bool coordinateTransformation;
        private bool use3DArrays;

        /// <summary>
        /// Top-level MAT variables such as Config, Data, Units, Descriptions and Test.
        /// Dictionary.Add throws on a repeated name, so each may be added once between clears.
        /// </summary>
        private Dictionary<string, MLArray> mObject = new Dictionary<string, MLArray>();
        /// <summary>
        /// Fields of the Data structure. A name can be added only once per Flush, since Add throws
        /// on duplicates.
        /// </summary>
        private Dictionary<string, MLArray> mdata = new Dictionary<string, MLArray>();
        /// <summary>
        /// Fields of the Config structure, filled by the AddConf overloads and copied into a
        /// structure by AddConfigData(IInstrumentConfiguration).
        /// </summary>
        private Dictionary<string, MLArray> mconf = new Dictionary<string, MLArray>();
        private Dictionary<string, MLArray> munit = new Dictionary<string, MLArray>();
        private Dictionary<string, MLArray> mdescription = new Dictionary<string, MLArray>();
        /// <summary>
        /// Fields of the optional Test structure, filled only through the public AddTest.
        /// </summary>
        private Dictionary<string, MLArray> mtest = new Dictionary<string, MLArray>();

        /// <summary>
        /// Field-name tables indexed by beam or axis position 0 to 3, each ending with an empty
        /// fifth entry. The variants with a 3 suffix differ only in the third name, which carries
        /// no trailing digit.
        /// </summary>
        private readonly string[] velBeam = { "VelBeam1", "VelBeam2", "VelBeam3", "VelBeam4", "" };
        private readonly string[] velXYZ = { "VelX", "VelY", "VelZ1", "VelZ2", "" };
        private readonly string[] velXYZ3 = { "VelX", "VelY", "VelZ", "VelZ2", "" };
        private readonly string[] velENU = { "VelEast", "VelNorth", "VelUp1", "VelUp2", "" };
        private readonly string[] velENU3 = { "VelEast", "VelNorth", "VelUp", "VelUp2", "" };
        private readonly string[] velSDU = { "VelSpeed", "VelDirection", "VelUp1", "VelUp2", "" };
        private readonly string[] velSDU3 = { "VelSpeed", "VelDirection", "VelUp", "VelUp2", "" };
        private readonly string[] ampBeam = { "AmpBeam1", "AmpBeam2", "AmpBeam3", "AmpBeam4", "" };
        private readonly string[] corBeam = { "CorBeam1", "CorBeam2", "CorBeam3", "CorBeam4", "" };
        private readonly string[] distBeam = { "DistanceBeam1", "DistanceBeam2", "DistanceBeam3", "DistanceBeam4", "" };
        private readonly string[] fomBeam = { "FOMBeam1", "FOMBeam2", "FOMBeam3", "FOMBeam4", "" };
        private readonly string[] dt1Beam = { "DT1Beam1", "DT1Beam2", "DT1Beam3", "DT1Beam4", "" };
        private readonly string[] dt2Beam = { "DT2Beam1", "DT2Beam2", "DT2Beam3", "DT2Beam4", "" };
        private readonly string[] timeVelEstBeam = { "TimeVelEstBeam1", "TimeVelEstBeam2", "TimeVelEstBeam3", "TimeVelEstBeam4", "" };
        private readonly string[] fomXYZ = { "FOMX", "FOMY", "FOMZ1", "FOMZ2", "" };
        private readonly string[] dt1Xyz = { "DT1X", "DT1Y", "DT1Z1", "DT1Z2", "" };
        private readonly string[] dt2Xyz = { "DT2X", "DT2Y", "DT2Z1", "DT2Z2", "" };
        private readonly string[] timeVelEstXyz = { "TimeVelEstX", "TimeVelEstY", "TimeVelEstZ1", "TimeVelEstZ2", "" };

        private bool profileUnits;
        private bool sensorUnits;
        private bool wavesUnits;
        private bool echoSounderUnits;
        private string prefix = "";

        private bool compress;

        /// <summary>
        /// The config argument must be non-null, because the magnetometer check below calls GetType
        /// on it.
        /// </summary>
        public MatlabExporter(string fileName, object config, bool coordinateTrans = true, bool use3DArrays = false, bool compress = false)
        {
            this.fileName = fileName;
            this.coordinateTransformation = coordinateTrans;
            this.use3DArrays = use3DArrays;
            this.compress = compress;
            // SetConfig runs before the unit flags are reset, so it already adds the configuration
            // to mconf and mObject here.
            this.SetConfig(config);
            this.profileUnits = false;
            this.sensorUnits = false;
            this.wavesUnits = false;
            this.echoSounderUnits = false;

            // The exact type is compared, so subclasses of BBPConfiguration skip this check.
            // Without a magnetometer, coordinate transformation is switched off whatever
            // coordinateTrans was passed.
            if (config.GetType() == typeof(BBPConfiguration) && !((BBPConfiguration)config).Details.Sensors.HasMagnetometer)
            {
                this.coordinateTransformation = false;
            }
        }

        /// <summary>
        /// Leaves fileName and config null and every flag false. The dictionaries still come from
        /// their field initialisers.
        /// </summary>
        public MatlabExporter()
        {
        }

        /// <summary>
        /// Stores the object and dispatches it to the AddConfigData overload that matches its type;
        /// an object matching neither case is only stored. Each call adds keys to mconf and a
        /// Config entry to mObject, so calling it twice before Flush throws on the duplicate keys.
        /// </summary>
        public void SetConfig(object config)
        {
            this.config = config;
            TypeSwitch.Do(config,
                TypeSwitch.Case<IInstrumentConfiguration>(AddConfigData),
                TypeSwitch.Case<BBPConfiguration>(AddConfigData));
        }

        /// <summary>
        /// Calling o.GetType on a null record throws, so null cannot be appended.
        /// </summary>
        public void AppendData(object o)
        {
            if (!this.dataByType.ContainsKey(o.GetType()))
            {
                this.dataByType[o.GetType()] = new List<object>();
            }

            // A configuration object passed here only replaces the config field; its values are
            // not added to mconf. It is also stored in dataByType like any record.
            TypeSwitch.Do(o, TypeSwitch.Case<IInstrumentConfiguration>(x => this.config = x), TypeSwitch.Case<BBPConfiguration>(x => this.config = x));

            this.dataByType[o.GetType()].Add(o);
        }

        /// <summary>
        /// Runs in three stages. It converts each known record group, packs the collected
        /// dictionaries into structures, and writes the file. The record groups are processed in
        /// this fixed order.
        /// </summary>
        public void Flush()
        {
            if (this.dataByType.ContainsKey(typeof(SensorData)))
            {
                this.AddSensorData(this.dataByType[typeof(SensorData)].Cast<SensorData>());
            }

            if (this.dataByType.ContainsKey(typeof(ProfileData)))
            {
                this.AddProfileData(this.dataByType[typeof(ProfileData)].Cast<ProfileData>());
            }

            if (this.dataByType.ContainsKey(typeof(AvgData)))
            {
                this.AddAD2CPAvgData(this.dataByType[typeof(AvgData)].Cast<AvgData>());
            }

            if (this.dataByType.ContainsKey(typeof(BurstData)))
            {
                this.AddAD2CPBurstData(this.dataByType[typeof(BurstData)].Cast<BurstData>(), 0);
            }

            if (this.dataByType.ContainsKey(typeof(BottomTrackData)))
            {
                this.AddAD2CPBottomTrackData(this.dataByType[typeof(BottomTrackData)].Cast<BottomTrackData>(), 0);
            }

            if (this.dataByType.ContainsKey(typeof(RawEchoSounderData)))
            {
                this.AddAD2CPRawEchoSounderData(this.dataByType[typeof(RawEchoSounderData)].Cast<RawEchoSounderData>(), 0);
            }

            if (this.dataByType.ContainsKey(typeof(ProcessedWaveData)))
            {
                this.AddAD2CPProcessedWaveData(this.dataByType[typeof(ProcessedWaveData)].Cast<ProcessedWaveData>(), 0);
            }

            // Each entry of mdata becomes one field of a 1x1 structure named Data, keyed by its
            // dictionary name.
            var data = new MLStructure("Data", new[] { 1, 1 });
            var count = 0;

            foreach (var v in this.mdata)
            {
                data[v.Key, count] = v.Value;
                ++count;
            }

            this.mObject.Add("Data", data);

            var units = new MLStructure("Units", new[] { 1, 1 });
            count = 0;
            foreach (var v in this.munit)
            {
                units[v.Key, count] = v.Value;
                ++count;
            }

            this.mObject.Add("Units", units);

            var description = new MLStructure("Descriptions", new[] { 1, 1 });
            count = 0;
            foreach (var v in this.mdescription)
            {
                description[v.Key, count] = v.Value;
                ++count;
            }

            this.mObject.Add("Descriptions", description);

            // Test is written only when AddTest has added at least one entry.
            if (this.mtest.Count > 0)
            {
                var test = new MLStructure("Test", new[] { 1, 1 });
                count = 0;
                foreach (var v in this.mtest)
                {
                    test[v.Key, count] = v.Value;
                    ++count;
                }

                this.mObject.Add("Test", test);
            }

            try
            {
                // The csmatio writer writes the whole collection to fileName in its constructor,
                // compressed when compress is set. This is why the instance is never used
                // afterwards.
                MatFileWriter mfw = new MatFileWriter(this.fileName, this.mObject.Values.ToList(), this.compress);
            }
            catch (Exception exc)
            {
                throw exc;
            }

            // Lists are emptied but their keys stay. A later Flush therefore still calls the add
            // method for a type seen before, now with an empty sequence.
            foreach (var v in this.dataByType)
            {
                v.Value.Clear();
            }

            this.mconf.Clear();
            this.munit.Clear();
            this.mdescription.Clear();
            this.mdata.Clear();
            // Clearing mObject also drops the Config structure built by SetConfig, so a later
            // Flush writes no Config unless SetConfig is called again first.
            this.mObject.Clear();
        }

        #region Helpers
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private MLSingle Create3DData(string name, int[] dims, IList<float[]> data)
        {
            MLSingle array = new MLSingle(name, dims);

            for (var i = 0; i < dims[0]; ++i)
            {
                for (var j = 0; j < dims[1]; ++j)
                {
                    for (var k = 0; k < dims[2]; ++k)
                    {
                        array.Set(data[i][j * dims[2] + k], i, j + k * dims[1]);
                    }
                }
            }

            return array;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private MLDouble Create3DData(string name, int[] dims, IList<double[]> data)
        {
            MLDouble array = new MLDouble(name, dims);

            for (var i = 0; i < dims[0]; ++i)
            {
                for (var j = 0; j < dims[1]; ++j)
                {
                    for (var k = 0; k < dims[2]; ++k)
                    {
                        array.Set(data[i][j * dims[2] + k], i, j + k * dims[1]);
                    }
                }
            }

            return array;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private MLUInt8 Create3DData(string name, int[] dims, IList<byte[]> data)
        {
            MLUInt8 array = new MLUInt8(name, dims);

            for (var i = 0; i < dims[0]; ++i)
            {
                for (var j = 0; j < dims[1]; ++j)
                {
                    for (var k = 0; k < dims[2]; ++k)
                    {
                        array.Set(data[i][j * dims[2] + k], i, j + k * dims[1]);
                    }
                }
            }

            return array;
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IList<float[]> v, int[] dims)
        {
            this.mdata.Add(name, this.Create3DData(name, dims, v));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IList<byte[]> v, int[] dims)
        {
            this.mdata.Add(name, this.Create3DData(name, dims, v));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<DataVector<float>> v)
        {
            this.mdata.Add(name, new MLSingle(name, v.Select(x => x.Data).ToArray()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<ulong[]> v)
        {
            this.mdata.Add(name, new MLUInt64(name, v.ToArray()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<byte[]> v)
        {
            this.mdata.Add(name, new MLUInt8(name, v.ToArray()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<uint[]> v)
        {
            this.mdata.Add(name, new MLUInt32(name, v.ToArray()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<ushort[]> v)
        {
            this.mdata.Add(name, new MLUInt16(name, v.ToArray()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<float[]> d)
        {
            this.mdata.Add(name, new MLSingle(name, d.ToArray()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<float> d)
        {
            var data = d as float[] ?? d.ToArray();
            this.mdata.Add(name, new MLSingle(name, data, data.Count()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<double> d)
        {
            var data = d as double[] ?? d.ToArray();
            this.mdata.Add(name, new MLDouble(name, data, data.Count()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<ulong> d)
        {
            var data = d as ulong[] ?? d.ToArray();
            this.mdata.Add(name, new MLUInt64(name, data, data.Count()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<uint> d)
        {
            var data = d as uint[] ?? d.ToArray();
            this.mdata.Add(name, new MLUInt32(name, data, data.Count()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<int> d)
        {
            var data = d as int[] ?? d.ToArray();
            this.mdata.Add(name, new MLInt32(name, data, data.Count()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<byte> d)
        {
            var data = d as byte[] ?? d.ToArray();
            this.mdata.Add(name, new MLUInt8(name, data, data.Count()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<ushort> d)
        {
            var data = d as ushort[] ?? d.ToArray();
            this.mdata.Add(name, new MLUInt16(name, data, data.Count()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddData(string name, IEnumerable<string> d)
        {
            this.mdata.Add(name, new MLChar(name, string.IsNullOrEmpty(d.FirstOrDefault()) ? "unset" : d.FirstOrDefault()));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConf(string name, double[][] data)
        {
            this.mconf.Add(name, new MLDouble(name, data));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConf(string name, double[] arr)
        {
            this.mconf.Add(name, new MLDouble(name, new[] { arr }));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConf(string name, double d)
        {
            this.mconf.Add(name, new MLDouble(name, new[] { new[] { d } }));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConf(string name, ulong d)
        {
            this.mconf.Add(name, new MLUInt64(name, new[] { new[] { d } }));
        }

        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConf(string name, string d)
        {
            this.mconf.Add(name, new MLChar(name, string.IsNullOrEmpty(d) ? "unset" : d));
        }

        /// <summary>
        /// Stores the flag as the text True or False, unlike the 1.0/0.0 numbers used in
        /// AddConfigData(IInstrumentConfiguration).
        /// </summary>
        private void AddConf(string name, bool d)
        {
            this.AddConf(name, d.ToString());
        }

        /// <summary>
        /// Stores the time as a MATLAB serial day number in a 1x1 double.
        /// </summary>
        private void AddConf(string name, DateTime d)
        {
            this.AddConf(name, DateTimeToSerialMatlabTime(d));
        }

        /// <summary>
        /// Public entry for the Test structure. Names must be unique, since Add throws on
        /// duplicates.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        public void AddTest(string name, string d)
        {
            this.mtest.Add(name, new MLChar(name, d));
        }

        /// <summary>
        /// Ticks count 100 ns steps. Multiplying by 1e-7 gives seconds and dividing by 86400 gives
        /// days. Adding 367 aligns day zero of DateTime with MATLAB's day numbering. Tick 0 gives
        /// 367.0, and 864000000000 ticks (one day) gives 368.0.
        /// </summary>
        private static double DateTimeToSerialMatlabTime(DateTime time)
        {
            return (time.Ticks * 1e-7) / 86400 + 367;
        }

        /// <summary>
        /// Walks the object's public properties recursively and records every DescriptionAttribute
        /// text found on value-like properties under tag plus property name. The first text stored
        /// for a name wins and later duplicates are skipped.
        /// </summary>
        private void AddDescription(string tag, object obj)
        {
            if (obj == null)
            {
                return;
            }

            var props = obj.GetType().GetProperties();
            foreach (var prop in props)
            {
                // Value-like here means a primitive, enum or other value type, a primitive array,
                // or a nullable primitive.
                if (prop.PropertyType.IsPrimitive || prop.PropertyType.IsEnum || prop.PropertyType.IsValueType || (prop.PropertyType.IsArray && prop.PropertyType.GetElementType().IsPrimitive)
                    || (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>) && prop.PropertyType.GetGenericArguments().Any(t => t.IsValueType && t.IsPrimitive)))
                {
                    var att = (DescriptionAttribute)Attribute.GetCustomAttribute(prop, typeof(DescriptionAttribute), false);
                    if (att != null)
                    {
                        var name = tag + prop.Name;
                        if (!this.mdescription.ContainsKey(name))
                        {
                            this.mdescription.Add(name, new MLChar(name, att.Description));
                        }
                    }
                }

                if (prop.PropertyType.IsArray)
                {
                    var arr = prop.GetValue(obj, null) as Array;
                    if (prop.PropertyType.IsClass && arr != null && arr.Rank == 1 && arr.Length > 0)
                    {
                        this.AddDescription(tag, arr.GetValue(0));
                    }
                }
                else if (prop.PropertyType.IsClass)
                {
                    // A nested object whose property carries a UnitAttribute gets its own name
                    // prefix. For example, tag Plan_ and property Depth give names such as
                    // Plan_Depth_X. Other nested objects share the parent's tag.
                    if (Attribute.GetCustomAttribute(prop, typeof(UnitAttribute), false) != null)
                    {
                        this.AddDescription(tag + prop.Name + "_", prop.GetValue(obj, null));
                    }
                    else
                    {
                        this.AddDescription(tag, prop.GetValue(obj, null));
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors AddDescription but collects UnitAttribute texts into munit. Here arrays and
        /// nested objects are reached only through else-if branches, so a primitive array is
        /// recorded but never recursed into.
        /// </summary>
        private void AddUnit(string tag, object obj)
        {
            if (obj == null)
            {
                return;
            }

            var props = obj.GetType().GetProperties();
            foreach (var prop in props)
            {
                if (prop.PropertyType.IsPrimitive || prop.PropertyType.IsEnum || prop.PropertyType.IsValueType || (prop.PropertyType.IsArray && prop.PropertyType.GetElementType().IsPrimitive)
                    || (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>) && prop.PropertyType.GetGenericArguments().Any(t => t.IsValueType && t.IsPrimitive)))
                {
                    var att = (UnitAttribute)Attribute.GetCustomAttribute(prop, typeof(UnitAttribute), false);
                    if (att != null)
                    {
                        var name = tag + prop.Name;
                        if (!this.munit.ContainsKey(name))
                        {
                            this.munit.Add(name, new MLChar(name, att.Unit));
                        }
                    }
                }
                else if (prop.PropertyType.IsArray)
                {
                    var arr = prop.GetValue(obj, null) as Array;
                    // Only the first element of a non-empty one-dimensional array is inspected.
                    if (prop.PropertyType.IsClass && arr != null && arr.Rank == 1 && arr.Length > 0)
                    {
                        this.AddUnit(tag, arr.GetValue(0));
                    }
                }
                else if (prop.PropertyType.IsClass)
                {
                    // The UnitAttribute on the nested property itself marks it as a prefixed
                    // group, for example Alt_Plan_ plus Depth_.
                    var childTag = tag;
                    if (Attribute.GetCustomAttribute(prop, typeof(UnitAttribute), false) != null)
                    {
                        childTag += prop.Name + "_";
                    }

                    this.AddUnit(childTag, prop.GetValue(obj, null));
                }
            }
        }
        #endregion

        #region Configuration Writer
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConfigData(IInstrumentConfiguration config)
        {
            // Durations are stored in seconds, and booleans further down as 1.0 or 0.0.
            this.AddConf("MeasurementInterval", config.MeasurementInterval.TotalSeconds);
            this.AddConf("AverageInterval", config.AverageInterval.TotalSeconds);
            this.AddConf("BlankingDistance", (double)config.BlankingDistance);
            this.AddConf("CellSize", (double)config.CellSize);
            this.AddConf("CoordinateSystem", config.CoordinateSystem.ToString());
            this.AddConf("Frequency", (double)config.Frequency);
            this.AddConf("BoadID", config.BoardId);
            this.AddConf("HeadID", config.HeadId);
            this.AddConf("NBeams", (double)config.NBeams);
            this.AddConf("NCells", (double)config.NCells);
            this.AddConf("Orientation", config.Orientation.ToString());
            this.AddConf("Salinity", (double)config.Salinity);
            this.AddConf("IsZCell", config.IsZCell ? 1.0 : 0.0);
            this.AddConf("IsHRFw", config.IsHRFW ? 1.0 : 0.0);
            this.AddConf("WaveEnabled", config.IsWavesEnabled ? 1.0 : 0.0);
            this.AddConf("WaveFrequency", (double)config.WaveFrequency);
            this.AddConf("WaveInterval", (double)config.WaveInterval);
            this.AddConf("WaveSamples", (double)config.WaveSamples);

            var conf = new MLStructure("Config", new[] { 1, 1 });
            var count = 0;
            foreach (var v in this.mconf)
            {
                conf[v.Key, count] = v.Value;
                ++count;
            }

            // Throws if mObject already holds a Config entry, for example after a second SetConfig
            // without a Flush in between.
            this.mObject.Add("Config", conf);
        }
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConfigData(BBPId config)
        {
            if (config == null)
            {
                return;
            }

            // The serial number is stored as uint64.
            this.AddConf("SerialNo", (ulong)config.SerialNumber);
            this.AddConf("InstrumentName", config.InstrumentName);
        }
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConfigData(BBPHw config)
        {
            if (config == null)
            {
                return;
            }

            this.AddConf("AnalogBoardRev", config.AnalogBoardRev);
            // The second analog board revision is added only when present.
            if (config.AnalogBoard2Rev != null)
            {
                this.AddConf("AnalogBoard2Rev", config.AnalogBoard2Rev);
            }

            this.AddConf("DigitalBoardRev", config.DigitalBoardRev);
            this.AddConf("SensorBoardRev", config.SensorBoardRev);
            this.AddConf("InterfaceBoardRev", config.InterfaceBoardRev);
            this.AddConf("FPGAVersion", (ulong)config.FPGAVersion);
            this.AddConf("FWVersion", (ulong)config.FWVersion);
        }
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConfigData(BBPInstrumentConfig config)
        {
            if (config == null)
            {
                return;
            }

            this.AddConf("ComType", config.ComTypeStr);
            this.AddConf("Baudrate", (double)config.Baudrate);
            this.AddConf("LedEnabled", config.LedEnabled.ToString());
            // Uses the same Orientation key as the IInstrumentConfiguration overload, so the two
            // cannot both add to mconf before it is cleared.
            this.AddConf("Orientation", config.Orientation.ToString());
        }
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConfigData(BBPSensors config)
        {
            if (config == null)
            {
                return;
            }

            this.AddConf("HeadFrequency", (double)config.Frequency);
            // These flags go through AddConf(bool) and are stored as True or False text.
            this.AddConf("HasAccelerometer", config.HasAccelerometer);
            this.AddConf("HasMagnetometer", config.HasMagnetometer);
            this.AddConf("HasPressure", config.HasPressure);
            this.AddConf("HasTemperature", config.HasTemperature);
            this.AddConf("HasCompass", config.HasCompass);
        }
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConfigData(BBPUserConfig config)
        {
            if (config == null)
            {
                return;
            }

            this.AddConf("Hx", (double)config.Hx);
            this.AddConf("Hy", (double)config.Hy);
            this.AddConf("Hz", (double)config.Hz);
            // No cast is applied here, so the AddConf overload is chosen by the declared property
            // types.
            this.AddConf("PressureOffset", config.PressureOffset);
            this.AddConf("Declination", config.Declination);
        }
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConfigData(SeasonConfig config)
        {
            if (config == null)
            {
                return;
            }

            // There are three numbered seasons, each with an enabled flag, a start and an end. The
            // first enabled key has no number, while its start and end keys carry a 1.
            this.AddConf("SeasonsEnabled", config.Enable1);
            this.AddConf("SeasonStart1", config.Start1);
            this.AddConf("SeasonEnd1", config.End1);

            this.AddConf("SeasonsEnabled2", config.Enable2);
            this.AddConf("SeasonStart2", config.Start2);
            this.AddConf("SeasonEnd2", config.End2);

            this.AddConf("SeasonsEnabled3", config.Enable3);
            this.AddConf("SeasonStart3", config.Start3);
            this.AddConf("SeasonEnd3", config.End3);
        }
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConfigData(PlanConfig config, int idx)
        {
            if (config == null)
            {
                return;
            }

            if (idx > 1)
            {
                return; // THERE CAN BE 2 PLANS ONLY...
            }

            var prefix = idx == 1 ? "Alt_Plan_" : "Plan_";

            this.AddConf(prefix + "BurstEnabled", config.BurstEnabled);
            // The profile flag is exported under the name AverageEnabled.
            this.AddConf(prefix + "AverageEnabled", config.ProfileEnabled);
            this.AddConf(prefix + "Salinity", (double)config.Salinity);
            this.AddConf(prefix + "Filename", config.Filename);
            this.AddConf(prefix + "MaxVerticalVelocity", (ulong)config.MaxVerticalVelocity);
            this.AddConf(prefix + "ProfileInterval", (ulong)config.ProfileInterval);
            this.AddConf(prefix + "AverageDepthInterval", (ulong)config.CurrentProfileDepthInterval);
            this.AddConf(prefix + "BurstInterval", (ulong)config.BurstInterval);
            this.AddConf(prefix + "BurstDepthInterval", (ulong)config.BurstDepthInterval);
            this.AddConf(prefix + "SoundVelocity", (double)config.SoundVelocity);
            this.AddConf(prefix + "SerialOutputEnabled", config.SerialOutputEnabled);

            // Also records units and descriptions of the plan's properties under the same prefix
            // as its Config keys.
            this.AddUnit(prefix, config);
            this.AddDescription(prefix, config);
        }
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        private void AddConfigData(ProfileConfig config, int idx)
        {
            if (config == null)
            {
                return;
            }

            if (idx > 1)
            {
                return; // THERE CAN BE 2 PROFILE PLANS ONLY...
            }

            var prefix = idx == 1 ? "Alt_Average_" : "Average_";

            this.AddConf(prefix + "Altimeter", config.Altimeter);

            // Altimeter start and end are written only while the altimeter is on, so their keys
            // are absent otherwise.
            if (config.Altimeter)
            {
                this.AddConf(prefix + "AltimeterStart", (double)config.AltimeterStart);
                this.AddConf(prefix + "AltimeterEnd", (double)config.AltimeterEnd);
            }

            this.AddConf(prefix + "IceTrack", config.IceTrack);
            this.AddConf(prefix + "AverageInterval", (ulong)config.AverageInterval);
            this.AddConf(prefix + "BlankingDistance", (double)config.BlankingDistance);
            this.AddConf(prefix + "CellSize", (double)config.CellSize);
            this.AddConf(prefix + "NBeams", (ulong)config.NBeams);
            this.AddConf(prefix + "NCells", (ulong)config.NCells);
            this.AddConf(prefix + "ChannelBeamSel", (ulong)config.ChannelBeamSel);
            this.AddConf(prefix + "CoordSystem", config.CoordSystem.ToString());
            this.AddConf(prefix + "DataFormat", (ulong)config.DataFormat);
            this.AddConf(prefix + "NPings", (ulong)config.NPings);
            this.AddConf(prefix + "Bandwidth", config.BandwidthSelection.ToString());
            this.AddConf(prefix + "PowerLevel", (double)config.PowerLevel);
            this.AddConf(prefix + "VelocityPrecision", (double)config.VelocityPrecision);
            this.AddConf(prefix + "VelocityRange", (double)config.VelocityRange);
            this.AddConf(prefix + "BottomTrack", config.BottomTrack);

            // Units and descriptions use the same prefix, so they line up with the Config field
            // names.
            this.AddUnit(prefix, config);
            this.AddDescription(prefix, config);
        }
        #endregion
    }
}
