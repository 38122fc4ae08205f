/*
 * Caches every attribute of one netCDF variable, or of the file itself, in a dictionary that is
 * filled at construction and written through whenever an entry is set. Reads come only from the
 * cache. A write goes to the file first, then to the cache, and then signals the owning DataSet.
 * Text is stored as UTF-8 chars, and DateTime as round-trip ISO text. bool is stored as a
 * one-element signed byte, and other numbers as typed arrays that unwrap to scalars when they hold
 * one element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using static Calsatra.NetCDF.CF.NetCDFInterop;

namespace Calsatra.NetCDF.CF
{
    /// <summary>
    /// Attributes of a variable (or of the file), kept in the netCDF file.
    /// Values come back as the CLR type they were stored with: string, DateTime (ISO text), bool (byte 0/1),
    /// byte[], and numbers (a single value, or an array when more than one).
    /// </summary>
    public class MetadataDictionary
    {
        /// <summary>
        /// Round-trip format. Write produces it, and Read turns any text attribute that parses
        /// exactly in this format back into a DateTime, Kind included, so a plain string that
        /// happens to look like such a timestamp also comes back as DateTime.
        /// </summary>
        private const string DateFormat = "o";

        private readonly DataSet dataSet;
        private readonly int varId;
        /// <summary>
        /// The getter reads only this cache and never goes back to the file.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal MetadataDictionary(DataSet dataSet, int varId, int count)
        {
            this.dataSet = dataSet;
            this.varId = varId;
            // A name is at most NC_MAX_NAME bytes plus a terminating NUL. The buffer is reused for
            // each index and ToName cuts at the first NUL, so bytes left over from a longer
            // earlier name are ignored.
            var name = new byte[NC_MAX_NAME + 1];
            for (int i = 0; i < count; i++)
            {
                // Attributes are enumerated by index from 0 to count-1. count comes from the
                // caller and must match the file, or nc_inq_attname fails and Check throws out of
                // the constructor. Each native call takes Sync on its own.
                lock (Sync)
                    Check(nc_inq_attname(dataSet.NcId, varId, i, name));
                string key = ToName(name);
                lock (Sync)
                    values[key] = Read(key);
            }
        }

        public object this[string key]
        {
            // An unknown key throws KeyNotFoundException from the dictionary, so test with
            // ContainsKey first.
            get { return values[key]; }
            set
            {
                // Null is stored as an empty text attribute, so reading it back gives an empty
                // string, not null.
                value = value ?? string.Empty;
                // The file is written before the cache. If the library or ToNcType rejects the
                // value, the exception leaves the cached value as it was and Changed is not
                // raised.
                lock (Sync)
                    Write(key, value);
                values[key] = value;
                dataSet.Changed();
            }
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        private void Write(string key, object value)
        {
            int ncid = dataSet.NcId;
            // DateTime becomes round-trip text and then takes the text path below.
            if (value is DateTime)
                value = ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture);

            var text = value as string;
            if (text != null)
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                // The length passed is the UTF-8 byte count, not the character count, and no
                // terminating NUL is written.
                Check(nc_put_att_text(ncid, varId, key, (nuint)bytes.Length, bytes));
                return;
            }

            Array array = value as Array;
            // A bool becomes the single signed byte 1 or 0, which Read turns back into bool. A
            // bool[] is not converted here and reaches ToNcType unchanged.
            if (value is bool)
                array = new sbyte[] { (bool)value ? (sbyte)1 : (sbyte)0 };
            else if (array == null)
            {
                // A scalar is wrapped in a one-element array of its own type, so every numeric
                // value ends in one nc_put_att call.
                array = Array.CreateInstance(value.GetType(), 1);
                array.SetValue(value, 0);
            }

            // The array is pinned so the GC cannot move it while the library reads from its
            // address, and it is freed in finally even when Check throws.
            var handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                Check(nc_put_att(ncid, varId, key, ToNcType(array.GetType().GetElementType()), (nuint)array.Length, handle.AddrOfPinnedObject()));
            }
            finally
            {
                handle.Free();
            }
        }

        private object Read(string key)
        {
            int ncid = dataSet.NcId;
            int type;
            nuint len;
            Check(nc_inq_att(ncid, varId, key, out type, out len));

            if (type == NC_CHAR)
            {
                var bytes = new byte[(int)len];
                Check(nc_get_att_text(ncid, varId, key, bytes));
                // Trailing NULs are trimmed because writers may pad or terminate text attributes.
                string text = Encoding.UTF8.GetString(bytes).TrimEnd('\0');
                DateTime time;
                if (DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time))
                    return time;
                return text;
            }

            Type clr = ToClrType(type);
            // len from nc_inq_att is the element count, so this array is exactly the size that
            // nc_get_att fills.
            var array = Array.CreateInstance(clr, (int)len);
            var handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                Check(nc_get_att(ncid, varId, key, handle.AddrOfPinnedObject()));
            }
            finally
            {
                handle.Free();
            }

            // A single signed byte reads as bool, with any nonzero value giving true, mirroring
            // Write. A one-element sbyte attribute written by other software also comes back as
            // bool.
            if (clr == typeof(sbyte) && array.Length == 1)
                return (sbyte)array.GetValue(0) != 0;
            // byte attributes always stay byte[], even with one element, so a byte[] round-trips.
            // Other types give the array when the length is 0 or more than 1, and otherwise the
            // lone element.
            if (clr == typeof(byte) || array.Length != 1)
                return array;
            return array.GetValue(0);
        }
    }
}
