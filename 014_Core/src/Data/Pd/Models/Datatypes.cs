/*
 * Byte codes for element value types, in a scalar form and an array form, plus alias names with
 * the same values.
 */
using System;

namespace Calsatra.Core.Data.Pd.Models
{
    public enum Datatypes: byte
    {
        Int8=0x40,
        Int16=0x41,
        Int32=0x42,
        Int64=0x43,
        Float32=0x52,
        Float64=0x53,
        Char=0x21,
        UInt8 = 0x00,
        UInt16 = 0x01,
        UInt32 = 0x02,
        UInt64 = 0x03,
        /// <summary>
        /// For every pair except Char and CharAry, the array code is the scalar code with bit 0x80
        /// set.
        /// </summary>
        Int8Ary=0xC0,
        Int16Ary=0xC1,
        Int32Ary=0xC2,
        Int64Ary=0xC3,
        Float32Ary = 0xD2,
        Float64Ary = 0xD3,
        CharAry = 0xA0,
        UInt8Ary = 0x80,
        UInt16Ary = 0x81,
        UInt32Ary = 0x82,
        UInt64Ary = 0x83,
        /// <summary>
        /// 0xFF is reserved for no data.
        /// </summary>
        NODATA = 0xFF,

        // Names used by Calsatra.Core.Data.Pd.Convert.DataTypeHelpers
        INT8 = Int8,
        /// <summary>
        /// Each alias shares its value with a name above, so parsing accepts both spellings, but
        /// ToString may return either name.
        /// </summary>
        INT16 = Int16,
        INT32 = Int32,
        INT64 = Int64,
        SINGLE = Float32,
        DOUBLE = Float64,
        CHAR = Char,
        UINT8 = UInt8,
        UINT16 = UInt16,
        UINT32 = UInt32,
        UINT64 = UInt64,
        INT8ARRAY = Int8Ary,
        INT16ARRAY = Int16Ary,
        INT32ARRAY = Int32Ary,
        INT64ARRAY = Int64Ary,
        SINGLEARRAY = Float32Ary,
        DOUBLEARRAY = Float64Ary,
        STRING = CharAry,
        UINT8ARRAY = UInt8Ary,
        UINT16ARRAY = UInt16Ary,
        UINT32ARRAY = UInt32Ary,
        UINT64ARRAY = UInt64Ary
    }
}
