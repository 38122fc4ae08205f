/*
 * Pairs a unit size and a target type with two conversion callbacks and passes UnitSize into each
 * call, so one callback can serve several unit widths.
 */
using Calsatra.DataModels.Pd;
using System;

namespace Calsatra.Convert.Pd
{
    public class DataTypeHelper
    {
        public int UnitSize;
        public Type MyType;

        /// <summary>
        /// Set only by the constructor, without null checks; a null callback fails only when it is
        /// called.
        /// </summary>
        private Bytes2ObjConversionCallback doBytes2ObjConversion;
        private Obj2BytesConversionCallback doObj2BytesConversion;

        public DataTypeHelper(int unitSize, Type myType, Bytes2ObjConversionCallback doBytes2ObjConversion, Obj2BytesConversionCallback doObj2BytesConversion)
        {
            UnitSize = unitSize;
            MyType = myType;
            this.doBytes2ObjConversion = doBytes2ObjConversion;
            this.doObj2BytesConversion = doObj2BytesConversion;
        }
        public object ToObject(byte[] bytes)
        {
            return doBytes2ObjConversion(bytes, UnitSize);
        }
        public byte[] ToBytes(object o)
        {
            return doObj2BytesConversion(o, UnitSize);
        }
    }
}
