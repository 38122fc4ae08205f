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
        NODATA = 0xFF
    }
}
