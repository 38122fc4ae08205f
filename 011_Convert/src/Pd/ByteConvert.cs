/*
 * Callback signatures for converting between byte arrays and objects, given a unit size.
 */
using System;

namespace Calsatra.Convert.Pd
{
    public delegate object Bytes2ObjConversionCallback(byte[] bytes, int unitSize);
    public delegate byte[] Obj2BytesConversionCallback(object o, int unitSize);
}
