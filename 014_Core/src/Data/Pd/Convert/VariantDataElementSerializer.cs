/*
 * Writes and reads one variant data element: identifier, unit, a type code, an error code, then a
 * payload whose layout depends on the type code. The type code is chosen by matching the value's
 * runtime type against the helpers in DataTypeHelpers. The code's bit fields (array flag, sign
 * flag and log2 element size) decide whether a 16-bit element count comes before the payload. An
 * odd-length payload is followed by one zero byte, and the reader skips that byte the same way.
 */
using System;
using System.IO;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Pd.Models;

namespace Calsatra.Core.Data.Pd.Convert
{
    public static class VariantDataElementSerializer
    {
        /// <summary>
        /// Writes at the stream's current position through a BinaryWriter that is never disposed,
        /// so the stream stays open. The method returns true.
        /// </summary>
        public static bool Serialize(this VariantDataElement v, MemoryStream ms)
        {
            var bw = new BinaryWriter(ms);
            bw.Write(v.DataIdentifier);
            bw.Write(v.Unit);

            Datatypes dataType = Datatypes.NODATA;
            if (v.Data != null)
            {
                // The first helper whose MyType equals the exact runtime type wins. A null value
                // or one of an unsupported type is written as NODATA with no payload.
                foreach (var kv in DataTypeHelpers.Instance)
                {
                    if (kv.Value != null && v.Data.GetType() == kv.Value.MyType)
                    {
                        dataType = kv.Key;
                        break;
                    }
                }
            }
            bw.Write((byte)dataType);
            bw.Write(v.ErrorCode);

            if (dataType != Datatypes.NODATA)
            {
                var data = DataTypeHelpers.Instance[dataType].ToBytes(v.Data);
                if (VariantDataElementSerializer.IsArray((byte)dataType))
                {
                    // The prefix counts elements, not bytes. For example, an Int16[] of 3 gives 6
                    // data bytes and writes a count of 3.
                    int arrayLength = data.Length / DataTypeHelpers.Instance[dataType].UnitSize;
                    bw.Write((UInt16)arrayLength);
                }

                bw.Write(data);
                // An odd length, such as a 3-byte sbyte[], gets one pad byte, which the count
                // prefix does not include.
                if (data.Length % 2 == 1)
                {
                    bw.Write((byte)0);
                }
            }

            return true;
        }

        public static byte[] Serialize(this VariantDataElement v)
        {
            using (var ms = new MemoryStream())
            {
                if (v.Serialize(ms)) { return ms.ToArray(); }
                return null;
            }
        }

        public static VariantDataElement Deserialize(this VariantDataElement v, byte[] data)
        {
            using (var br = new BinaryReader(new MemoryStream(data)))
            {
                v.Deserialize(br);
            }
            return v;
        }

        public static VariantDataElement Deserialize(this VariantDataElement v, BinaryReader br)
        {
            // Reads mirror the write order in Serialize: a 2-byte identifier, a 1-byte unit, a
            // 1-byte type code and a 2-byte error code.
            v.DataIdentifier = br.ReadUInt16();
            v.Unit = br.ReadByte();

            byte type = br.ReadByte();
            v.ErrorCode = br.ReadUInt16();

            if (Enum.IsDefined(typeof(Datatypes), type))
            {
                v.Data = VariantDataElementSerializer.DeserializeData(br, (Datatypes)type);
            }
            else
            {
                // For an undefined code, the array flag, sign and element size are decoded from
                // its bits. The first defined integer type with the same three properties is used
                // to read the payload. If none matches, Data keeps its previous value and no
                // payload bytes are consumed.
                bool isArray = VariantDataElementSerializer.IsArray(type);
                bool isSigned = VariantDataElementSerializer.IsSigned(type);
                int unitSize = VariantDataElementSerializer.GetUnitSize(type);

                foreach (Datatypes dt in Enum.GetValues(typeof(Datatypes)))
                {
                    if (VariantDataElementSerializer.IsArray((byte)dt) == isArray
                        && VariantDataElementSerializer.IsSigned((byte)dt) == isSigned
                        && VariantDataElementSerializer.GetUnitSize((byte)dt) == unitSize
                        && VariantDataElementSerializer.IsIntType((byte)dt))
                    {
                        v.Data = VariantDataElementSerializer.DeserializeData(br, dt); //will deserialize based on the unit size only
                        break;
                    }
                }
            }
            return v;
        }


        private static object DeserializeData(BinaryReader br, Datatypes dataType)
        {
            object val = null;
            if (dataType != Datatypes.NODATA)
            {
                if (VariantDataElementSerializer.IsArray((byte)dataType))
                {
                    // Padding follows the byte count, not the element count. For example, 3
                    // one-byte elements read 3 bytes and then skip one pad byte.
                    var arrayLength = br.ReadUInt16();
                    var count = DataTypeHelpers.Instance[dataType].UnitSize * arrayLength;

                    val = DataTypeHelpers.Instance[dataType].ToObject(br.ReadBytes(count));

                    //! deal with padding
                    if ((count % 2) == 1)
                    {
                        br.ReadByte(); //skip padding
                    }
                }
                else
                {
                    var count = DataTypeHelpers.Instance[dataType].UnitSize;
                    val = DataTypeHelpers.Instance[dataType].ToObject(br.ReadBytes(count));

                    //! deal with padding
                    if ((count % 2) == 1)
                    {
                        br.ReadByte(); //skip padding
                    }
                }
            }
            return val;
        }

        private static bool IsArray(byte dataType)
        {
            // NODATA is never treated as an array, whatever its bits.
            return (dataType != (byte)Datatypes.NODATA && (dataType & (byte)ND.MODEL.ND_DATA_TYPE.ND_ARRAY) != 0);
        }

        private static bool IsIntType(byte dataType)
        {
            return (dataType != (byte)Datatypes.NODATA && (dataType & (byte)ND.MODEL.ND_DATA_TYPE.ND_MASK_INT_EXP) == 0);
        }

        private static bool IsSigned(byte dataType)
        {
            return (dataType != (byte)Datatypes.NODATA && (dataType & (byte)ND.MODEL.ND_DATA_TYPE.ND_SIGN) != 0);
        }
        private static int GetUnitSize(byte dataType)
        {
            // The masked low bits hold log2 of the element size, so a masked value of 0 means 1
            // byte and 3 means 8 bytes.
            return 1 << (dataType & (byte)ND.MODEL.ND_DATA_TYPE.ND_MASK_BYTES_PER_UNIT);
        }
    }
}
