/*
 * Stores a variant record as a dictionary of elements keyed by data identifier, each with a unit
 * byte, a boxed value and an error code. Add inserts elements. The typed getters look up an
 * identifier and convert its value by runtime type, returning null when the identifier is missing
 * or the type does not fit.
 */
using System;
using System.Collections.Generic;
using Calsatra.Common;

namespace Calsatra.DataModels.Pd
{
    public class VariantDataElement
    {
        public ushort DataIdentifier;
        public byte Unit;
        public object Data;
        /// <summary>
        /// Stays 0 unless set, so GetError cannot tell an element without an error from a missing
        /// one.
        /// </summary>
        public ushort ErrorCode;

        public VariantDataElement(ushort dataIdentifier, byte unit, object data)
        {
            DataIdentifier = dataIdentifier;
            Unit = unit;
            Data = data;
        }

        public VariantDataElement()
        {
        }
    }

    public class VariantData
    {
        public static readonly ushort MinSize = 12;

        public byte Id;

        public byte Type;

        public ushort Size;

        public DateTime TimeStamp;

        public ushort Checksum;

        public Dictionary<ushort, VariantDataElement> DataElements = new Dictionary<ushort, VariantDataElement>();

        public VariantData()
        {
            Id = 0xA5;
            Type = (byte)PdDataTypes.CalsatraVariant;
            TimeStamp = new DateTime(0);
            Size = MinSize;
        }

        public void Add(ushort dataIdentifier, byte unit, object data)
        {
            // Dictionary.Add throws ArgumentException when the identifier is already present, so
            // each identifier can be added only once through this method.
            DataElements.Add(dataIdentifier, new VariantDataElement(dataIdentifier, unit, data));
           
        }

        public bool HasIdentifier(ushort dataIdentifier)
        {
            if (DataElements.ContainsKey(dataIdentifier))
                return true;
            return false;
        }

        public int GetError(ushort dataIdentifier)
        {
            if (DataElements.ContainsKey(dataIdentifier)) {
                return DataElements[dataIdentifier].ErrorCode;
            }
            return 0;
        }

        public double? GetDouble(ushort dataIdentifier)
        {
            if (DataElements.ContainsKey(dataIdentifier)) {
                var o = DataElements[dataIdentifier].Data;
                // Only double and float qualify. An integer value gives null here and must be read
                // with GetInt.
                if (o is double || o is float) {
                    return Convert.ToDouble(o);
                }
            }
            return null;
        }

        public long? GetInt(ushort dataIdentifier)
        {
            if (DataElements.ContainsKey(dataIdentifier)) {
                var o = DataElements[dataIdentifier].Data;
                // Signed types up to Int64 and unsigned types up to UInt32 fit in a long. A UInt64
                // value returns null.
                if (o is sbyte || o is Int16 || o is Int32 || o is Int64 || o is byte || o is UInt16 || o is UInt32) {
                    return Convert.ToInt64(o);
                }
            }

            return null;
        }

        public string GetStringData(ushort dataIdentifier)
        {
            if (DataElements.ContainsKey(dataIdentifier)) {
                var o = DataElements[dataIdentifier].Data;
                // A char becomes a one-character string, a char array its text and a byte array
                // hex text through ToHexString. Anything else goes through Convert.ToString, which
                // gives an empty string for null data.
                if (o is char) {
                    return Convert.ToString(o as char?);
                }
                if (o is char[])
                {
                    return new String(o as char[]);
                }

                if (o is byte[])
                {
                    return ((byte[])o).ToHexString();
                }

                return Convert.ToString(o);
            }
            return null;
        }

        public byte[] GetBytes(ushort dataIdentifier)
        {
            if (DataElements.ContainsKey(dataIdentifier))
            {
                var o = DataElements[dataIdentifier].Data;
                if (o is byte[])
                {
                    // Returns the stored array itself, so changes the caller makes show up in the
                    // element.
                    return o as byte[];
                }
            }
            return null;
        }
    }
}
