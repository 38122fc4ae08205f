using Calsatra.DataModels.Pd;
using System;
using System.Collections.Generic;

namespace Calsatra.Convert.Pd
{
    public static class DataTypeHelpers
    {
        private static Dictionary<Datatypes, DataTypeHelper> myTable = new Dictionary<Datatypes, DataTypeHelper>() {
        { Datatypes.C, new DataTypeHelper(1,typeof(sbyte),
            (byte[] bytes, int unitSize) => {
                return (sbyte)bytes[0];
            },
            (object o, int unitSize) => {
                sbyte v = (sbyte)o;
                return new byte[] { (byte)v };
            }) },
        { Datatypes.S, new DataTypeHelper(2,typeof(Int16),
            (byte[] bytes, int unitSize) => {
                return BitConverter.ToInt16(bytes, 0);
            },
            (object o, int unitSize) => {
                Int16 v = (Int16)o;
                return BitConverter.GetBytes(v);
            }) },
        { Datatypes.I, new DataTypeHelper(4,typeof(Int32),
            (byte[] bytes, int unitSize) => {
                return BitConverter.ToInt32(bytes, 0);
            },
            (object o, int unitSize) => {
                Int32 v = (Int32)o;
                return BitConverter.GetBytes(v);
            }) },
        { Datatypes.L, new DataTypeHelper(8,typeof(Int64),
            (byte[] bytes, int unitSize) => {
                return BitConverter.ToInt64(bytes, 0);
            },
            (object o, int unitSize) => {
                Int64 v = (Int64)o;
                return BitConverter.GetBytes(v);
            }) },
        { Datatypes.F, new DataTypeHelper(4,typeof(float),
            (byte[] bytes, int unitSize) => {
                return BitConverter.ToSingle(bytes, 0);
            },
            (object o, int unitSize) => {
                float v = (float)o;
                return BitConverter.GetBytes(v);
            }) },
        { Datatypes.D, new DataTypeHelper(8,typeof(double),
            (byte[] bytes, int unitSize) => {
                return BitConverter.ToDouble(bytes, 0);
            },
            (object o, int unitSize) => {
                double v = (double)o;
                return BitConverter.GetBytes(v);
            }) },
        { Datatypes.Ch, new DataTypeHelper(2,typeof(Char),
            (byte[] bytes, int unitSize) => {
                return BitConverter.ToChar(bytes, 0);
            },
            (object o, int unitSize) => {
                Char v = (Char)o;
                return BitConverter.GetBytes(v);
            }) },
        { Datatypes.B, new DataTypeHelper(1,typeof(byte),
            (byte[] bytes, int unitSize) => {
                return bytes[0];
            },
            (object o, int unitSize) => {
                byte v = (byte)o;
                return new byte[] { v };
            }) },
        { Datatypes.U, new DataTypeHelper(2,typeof(UInt16),
            (byte[] bytes, int unitSize) => {
                return BitConverter.ToUInt16(bytes, 0);
            },
            (object o, int unitSize) => {
                UInt16 v = (UInt16)o;
                return BitConverter.GetBytes(v);
            }) },
        { Datatypes.V, new DataTypeHelper(4,typeof(UInt32),
            (byte[] bytes, int unitSize) => {
                return BitConverter.ToUInt32(bytes, 0);
            },
            (object o, int unitSize) => {
                UInt32 v = (UInt32)o;
                return BitConverter.GetBytes(v);
            }) },
        { Datatypes.W, new DataTypeHelper(8,typeof(UInt64),
            (byte[] bytes, int unitSize) => {
                return BitConverter.ToUInt64(bytes, 0);
            },
            (object o, int unitSize) => {
                UInt64 v = (UInt64)o;
                return BitConverter.GetBytes(v);
            }) },
        { Datatypes.VC, new DataTypeHelper(1,typeof(sbyte[]),
            (byte[] bytes, int unitSize) => {
                sbyte[] sbytes = new sbyte[bytes.Length];
                for(int i=0; i<sbytes.Length; i++)
                {
                    sbytes[i] = (sbyte)bytes[i];
                }
                return sbytes;
            },
            (object o, int unitSize) => {
                sbyte[] vs = (sbyte[])o;
                byte[] vb = new byte[vs.Length];
                for (int i = 0; i < vb.Length; i++)
                {
                    vb[i] = (byte)vs[i];
                }
                return vb;
            }) },
        { Datatypes.VS, new DataTypeHelper(2,typeof(Int16[]),
            (byte[] bytes, int unitSize) => {
                Int16[] v = new Int16[bytes.Length/unitSize];
                for(int i=0; i<v.Length; i++)
                {
                    v[i] = BitConverter.ToInt16(bytes, i*unitSize);
                }
                return v;
            },
            (object o, int unitSize) => {
                Int16[] vs =(Int16[])o;
                byte[] vb = new byte[vs.Length*unitSize];
                for(int i=0; i <vs.Length; i++)
                {
                    byte[] b = BitConverter.GetBytes(vs[i]);
                    Array.Copy(b, 0, vb, i*unitSize, b.Length);
                }
                return vb;
            }) },
        { Datatypes.VI, new DataTypeHelper(4,typeof(Int32[]),
            (byte[] bytes, int unitSize) => {
                Int32[] v = new Int32[bytes.Length/unitSize];
                for(int i=0; i<v.Length; i++)
                {
                    v[i] = BitConverter.ToInt32(bytes, i*unitSize);
                }
                return v;
            },
            (object o, int unitSize) => {
                Int32[] vs =(Int32[])o;
                byte[] vb = new byte[vs.Length*unitSize];
                for(int i=0; i <vs.Length; i++)
                {
                    byte[] b = BitConverter.GetBytes(vs[i]);
                    Array.Copy(b, 0, vb, i*unitSize, b.Length);
                }
                return vb;
            }) },
        { Datatypes.VL, new DataTypeHelper(8,typeof(Int64[]),
            (byte[] bytes, int unitSize) => {
                Int64[] v = new Int64[bytes.Length/unitSize];
                for(int i=0; i<v.Length; i++)
                {
                    v[i] = BitConverter.ToInt64(bytes, i*unitSize);
                }
                return v;
            },
            (object o, int unitSize) => {
                Int64[] vs =(Int64[])o;
                byte[] vb = new byte[vs.Length*unitSize];
                for(int i=0; i <vs.Length; i++)
                {
                    byte[] b = BitConverter.GetBytes(vs[i]);
                    Array.Copy(b, 0, vb, i*unitSize, b.Length);
                }
                return vb;
            }) },
        { Datatypes.VF, new DataTypeHelper(4,typeof(float[]),
            (byte[] bytes, int unitSize) => {
                float[] v = new float[bytes.Length/unitSize];
                for(int i=0; i<v.Length; i++)
                {
                    v[i] = BitConverter.ToSingle(bytes, i*unitSize);
                }
                return v;
            },
            (object o, int unitSize) => {
                float[] vs =(float[])o;
                byte[] vb = new byte[vs.Length*unitSize];
                for(int i=0; i <vs.Length; i++)
                {
                    byte[] b = BitConverter.GetBytes(vs[i]);
                    Array.Copy(b, 0, vb, i*unitSize, b.Length);
                }
                return vb;
            }) },
        { Datatypes.VD, new DataTypeHelper(8,typeof(double[]),
            (byte[] bytes, int unitSize) => {
                double[] v = new double[bytes.Length/unitSize];
                for(int i=0; i<v.Length; i++)
                {
                    v[i] = BitConverter.ToDouble(bytes, i*unitSize);
                }
                return v;
            },
            (object o, int unitSize) => {
                double[] vs =(double[])o;
                byte[] vb = new byte[vs.Length*unitSize];
                for(int i=0; i <vs.Length; i++)
                {
                    byte[] b = BitConverter.GetBytes(vs[i]);
                    Array.Copy(b, 0, vb, i*unitSize, b.Length);
                }
                return vb;
            }) },
        { Datatypes.AC, new DataTypeHelper(1,typeof(string),
            (byte[] bytes, int unitSize) => {
                return System.Text.Encoding.ASCII.GetString(bytes);
            },
            (object o, int unitSize) => {
                return System.Text.Encoding.ASCII.GetBytes(o as string);
            }) },
        { Datatypes.AB, new DataTypeHelper(1,typeof(byte[]),
            (byte[] bytes, int unitSize) => {
                return bytes;
            },
            (object o, int unitSize) => {
                return (byte[])o;
            }) },
        { Datatypes.AU, new DataTypeHelper(2,typeof(ushort[]),
            (byte[] bytes, int unitSize) => {
                ushort[] v = new ushort[bytes.Length/unitSize];
                for(int i=0; i<v.Length; i++)
                {
                    v[i] = BitConverter.ToUInt16(bytes, i*unitSize);
                }
                return v;
            },
            (object o, int unitSize) => {
                ushort[] vs =(ushort[])o;
                byte[] vb = new byte[vs.Length*unitSize];
                for(int i=0; i <vs.Length; i++)
                {
                    byte[] b = BitConverter.GetBytes(vs[i]);
                    Array.Copy(b, 0, vb, i*unitSize, b.Length);
                }
                return vb;
            }) },
        { Datatypes.AV, new DataTypeHelper(4,typeof(uint[]),
            (byte[] bytes, int unitSize) => {
                uint[] v = new uint[bytes.Length/unitSize];
                for(int i=0; i<v.Length; i++)
                {
                    v[i] = BitConverter.ToUInt32(bytes, i*unitSize);
                }
                return v;
            },
            (object o, int unitSize) => {
                uint[] vs =(uint[])o;
                byte[] vb = new byte[vs.Length*unitSize];
                for(int i=0; i <vs.Length; i++)
                {
                    byte[] b = BitConverter.GetBytes(vs[i]);
                    Array.Copy(b, 0, vb, i*unitSize, b.Length);
                }
                return vb;
            }) },
        { Datatypes.AW, new DataTypeHelper(8,typeof(ulong[]),
            (byte[] bytes, int unitSize) => {
                ulong[] v = new ulong[bytes.Length/unitSize];
                for(int i=0; i<v.Length; i++)
                {
                    v[i] = BitConverter.ToUInt64(bytes, i*unitSize);
                }
                return v;
            },
            (object o, int unitSize) => {
                ulong[] vs =(ulong[])o;
                byte[] vb = new byte[vs.Length*unitSize];
                for(int i=0; i <vs.Length; i++)
                {
                    byte[] b = BitConverter.GetBytes(vs[i]);
                    Array.Copy(b, 0, vb, i*unitSize, b.Length);
                }
                return vb;
            }) },

        // nulls
        { Datatypes.Null, null },
        };
        public static Dictionary<Datatypes, DataTypeHelper> Instance
        {
            get
            {
                return myTable;
            }
        }

    }
}
