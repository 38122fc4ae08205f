using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Calsatra.NetCDF.SDS.Compliance;
using static Calsatra.NetCDF.CF.NetCDFInterop;

namespace Calsatra.NetCDF.CF
{
    /// <summary>A dimension of a variable: name and current length.</summary>
    public struct Dimension
    {
        public string Name;
        public int Length;
    }

    /// <summary>The dimensions of a variable, in order.</summary>
    public class ReadOnlyDimensionList : ReadOnlyCollection<Dimension>
    {
        internal ReadOnlyDimensionList(IList<Dimension> list) : base(list)
        {
        }

        public int[] AsDimensionShape()
        {
            return this.Select(d => d.Length).ToArray();
        }
    }

    /// <summary>
    /// A variable of a netCDF <see cref="DataSet"/>. DateTime data is stored as seconds since 1970 (CF time).
    /// A variable along an unlimited dimension has its own length there: it grows as data is put or appended.
    /// </summary>
    public class Variable
    {
        internal const string UnitsKey = "units";
        internal const string TimeUnits = "seconds since 1970-01-01 00:00:00";
        private static readonly long EpochTicks = new DateTime(1970, 1, 1).Ticks;

        private readonly DataSet dataSet;
        private readonly int[] dimIds;
        private readonly int[] ownLength;
        private readonly Type storageType;

        internal Variable(DataSet dataSet, int id, string name, Type storageType, int[] dimIds, int natts, bool isNew)
        {
            this.dataSet = dataSet;
            this.ID = id;
            this.Name = name;
            this.storageType = storageType;
            this.dimIds = dimIds;
            this.Metadata = new MetadataDictionary(dataSet, id, natts);
            ownLength = dimIds.Select(d => isNew ? 0 : dataSet.DimLength(d)).ToArray();
        }

        public string Name { get; private set; }

        public int ID { get; private set; }

        public MetadataDictionary Metadata { get; private set; }

        /// <summary>The CLR type of one element (DateTime for a CF time variable).</summary>
        public Type TypeOfData
        {
            get
            {
                if (storageType == typeof(double) && Metadata.ContainsKey(UnitsKey) && TimeUnits.Equals(Metadata[UnitsKey]))
                    return typeof(DateTime);
                return storageType;
            }
        }

        public ReadOnlyDimensionList Dimensions
        {
            get
            {
                var shape = GetShape();
                return new ReadOnlyDimensionList(dimIds.Select((d, i) => new Dimension { Name = dataSet.DimName(d), Length = shape[i] }).ToList());
            }
        }

        public int[] GetShape()
        {
            return dimIds.Select((d, i) => dataSet.IsUnlimited(d) ? ownLength[i] : dataSet.DimLength(d)).ToArray();
        }

        /// <summary>All data, shaped as the variable.</summary>
        public Array GetData()
        {
            var shape = GetShape();
            return Read(new int[shape.Length], shape, shape, TypeOfData);
        }

        /// <summary>
        /// The record at <paramref name="index"/> of the first dimension, without that dimension;
        /// <paramref name="shape"/> gives the counts of the other dimensions (null: all). One element comes back as a scalar.
        /// </summary>
        public object GetData(int index, int[] shape)
        {
            var full = GetShape();
            var origin = new int[full.Length];
            origin[0] = index;
            var count = full.Select((n, i) => i == 0 ? 1 : shape == null ? n : shape[i - 1]).ToArray();
            var data = Read(origin, count, count.Skip(1).ToArray(), TypeOfData);
            return data.Length == 1 ? data.GetValue(new int[data.Rank]) : data;
        }

        /// <summary>One element.</summary>
        public object GetData(params int[] index)
        {
            return Read(index, index.Select(i => 1).ToArray(), new int[0], TypeOfData).GetValue(0);
        }

