namespace Calsatra.DataModels.Pd {
    public enum Datatypes : byte {
        Int8 = (byte)'@',
        Int16 = (byte)'A',
        Int32 = (byte)'B',
        Int64 = (byte)'C',
        Float32 = (byte)'R',
        Float64 = (byte)'S',
        Char = (byte)'!',
        UInt8 = 0x00,
        UInt16 = 0x01,
        UInt32 = 0x02,
        UInt64 = 0x03,
        Int8Ary = 0xc0,
        Int16Ary = 0xc1,
        Int32Ary = 0xc2,
        Int64Ary = 0xc3,
        Float32Ary = 0xd2,
        Float64Ary = 0xd3,
        CharAry = 0xa0,
        UInt8Ary = 0x80,
        UInt16Ary = 0x81,
        UInt32Ary = 0x82,
        UInt64Ary = 0x83,
        NODATA = 0xff
    }
}
