/*
 * Wraps one netCDF-4 file through the netCDF C library and keeps in-memory maps of its dimensions,
 * its variables and its global attributes. Open creates or opens the file under the Sync lock, and
 * Load then reads the layout that already exists. The Add methods all go through Define, which
 * resolves dimension names, maps DateTime and enum types to the types stored in the file,
 * registers the variable and calls Changed to flush when autocommit is on. Saved objects are kept
 * as XML text in attributes of one scalar variable. Flag variables get the CF flag_masks and
 * flag_meanings attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using static Calsatra.NetCDF.CF.NetCDFInterop;

namespace Calsatra.NetCDF.CF
{
    /// <summary>
    /// A netCDF-4 file (through the netCDF C library) with CF-convention helpers.
    /// Dimensions named by a variable but not yet defined are created unlimited (the record dimension "time").
    /// Changes go to the file at once; with <see cref="IsAutocommitEnabled"/> each one is also flushed.
    /// </summary>
    public partial class DataSet : IDisposable
    {
        /// <summary>
        /// Name of the scalar variable whose attributes hold the objects written by SaveObject.
        /// </summary>
        private const string ObjectsVariable = "cs_objects";

        /// <summary>
        /// Maps dimension names to ids and ids back to names; Load and DefineDim always fill both
        /// maps together, so they stay in step.
        /// </summary>
        private readonly Dictionary<string, int> dimIds = new Dictionary<string, int>();
        private readonly Dictionary<int, string> dimNames = new Dictionary<int, string>();
        /// <summary>
        /// Ids of unlimited dimensions, which IsUnlimited answers from.
        /// </summary>
        private readonly HashSet<int> unlimitedDims = new HashSet<int>();
        private readonly VariableCollection variables = new VariableCollection();
        /// <summary>
        /// Attributes of the file itself (NC_GLOBAL), set up in Load; SetConvention and AddHistory
        /// write through it.
        /// </summary>
        private MetadataDictionary globalMetadata;
        private bool disposed;

        /// <summary>
        /// Private: instances come only from Open, which runs Load right after; autocommit starts
        /// switched on.
        /// </summary>
        private DataSet(int ncid)
        {
            NcId = ncid;
            IsAutocommitEnabled = true;
        }

        internal int NcId { get; private set; }

        public static DataSet Open(string path, ResourceOpenMode mode)
        {
            lock (Sync)
            {
                int ncid;
                // Create makes a new netCDF-4 file and overwrites any existing one (NC_CLOBBER);
                // every other mode opens an existing file for writing.
                if (mode == ResourceOpenMode.Create)
                    Check(nc_create(path, NC_NETCDF4 | NC_CLOBBER, out ncid));
                else
                    Check(nc_open(path, NC_WRITE, out ncid));
                KeepFromChildProcesses(path);

                var ds = new DataSet(ncid);
                ds.Load();
                return ds;
            }
        }

        /// <summary>
        /// Reads the existing layout into the in-memory maps; a newly created file has none, so the
        /// maps start empty.
        /// </summary>
        private void Load()
        {
            int ndims, nvars, ngatts, unlimdim, nunlim;
            Check(nc_inq(NcId, out ndims, out nvars, out ngatts, out unlimdim));
            // The first call, with a null array, only gets the number of unlimited dimensions; the
            // second call fills an array of that size.
            Check(nc_inq_unlimdims(NcId, out nunlim, null));
            var unlim = new int[nunlim];
            Check(nc_inq_unlimdims(NcId, out nunlim, unlim));
            unlimitedDims.UnionWith(unlim);

            // Name buffer with room for the terminating null byte after the longest allowed name.
            var name = new byte[NC_MAX_NAME + 1];
            // Dimension ids are taken to run from 0 to ndims - 1.
            for (int d = 0; d < ndims; d++)
            {
                nuint len;
                Check(nc_inq_dim(NcId, d, name, out len));
                dimIds[ToName(name)] = d;
                dimNames[d] = ToName(name);
            }

            globalMetadata = new MetadataDictionary(this, NC_GLOBAL, ngatts);
            for (int v = 0; v < nvars; v++)
            {
                int type, nd, natts;
                // As above, the first call gives the number of dimensions and the second fills in
                // their ids.
                Check(nc_inq_var(NcId, v, name, out type, out nd, null, out natts));
                var dims = new int[nd];
                Check(nc_inq_var(NcId, v, name, out type, out nd, dims, out natts));
                variables.Add(new Variable(this, v, ToName(name), ToClrType(type), dims, natts, false));
            }
        }

        public VariableCollection Variables
        {
            get { return variables; }
        }

        public Variable this[string name]
        {
            get { return variables[name]; }
        }

        /// <summary>When true (the default), every change is flushed to the file at once.</summary>
        public bool IsAutocommitEnabled { get; set; }

        /// <summary>Flushes all changes to the file.</summary>
        public void Commit()
        {
            lock (Sync)
                Check(nc_sync(NcId));
        }

        public void Dispose()
        {
            if (disposed)
                return;
            // Set before closing, so a second Dispose returns at once, even when the close failed.
            disposed = true;
            lock (Sync)
                Check(nc_close(NcId));
        }

        /// <summary>Adds a variable; <typeparamref name="T"/> is the data's type: an element type for a scalar, else an array type of rank dims.Length.</summary>
        public Variable Add<T>(string name, params string[] dims)
        {
            Type type = typeof(T);
            // Example: float[,] over "time" and "cell" has rank 2, so it passes with element type
            // float. float[] over two dimensions throws. A plain double with no dimensions is a
            // scalar.
            if ((type.IsArray ? type.GetArrayRank() : 0) != dims.Length)
                throw new ArgumentException("Variable " + name + ": " + type.Name + " does not fit " + dims.Length + " dimension(s).");
            return Define(name, type.IsArray ? type.GetElementType() : type, dims);
        }

        /// <summary>Adds a variable of element type <typeparamref name="T"/> over dims.</summary>
        public Variable AddVariable<T>(string name, params string[] dims)
        {
            // No rank check here: T is taken as the element type whatever its form.
            return Define(name, typeof(T), dims);
        }

        /// <summary>Adds a dimension and its coordinate variable: of values.Length, or unlimited when values is null.</summary>
        public CoordinateVariable<T> AddCoordinateVariable<T>(string name, T[] values = null)
        {
            // An existing dimension of that name is reused, whatever its length.
            if (!dimIds.ContainsKey(name))
                DefineDim(name, values == null ? NC_UNLIMITED : values.Length);
            var variable = Define(name, typeof(T), new[] { name });
            // Values are written from index 0; null or an empty array leaves the variable without
            // data.
            if (values != null && values.Length > 0)
                variable.PutData(new[] { 0 }, values);
            return new CoordinateVariable<T>(variable);
        }

        public CoordinateVariable<T> GetCoordinateVariable<T>(string name)
        {
            return new CoordinateVariable<T>(variables[name]);
        }

        /// <summary>Adds a flag variable of data type <typeparamref name="TArray"/> holding bits of <typeparamref name="TEnum"/> (CF flag_masks/flag_meanings).</summary>
        public FlagVariable<TEnum> AddFlagVariable<TArray, TEnum>(string name, params string[] dims) where TEnum : struct, Enum
        {
            var variable = Add<TArray>(name, dims);
            // Enum.GetValues and Enum.GetNames list the members in the same order, so Zip pairs
            // each value with its name. Members worth 0 are dropped because they set no bit.
            // Example: None = 0, A = 1, B = 2, C = 4 gives flag_masks 1, 2, 4 and flag_meanings "A
            // B C".
            var flags = Enum.GetValues(typeof(TEnum)).Cast<object>().Zip(Enum.GetNames(typeof(TEnum)),
                    (f, n) => new { Name = n, Bits = System.Convert.ToInt64(System.Convert.ChangeType(f, Enum.GetUnderlyingType(typeof(TEnum)))) })
                .Where(f => f.Bits != 0).ToArray();
            // The masks array takes the variable's data type so that the attribute matches it;
            // Cast narrows each value to that type.
            var masks = Array.CreateInstance(variable.TypeOfData, flags.Length);
            for (int i = 0; i < flags.Length; i++)
                masks.SetValue(Cast(flags[i].Bits, variable.TypeOfData), i);
            variable.Metadata["flag_masks"] = masks;
            variable.Metadata["flag_meanings"] = string.Join(" ", flags.Select(f => f.Name));
            return new FlagVariable<TEnum>(variable);
        }

        public FlagVariable<TEnum> GetFlagVariable<TEnum>(string name) where TEnum : struct, Enum
        {
            return new FlagVariable<TEnum>(variables[name]);
        }

        /// <summary>Marks the file as following the CF conventions.</summary>
        public void SetConvention()
        {
            globalMetadata["Conventions"] = "CF-1.6";
        }

        /// <summary>Adds a line to the file's history attribute.</summary>
        public void AddHistory(DateTime time, string text)
        {
            // Entries are separated by a newline, and the time is written with the invariant
            // culture.
            string existing = globalMetadata.ContainsKey("history") ? (string)globalMetadata["history"] + "\n" : "";
            globalMetadata["history"] = existing + time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + text;
        }

        /// <summary>Whether an object was saved under <paramref name="name"/>.</summary>
        public bool ContainObject(string name)
        {
            // Checks for the variable first, so a file with no saved objects answers false without
            // going to the indexer.
            return variables.Contains(ObjectsVariable) && variables[ObjectsVariable].Metadata.ContainsKey(name);
        }

        /// <summary>Saves an object (XML-serialized) as an attribute of the "cs_objects" variable.</summary>
        public void SaveObject(string name, object obj)
        {
            // A scalar int variable is created on first use, only to carry the attributes.
            if (!variables.Contains(ObjectsVariable))
                AddVariable<int>(ObjectsVariable);
            var writer = new StringWriter(CultureInfo.InvariantCulture);
            new XmlSerializer(obj.GetType()).Serialize(writer, obj);
            variables[ObjectsVariable].Metadata[name] = writer.ToString();
        }

        public T GetObject<T>(string name)
        {
            // T should be the type the object was saved as, because the serializer in SaveObject
            // was built from the object's runtime type.
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader((string)variables[ObjectsVariable].Metadata[name]));
        }

        /// <summary>
        /// Narrows a flag value to the variable's type without overflow checks, keeping only the
        /// low bits: 256 to Byte gives 0, and 65535 to Int16 gives -1. Int64 and any type not
        /// listed keep the long.
        /// </summary>
        private static object Cast(long bits, Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte: return unchecked((sbyte)bits);
                case TypeCode.Byte: return unchecked((byte)bits);
                case TypeCode.Int16: return unchecked((short)bits);
                case TypeCode.UInt16: return unchecked((ushort)bits);
                case TypeCode.Int32: return unchecked((int)bits);
                case TypeCode.UInt32: return unchecked((uint)bits);
                case TypeCode.UInt64: return unchecked((ulong)bits);
                default: return bits;
            }
        }

        /// <summary>
        /// Called after each definition; it flushes only when autocommit is on.
        /// </summary>
        internal void Changed()
        {
            if (IsAutocommitEnabled)
                Commit();
        }

        internal bool IsUnlimited(int dimId)
        {
            return unlimitedDims.Contains(dimId);
        }

        /// <summary>
        /// Asked from the file on every call, because an unlimited dimension grows as records are
        /// written.
        /// </summary>
        internal int DimLength(int dimId)
        {
            nuint len;
            lock (Sync)
                Check(nc_inq_dimlen(NcId, dimId, out len));
            return (int)len;
        }

        internal string DimName(int dimId)
        {
            return dimNames[dimId];
        }

        /// <summary>
        /// Adds the new id to both maps, and also to the unlimited set when the length is
        /// NC_UNLIMITED.
        /// </summary>
        private int DefineDim(string name, int length)
        {
            int id;
            lock (Sync)
                Check(nc_def_dim(NcId, name, (nuint)length, out id));
            dimIds[name] = id;
            dimNames[id] = name;
            if (length == NC_UNLIMITED)
                unlimitedDims.Add(id);
            return id;
        }

        private Variable Define(string name, Type type, string[] dims)
        {
            // Looks up each dimension by name and defines any missing one as unlimited; the ids
            // keep the order of dims.
            var ids = dims.Select(d => dimIds.ContainsKey(d) ? dimIds[d] : DefineDim(d, NC_UNLIMITED)).ToArray();
            // DateTime is stored as double, with the time units attribute set below; an enum is
            // stored as its underlying integer type.
            bool time = type == typeof(DateTime);
            Type storage = time ? typeof(double) : type.IsEnum ? Enum.GetUnderlyingType(type) : type;
            int varid;
            lock (Sync)
                Check(nc_def_var(NcId, name, ToNcType(storage), ids.Length, ids, out varid));
            // The wrapper is built with the storage type, not with the type that was asked for.
            var variable = new Variable(this, varid, name, storage, ids, 0, true);
            if (time)
                variable.Metadata[Variable.UnitsKey] = Variable.TimeUnits;
            variables.Add(variable);
            Changed();
            return variable;
        }
    }
}
