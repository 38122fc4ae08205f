/*
 * Holds a variable response package as a fixed header plus a dictionary of elements keyed by data
 * identifier, each carrying a unit, a boxed value and an error code. Add fills the dictionary, and
 * each typed getter looks up an identifier and returns its value only when the boxed type matches,
 * otherwise null. A caller must therefore know which type was stored for each identifier.
 */
using Calsatra.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Element of a VariantData container
    /// </summary>
    public class VariantDataElement
    {
        public VariantDataElement(ushort dataIdentifier, byte unit, object data)
        {
            DataIdentifier = dataIdentifier;
            Unit = unit;
            this.Data = data;
        }
        public VariantDataElement()
        {
        }

        public ushort DataIdentifier;
        public byte Unit;
        public object Data;
        public ushort ErrorCode;
    }

    /// <summary>
    /// Class to hold TRInA response data.
    /// </summary>
    public class VariantData
    {
        /// <summary>
        /// Variant packages holds meta data for the package.
        /// </summary>
        public static readonly ushort MinSize = 12;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public VariantData()
        {
            // Size starts at MinSize and Add never changes it, so it does not grow with the number
            // of elements.
            Id = 0xa5;
            Type = (byte)PdDataTypes.CalsatraVariant;
            TimeStamp = new DateTime(0);
            Size = MinSize;
        }

        /// <summary>
        /// Package identification. Fixed 
        /// </summary>
        public byte Id;
        public byte Type;
        public ushort Size;
        /// <summary>
        /// Timestamp from instrument. UTC time.
        /// </summary>
        public DateTime TimeStamp;
        /// <summary>
        /// Dataelement container. Dictionary of the instrument parameter and VariantDataElements.
        /// </summary>
        public Dictionary<ushort, VariantDataElement> DataElements = new Dictionary<ushort, VariantDataElement>();
        // Checksum is on all fields so why copy the value.
        /// <summary>
        /// From instrument checksum of the package
        /// </summary>
        public ushort Checksum;

        public void Add(ushort dataIdentifier, byte unit, object data)
        {
            // Dictionary.Add throws ArgumentException on an identifier already present, so each
            // identifier can be added only once.
            DataElements.Add(dataIdentifier, new VariantDataElement(dataIdentifier, unit, data));
        }

        public bool HasIdentifier(ushort dataIdentifier)
        {
            return DataElements.ContainsKey(dataIdentifier) ? true : false;
        }

        public int GetError(ushort dataIdentifier)
        {
            // An absent identifier and an element whose error code is zero both return 0, so the
            // result alone cannot tell them apart.
            if (DataElements.ContainsKey(dataIdentifier))
                return DataElements[dataIdentifier].ErrorCode;

            return 0;
        }

        public double? GetDouble(ushort dataIdentifier)
        {
            if (DataElements.ContainsKey(dataIdentifier))
            {
                var tmp = DataElements[dataIdentifier].Data;

                // Float values are widened to double, but integer types return null here even
                // though they would convert, so GetInt is needed for those.
                if (tmp is double || tmp is float)
                    return System.Convert.ToDouble(tmp);
            }

            return null;
        }

        public long? GetInt(ushort dataIdentifier)
        {
            if (DataElements.ContainsKey(dataIdentifier))
            {
                var tmp = DataElements[dataIdentifier].Data;

                // ulong is not in this list, so a ulong element returns null.
                if (tmp is sbyte ||
                    tmp is short ||
                    tmp is int ||
                    tmp is long ||
                    tmp is byte ||
                    tmp is ushort ||
                    tmp is uint)
                    return System.Convert.ToInt64(tmp);
            }

            return null;
        }

        public string GetStringData(ushort dataIdentifier)
        {
            if (DataElements.ContainsKey(dataIdentifier))
            {
                var tmp = DataElements[dataIdentifier].Data;

                // Checks run from most to least specific, and anything else, including null Data,
                // falls to Convert.ToString, which gives an empty string for null.
                if (tmp is char)
                    return System.Convert.ToString(tmp as char?);

                if (tmp is char[])
                    return new string(tmp as char[]);

                // Byte arrays become hex text through the ToHexString extension, with int.MaxValue
                // passed as its second argument.
                if (tmp is byte[])
                    return (tmp as byte[]).ToHexString(int.MaxValue);

                return System.Convert.ToString(tmp);
            }

            return null;
        }

        public byte[] GetBytes(ushort dataIdentifier)
        {
            if (DataElements.ContainsKey(dataIdentifier))
            {
                var tmp = DataElements[dataIdentifier].Data;

                // The stored array itself is returned, not a copy, so changes by the caller also
                // change the element.
                if (tmp is byte[])
                    return tmp as byte[];
            }

            return null;
        }
    }
}