        /// <summary>Writes <paramref name="data"/> (same rank as the variable) from <paramref name="origin"/> on, overwriting what is there.</summary>
        public void PutData(int[] origin, Array data)
        {
            Write(origin, Enumerable.Range(0, data.Rank).Select(data.GetLength).ToArray(), data);
        }

        /// <summary>Appends along the first dimension: one record (rank one less than the variable) or a block of records.</summary>
        public void Append(Array data)
        {
            int rank = dimIds.Length;
            var origin = new int[rank];
            origin[0] = GetShape()[0];
            int shift = data.Rank == rank ? 0 : 1;
            var count = new int[rank];
            count[0] = 1;
            for (int i = 0; i < data.Rank; i++)
                count[i + shift] = data.GetLength(i);
            Write(origin, count, data);
        }

        public void SetUnit(string unit)
        {
            Metadata[UnitsKey] = unit;
        }

        public void SetStandardNameAndUnit(StandardNames name)
        {
            Metadata["standard_name"] = name.ToString();
            SetUnit(UnitOf(name));
        }

        /// <summary>Names <paramref name="coordinate"/> as an auxiliary coordinate (CF "coordinates") along <paramref name="dim"/>.</summary>
        public void SetCoordinate(string dim, Variable coordinate)
        {
            string existing = Metadata.ContainsKey("coordinates") ? (string)Metadata["coordinates"] + " " : "";
            Metadata["coordinates"] = existing + coordinate.Name;
        }

        private static string UnitOf(StandardNames name)
        {
            switch (name)
            {
                case StandardNames.platform_roll_angle:
                case StandardNames.platform_orientation:
                case StandardNames.platform_pitch_angle:
                case StandardNames.direction_of_sea_water_velocity:
                case StandardNames.platform_course:
                    return "degree";
                case StandardNames.sea_water_temperature:
                    return "degree_Celsius";
                case StandardNames.time:
                    return TimeUnits;
                case StandardNames.sea_water_pressure:
                    return "dbar";
                case StandardNames.latitude:
                    return "degrees_north";
                case StandardNames.longitude:
                    return "degrees_east";
                case StandardNames.water_volume_transport_into_sea_water_from_rivers:
                    return "m3 s-1";
                default:
                    return "m s-1";
            }
        }

        /// <summary>Reads a hyperslab into an array of <paramref name="elementType"/> shaped <paramref name="resultShape"/> (same element count).</summary>
        internal Array Read(int[] origin, int[] count, int[] resultShape, Type elementType)
        {
            bool time = elementType == typeof(DateTime);
            var raw = Array.CreateInstance(time ? typeof(double) : elementType, resultShape.Length == 0 ? new[] { 1 } : resultShape);
            GetVara(dataSet.NcId, ID, origin, count, raw);
            if (!time)
                return raw;

            var result = Array.CreateInstance(typeof(DateTime), Enumerable.Range(0, raw.Rank).Select(raw.GetLength).ToArray());
            var idx = new int[raw.Rank];
            foreach (double seconds in raw)
            {
                result.SetValue(Math.Abs(seconds) < 1e11 ? new DateTime(EpochTicks + (long)Math.Round(seconds * 1e6) * 10) : DateTime.MinValue, idx);
                for (int d = idx.Length - 1; d >= 0 && ++idx[d] == raw.GetLength(d); d--)
                    idx[d] = 0;
            }
            return result;
        }

        private void Write(int[] origin, int[] count, Array data)
        {
            var elementType = data.GetType().GetElementType();
            if (elementType == typeof(DateTime))
                data = data.Cast<DateTime>().Select(t => (t.Ticks - EpochTicks) / 1e7).ToArray();
            else if (elementType == typeof(bool))
                data = data.Cast<bool>().Select(b => b ? (byte)1 : (byte)0).ToArray();

            PutVara(dataSet.NcId, ID, origin, count, data);
            for (int i = 0; i < ownLength.Length && i < origin.Length; i++)
                ownLength[i] = Math.Max(ownLength[i], origin[i] + count[i]);
            dataSet.Changed();
        }
    }
}
