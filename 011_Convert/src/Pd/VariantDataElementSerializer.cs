/*
 * Reads and writes one tagged value: an identifier, a unit byte, a data-type byte and an error
 * code, followed by the payload for typed values. The type byte is found by matching the runtime
 * type of Data against the DataTypeHelpers registry, whose helpers also convert the payload in
 * both directions. Its bit fields mark arrays, signedness and element size. Arrays carry a 16-bit
 * element count, and odd-length payloads get one pad byte so the next element starts word aligned.
 * On read, an undefined type byte is mapped to a defined integer type with the same bit fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calsatra.DataModels.Pd;
using System.IO;

namespace Calsatra.Convert.Pd
{
    public static class VariantDataElementSerializer
    {
        /// <summary>
        /// The writer is not disposed, so the caller's stream stays open and several elements can
        /// be written into it in turn. Always returns true.
        /// </summary>
        public static bool Serialize(this VariantDataElement v, MemoryStream ms)
        {
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(v.DataIdentifier);
            bw.Write(v.Unit);
            Datatypes theType = Datatypes.NODATA;
            if (v.Data != null)
            {
                // The first registry entry whose type exactly equals Data's runtime type wins; an
                // unmatched type falls through to NODATA, and then no payload is written.
                foreach (KeyValuePair<Datatypes, DataTypeHelper> de in DataTypeHelpers.Instance)
                {
                    if (v.Data.GetType() == de.Value.MyType)
                    {
                        theType = de.Key;
                        break;
                    }
                }
            }
            bw.Write((byte)theType);
            bw.Write(v.ErrorCode);
            if (theType != Datatypes.NODATA)
            {
                byte[] theValue = DataTypeHelpers.Instance[theType].ToBytes(v.Data);
                if (IsArray((byte)theType))
                {
                    // Writes an element count, not a byte count; e.g. 10 bytes of 2-byte units is
                    // written as 5.
                    int numElmnt = theValue.Length / DataTypeHelpers.Instance[theType].UnitSize;
                    bw.Write((UInt16)numElmnt);
                }
                bw.Write(theValue);
                // Keeps the next element starting on an even offset; DeserializeData skips the
                // same byte.
                if (theValue.Length % 2 == 1)
                {
                    bw.Write((byte)0);
                }
            }
            return true;
        }

        public static byte[] Serialize(this VariantDataElement v)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                if (v.Serialize(ms)) { return ms.ToArray(); }
            }
            return null;
        }

        public static VariantDataElement Deserialize(this VariantDataElement v, byte[] data)
        {
            using (BinaryReader br = new BinaryReader(new MemoryStream(data)))
            { v.Deserialize(br); }
            return v;
        }

        /// <summary>
        /// Reads from the reader's current position, so several elements can be read back to back
        /// from one stream.
        /// </summary>
        public static VariantDataElement Deserialize(this VariantDataElement v, BinaryReader br)
        {
            v.DataIdentifier = br.ReadUInt16();
            v.Unit = br.ReadByte();
            byte dtByte = br.ReadByte();
            v.ErrorCode = br.ReadUInt16();
            if (Enum.IsDefined(typeof(Datatypes), dtByte))
            {
                v.Data = DeserializeData(br, (Datatypes)dtByte);
            }
            else
            {
                // Fallback: takes the first defined type, in enum order, that is an integer type
                // with the same array, sign and size bits. If none matches, Data is left unchanged
                // and no payload bytes are consumed.
                bool dtIsArr = IsArray(dtByte);
                bool dtIsSgn = IsSigned(dtByte);
                int dzUnitSize = GetUnitSize(dtByte);
                foreach (Datatypes dt in Enum.GetValues(typeof(Datatypes)))
                {
                    if (IsArray((byte)dt) == dtIsArr && IsSigned((byte)dt) == dtIsSgn && GetUnitSize((byte)dt) == dzUnitSize && IsIntType((byte)dt))
                    {
                        v.Data = DeserializeData(br, dt);
                        break;
                    }
                }
            }

            return v;
        }

        private static object DeserializeData(BinaryReader br, Datatypes dataType)
        {
            object theData = null;
            if (dataType != Datatypes.NODATA)
            {
                if (IsArray((byte)dataType))
                {
                    // The count is in elements; e.g. 5 elements of 4-byte units reads 20 bytes.
                    ushort nElements = br.ReadUInt16();
                    int readBytes = DataTypeHelpers.Instance[dataType].UnitSize * nElements;
                    theData = DataTypeHelpers.Instance[dataType].ToObject(br.ReadBytes(readBytes));
                    if ((readBytes % 2) == 1)
                    {
                        br.ReadByte();
                    }
                }
                else
                {
                    int readBytes = DataTypeHelpers.Instance[dataType].UnitSize;
                    theData = DataTypeHelpers.Instance[dataType].ToObject(br.ReadBytes(readBytes));
                    if ((readBytes % 2) == 1)
                    {
                        br.ReadByte();
                    }
                }
            }
            return theData;
        }

        /// <summary>
        /// Bit 0x80 marks arrays, 0x40 marks signed, bits 0x30 both clear mark an integer type, and
        /// the low two bits give log2 of the unit size, so 0xC1 is a signed integer array of 2-byte
        /// units. 0xFF reads as none of the three flags.
        /// </summary>
        private static bool IsArray(byte dataType) { return dataType != 0xFF && ((dataType & 0x80) != 0); }
        private static bool IsIntType(byte dataType) { return dataType != 0xFF && ((dataType & 0x30) == 0); }
        private static bool IsSigned(byte dataType) { return dataType != 0xFF && ((dataType & 0x40) != 0); }
        private static int GetUnitSize(byte dataType) { return 1 << (dataType & 0x03); }
    }
}
