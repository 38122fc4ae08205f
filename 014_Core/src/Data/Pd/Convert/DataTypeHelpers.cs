/*
 * Builds one shared table that maps each Datatypes code to a DataTypeHelper pairing an element
 * size and CLR type with a decoder from bytes and an encoder to bytes. The static constructor
 * fills the table once, before Instance is first read. VariantDataElementSerializer uses the table
 * in both directions. When writing, it matches a value's runtime type against each helper's MyType
 * to pick a code and then calls ToBytes. When reading, it calls ToObject on a slice sized by
 * UnitSize. Scalar entries decode from offset 0, while array entries walk the buffer in unitSize
 * steps, and every multi-byte numeric conversion goes through BitConverter in the platform's byte
 * order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Calsatra.Core.Data.Pd.Models;

namespace Calsatra.Core.Data.Pd.Convert
{
    public static class DataTypeHelpers
    {

        /// <summary>
        /// Keyed by Datatypes code, so each code can hold only one helper. Dictionary.Add throws on
        /// a duplicate key, and that would make the type initializer itself fail.
        /// </summary>
        private static Dictionary<Datatypes, DataTypeHelper> myTable = new Dictionary<Datatypes, DataTypeHelper>();



        /// <summary>
        /// Runs once, before the first use of the class. If any Add here threw, every later access
        /// to DataTypeHelpers would raise TypeInitializationException.
        /// </summary>
        static DataTypeHelpers()
        {
            // Scalar decoders read only from index 0 and ignore unitSize. In the default unchecked
            // context the sbyte cast reinterprets the bits, so byte 0xFF decodes to -1 and -1
            // encodes back to 0xFF.
            myTable.Add(Datatypes.INT8, new DataTypeHelper(sizeof(sbyte),
                typeof(sbyte),
                (bytes, unitSize) => (sbyte)bytes[0],
                (o, unitSize) =>
                {
                    var v = (sbyte)o;
                    return new byte[] { (byte)v };
                }));

            // BitConverter uses the platform's byte order, so on a little-endian machine 0x1234 is
            // stored as 34 12. On decode, any bytes past the first two are ignored.
            myTable.Add(Datatypes.INT16, new DataTypeHelper(sizeof(Int16),
                 typeof(Int16),
                (bytes, unitSize) => BitConverter.ToInt16(bytes, 0),
                (o, unitSize) => BitConverter.GetBytes((Int16)o)));

            myTable.Add(Datatypes.INT32, new DataTypeHelper(sizeof(Int32),
                typeof(Int32),
                (bytes, unitSize) => BitConverter.ToInt32(bytes, 0),
                (o, unitSize) => BitConverter.GetBytes((Int32)o)));

            myTable.Add(Datatypes.INT64, new DataTypeHelper(sizeof(Int64),
              typeof(Int64),
              (bytes, unitSize) => BitConverter.ToInt64(bytes, 0),
              (o, unitSize) => BitConverter.GetBytes((Int64)o)));

            // SINGLE and DOUBLE keep the raw IEEE 754 bit pattern, so NaN and the infinities
            // round-trip unchanged.
            myTable.Add(Datatypes.SINGLE, new DataTypeHelper(sizeof(float),
                typeof(float),
                (bytes, unitSize) => BitConverter.ToSingle(bytes, 0),
                (o, unitSize) => BitConverter.GetBytes((float)o)));

            myTable.Add(Datatypes.DOUBLE, new DataTypeHelper(sizeof(double),
                typeof(double),
                (bytes, unitSize) => BitConverter.ToDouble(bytes, 0),
                (o, unitSize) => BitConverter.GetBytes((double)o)));

            // CHAR is a two-byte UTF-16 code unit rather than one ASCII byte, because both
            // sizeof(char) and BitConverter use two bytes.
            myTable.Add(Datatypes.CHAR, new DataTypeHelper(sizeof(char),
                typeof(char),
                (bytes, unitSize) => BitConverter.ToChar(bytes, 0),
                (o, unitSize) => BitConverter.GetBytes((char)o)));

            myTable.Add(Datatypes.UINT8, new DataTypeHelper(sizeof(byte),
                typeof(byte),
                (bytes, unitSize) => bytes[0],
               (o, unitSize) => new byte[] { (byte)o }));

            myTable.Add(Datatypes.UINT16, new DataTypeHelper(sizeof(ushort),
                typeof(ushort),
               (bytes, unitSize) => BitConverter.ToUInt16(bytes, 0),
                (o, unitSize) => BitConverter.GetBytes((UInt16)o)));

            myTable.Add(Datatypes.UINT32, new DataTypeHelper(sizeof(uint),
                typeof(uint),
                (bytes, unitSize) => BitConverter.ToUInt32(bytes, 0),
                (o, unitSize) => BitConverter.GetBytes((UInt32)o)));

            myTable.Add(Datatypes.UINT64, new DataTypeHelper(sizeof(ulong),
               typeof(ulong),
               (bytes, unitSize) => BitConverter.ToUInt64(bytes, 0),
               (o, unitSize) => BitConverter.GetBytes((UInt64)o)));



            // Signed-byte arrays ignore unitSize and convert byte for byte, so the element count
            // equals the byte count. For example, bytes FF 01 decode to {-1, 1}.
            myTable.Add(Datatypes.INT8ARRAY, new DataTypeHelper(sizeof(sbyte),
                typeof(sbyte[]),
                (bytes, unitSize) =>
                {
                    var res = new sbyte[bytes.Length];
                    for (int i = 0; i < res.Length; i++)
                    {
                        res[i] = (sbyte)bytes[i];
                    }
                    return res;
                },
                (o, unitSize) =>
                {
                    var v = (sbyte[])o;
                    var res = new byte[v.Length];
                    for (int i = 0; i < res.Length; i++)
                    {
                        res[i] = (byte)v[i];
                    }
                    return res;
                }));

            // Array decoders size the result as bytes.Length / unitSize using integer division, so
            // trailing bytes that do not fill a whole element are dropped. Seven bytes with
            // unitSize 2 give three Int16 values and ignore the last byte, and element i is read
            // from offset i * unitSize.
            myTable.Add(Datatypes.INT16ARRAY, new DataTypeHelper(sizeof(Int16),
                typeof(Int16[]),
                (bytes, unitSize) =>
                {
                    var res = new Int16[bytes.Length / unitSize];
                    for (int i = 0; i < res.Length; i++)
                    {
                        res[i] = BitConverter.ToInt16(bytes, i * unitSize);
                    }
                    return res;
                },
                (o, unitSize) =>
                {
                    var v = (Int16[])o;
                    // Encoders reserve unitSize bytes per element and copy each element's
                    // BitConverter bytes into its own slot. For example, {1, -1} with unitSize 2
                    // becomes 01 00 FF FF on a little-endian machine.
                    var res = new byte[v.Length * unitSize];
                    for (int i = 0; i < v.Length; i++)
                    {
                        var temp = BitConverter.GetBytes(v[i]);
                        Array.Copy(temp, 0, res, unitSize * i, temp.Length);
                    }
                    return res;
                }));

            myTable.Add(Datatypes.INT32ARRAY, new DataTypeHelper(sizeof(Int32),
                typeof(Int32[]),
                (bytes, unitSize) =>
                {
                    var res = new int[bytes.Length / unitSize];
                    for (int i = 0; i < res.Length; i++)
                    {
                        res[i] = BitConverter.ToInt32(bytes, i * unitSize);
                    }
                    return res;
                },
                (o, unitSize) =>
                {
                    var v = (int[])o;
                    var res = new byte[v.Length * unitSize];
                    for (int i = 0; i < v.Length; i++)
                    {
                        var temp = BitConverter.GetBytes(v[i]);
                        Array.Copy(temp, 0, res, unitSize * i, temp.Length);
                    }
                    return res;
                }));

            myTable.Add(Datatypes.INT64ARRAY, new DataTypeHelper(sizeof(Int64),
                typeof(Int64[]),
                (bytes, unitSize) =>
                {
                    var res = new long[bytes.Length / unitSize];
                    for (int i = 0; i < res.Length; i++)
                    {
                        res[i] = BitConverter.ToInt64(bytes, i * unitSize);
                    }
                    return res;
                },
                (o, unitSize) =>
                {
                    var v = (long[])o;
                    var res = new byte[v.Length * unitSize];
                    for (int i = 0; i < v.Length; i++)
                    {
                        var temp = BitConverter.GetBytes(v[i]);
                        Array.Copy(temp, 0, res, unitSize * i, temp.Length);
                    }
                    return res;
                }));


            myTable.Add(Datatypes.SINGLEARRAY, new DataTypeHelper(sizeof(float),
                typeof(float[]),
                (bytes, unitSize) =>
                {
                    var res = new float[bytes.Length / unitSize];
                    for (int i = 0; i < res.Length; i++)
                    {
                        res[i] = BitConverter.ToSingle(bytes, i * unitSize);
                    }
                    return res;
                },
                (o, unitSize) =>
                {
                    var v = (float[])o;
                    var res = new byte[v.Length * unitSize];
                    for (int i = 0; i < v.Length; i++)
                    {
                        var temp = BitConverter.GetBytes(v[i]);
                        Array.Copy(temp, 0, res, unitSize * i, temp.Length);
                    }
                    return res;
                }));


            myTable.Add(Datatypes.DOUBLEARRAY, new DataTypeHelper(sizeof(double),
                typeof(double[]),
                (bytes, unitSize) =>
                {
                    var res = new double[bytes.Length / unitSize];
                    for (int i = 0; i < res.Length; i++)
                    {
                        res[i] = BitConverter.ToDouble(bytes, i * unitSize);
                    }
                    return res;
                },
                (o, unitSize) =>
                {
                    var v = (double[])o;
                    var res = new byte[v.Length * unitSize];
                    for (int i = 0; i < v.Length; i++)
                    {
                        var temp = BitConverter.GetBytes(v[i]);
                        Array.Copy(temp, 0, res, unitSize * i, temp.Length);
                    }
                    return res;
                }));


            // Strings take one ASCII byte per character, with no terminator or length inside the
            // bytes. Encoding.ASCII replaces characters above 127 with '?' when encoding and bytes
            // above 0x7F with '?' when decoding, so such text does not round-trip.
            myTable.Add(Datatypes.STRING, new DataTypeHelper(sizeof(byte),
                typeof(string),
                (bytes, unitSize) => Encoding.ASCII.GetString(bytes),
                (o, unitSize) => Encoding.ASCII.GetBytes(o as string)));


            // Raw byte arrays pass through without copying. The decoder returns the very buffer it
            // receives and the encoder returns the caller's array, so a later change to one is
            // visible through the other.
            myTable.Add(Datatypes.UINT8ARRAY, new DataTypeHelper(sizeof(byte),
                typeof(byte[]),
                (bytes, unitSize) => bytes,
                (o, unitSize) => (byte[])o));

            myTable.Add(Datatypes.UINT16ARRAY, new DataTypeHelper(sizeof(ushort),
                typeof(ushort[]),
                (bytes, unitSize) =>
                {
                    var res = new ushort[bytes.Length / unitSize];
                    for (int i = 0; i < res.Length; i++)
                    {
                        res[i] = BitConverter.ToUInt16(bytes, i * unitSize);
                    }
                    return res;
                },
                (o, unitSize) =>
                {
                    var v = (ushort[])o;
                    var res = new byte[v.Length * unitSize];
                    for (int i = 0; i < v.Length; i++)
                    {
                        var temp = BitConverter.GetBytes(v[i]);
                        Array.Copy(temp, 0, res, unitSize * i, temp.Length);
                    }
                    return res;
                }));

            myTable.Add(Datatypes.UINT32ARRAY, new DataTypeHelper(sizeof(uint),
                typeof(uint[]),
                (bytes, unitSize) =>
                {
                    var res = new uint[bytes.Length / unitSize];
                    for (int i = 0; i < res.Length; i++)
                    {
                        res[i] = BitConverter.ToUInt32(bytes, i * unitSize);
                    }
                    return res;
                },
                (o, unitSize) =>
                {
                    var v = (uint[])o;
                    var res = new byte[v.Length * unitSize];
                    for (int i = 0; i < v.Length; i++)
                    {
                        var temp = BitConverter.GetBytes(v[i]);
                        Array.Copy(temp, 0, res, unitSize * i, temp.Length);
                    }
                    return res;
                }));

            myTable.Add(Datatypes.UINT64ARRAY, new DataTypeHelper(sizeof(ulong),
               typeof(ulong[]),
               (bytes, unitSize) =>
               {
                   var res = new ulong[bytes.Length / unitSize];
                   for (int i = 0; i < res.Length; i++)
                   {
                       res[i] = BitConverter.ToUInt64(bytes, i * unitSize);
                   }
                   return res;
               },
               (o, unitSize) =>
               {
                   var v = (ulong[])o;
                   var res = new byte[v.Length * unitSize];
                   for (int i = 0; i < v.Length; i++)
                   {
                       var temp = BitConverter.GetBytes(v[i]);
                       Array.Copy(temp, 0, res, unitSize * i, temp.Length);
                   }
                   return res;
               }));
            // NODATA maps to a null helper, so the key exists in the table but has no converter.
            // Callers must test an entry for null before using it, as the type scan in
            // VariantDataElementSerializer does.
            myTable.Add(Datatypes.NODATA, null);
        }

        /// <summary>
        /// Returns the live table itself rather than a copy, so any caller that adds or removes
        /// entries changes lookups for every other user.
        /// </summary>
        public static Dictionary<Datatypes,DataTypeHelper> Instance { get { return myTable; } }
    }
}
